/*
 * Creates the Contact table in the SQLite file named by the first argument if it is missing, adds
 * three contacts, updates one row by key and another by a key condition, prints every row and
 * deletes one. The table is kept, so rows from earlier runs remain and each run appends three
 * more.
 */
using System;
using System.Linq;
using Shared.Data;

[Table(Name = "Contact")]
public class Contact
{
    [Column(Name = "Id", IsPrimaryKey = true, DataType = typeof(int))]
    public int Id { get; set; }

    [Column(Name = "Name", DataType = typeof(string))]
    public string Name { get; set; }

    [Column(Name = "Born", DataType = typeof(DateTime))]
    public DateTime Born { get; set; }

    [Column(Name = "Code", DataType = typeof(Guid))]
    public Guid Code { get; set; }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // args[0] is the database path, so running with no argument throws before any connection
        // opens.
        ISql sql = new SQLiteSql("Data Source=" + args[0]);
        if (!sql.IsTableExist(typeof(Contact)))
        {
            sql.CreateTable(typeof(Contact));
        }

        sql.InsertRange(new[] { "Ada", "Grace", "Linus" }.Select((name, i) =>
            (object)new Contact { Name = name, Born = new DateTime(1990 + i, 1, 1), Code = Guid.NewGuid() }));

        var last = sql.Select<Contact>().Last();
        last.Name += " (updated by key)";
        sql.Update(last);
        // The condition follows the key column, so if this run's rows got Ids 1 to 3 this rewrites
        // Id 2 and the delete below removes Id 1.
        sql.Update(new Contact { Name = "Updated by condition", Born = DateTime.Today, Code = Guid.NewGuid() }, " = " + (last.Id - 1));

        foreach (var contact in sql.Select<Contact>())
        {
            Console.WriteLine($"{contact.Id} {contact.Name} {contact.Born:yyyy-MM-dd} {contact.Code}");
        }

        Console.WriteLine($"Deleted {sql.Delete<Contact>(" = " + (last.Id - 2))} row(s).");
    }
}
