/*
 * Holds one value that counts as expired once more than the given number of milliseconds have
 * passed since construction or since Value was last set. Reading Value does not reset the clock.
 * Example: with 500, IsExpired becomes true once over 500 ms pass without a set.
 */
using System;

namespace Shared.Data
{
    public class VolatilObject{
        private DateTime dateTimeLast = DateTime.Now;

        private long periodToExpirer;
        private object _value;

        public VolatilObject(int millisec) => periodToExpirer = millisec;

        public object Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
                dateTimeLast = DateTime.Now;
            }
        }

        public bool IsExpired
        {
            get
            {
                if ((DateTime.Now.Subtract(dateTimeLast)).TotalMilliseconds > periodToExpirer)
                    return true;
                else
                    return false;
            }
        }
    }
}
