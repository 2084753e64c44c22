/*
 * Either opens the data-source dialog, or runs one pass through the library against a live server.
 * The pass builds everything from one eDbManager. Its eDbOperator recreates example_item, writes
 * five rows from an in-memory DataTable and reads them back. Its eDataAdapter fetches one page of
 * a parameterised query with the total count. An eDbWriter, given the manager's connection string,
 * then applies an XML packet of row changes. The table is printed after the write, the page read
 * and the packet.
 */
using System;
using System.Data;
using System.Windows.Forms;
using altaTec.Data;
using altaTec.Data.UI;

namespace altaTec.Data.Example
{
    /// <summary>
    /// Uses altaTec.Data as a caller would, against a MySQL/MariaDB server:
    ///   altaTec.Data.Example.exe server database user password
    /// or shows the data-source dialog and prints its result:
    ///   altaTec.Data.Example.exe --editor [configString]
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--editor")
            {
                WebConfigEditorForm form = new WebConfigEditorForm();
                // A missing second argument gives the form an empty string, never null.
                form.WebConfigString = args.Length > 1 ? args[1] : string.Empty;
                // ShowDialog blocks until the form closes. The DialogResult is printed first, then
                // whatever string the form holds afterwards.
                Console.WriteLine(form.ShowDialog());
                Console.WriteLine(form.WebConfigString);
                return 0;
            }
            // Any argument count other than exactly four, when the first argument is not --editor,
            // ends here with exit code 2.
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: altaTec.Data.Example.exe server database user password | --editor [configString]");
                return 2;
            }

            // The last argument is a provider text; "mysql" is one of the texts
            // DataCommon.ToDbcnProvider accepts.
            eDbManager db = new eDbManager(args[0], args[1], args[2], args[3], "mysql");
            eDbOperator op = db.CreateDbOperator();
            // Dropping first lets the example run again on the same database without a
            // duplicate-table error.
            op.ExecuteNonQuery("drop table if exists example_item");
            op.ExecuteNonQuery("create table example_item(id int primary key, name varchar(50), qty int)");

            DataTable items = new DataTable("example_item");
            items.Columns.Add("id", typeof(int));
            items.Columns.Add("name", typeof(string));
            items.Columns.Add("qty", typeof(int));
            items.PrimaryKey = new[] { items.Columns["id"] };
            string[] names = { "bolt", "nut", "washer", "screw", "rivet" };
            for (int i = 0; i < names.Length; i++)
            {
                // Row i gets id i+1 and qty 10*(i+1), so qty runs 10, 20, 30, 40, 50 and only bolt
                // (qty 10) falls below the later qty >= 20 filter.
                items.Rows.Add(i + 1, names[i], (i + 1) * 10);
            }
            op.Write(items);
            Print("written:", op.ExecuteTable("select id, name, qty from example_item order by id"));

            eDataAdapter adapter = db.CreateDataAdapter();
            adapter.CommandText = "select id, name, qty from example_item where qty >= ? order by id";
            // The value 20 binds to the single ? in the command text. The adapter rewrites each ?
            // into the provider's own parameter form.
            adapter.AddParameters(20);
            DataTable page = new DataTable();
            int count;
            // Asks for page 1 at two rows a page, keyed on id. The count is printed as the number
            // of rows matching the filter: four with the rows written above (ids 2 to 5).
            adapter.Fill(page, 1, 2, "id", out count);
            Print(string.Format("page 1 (2 a page) of {0} rows with qty >= 20:", count), page);

            // Each row carries a state attribute (mod, del, add) for ids 1, 2 and 6 in turn; the
            // columns element gives each field's .NET type name, and key names the identifying
            // column.
            string packet = "<packet><table name='example_item' key='id'>"
                + "<columns><id type='Int32'/><name type='String'/><qty type='Int32'/></columns>"
                + "<row state='mod'><id>1</id><name>bolt</name><qty>15</qty></row>"
                + "<row state='del'><id>2</id><name>nut</name><qty>20</qty></row>"
                + "<row state='add'><id>6</id><name>pin</name><qty>60</qty></row>"
                + "</table></packet>";
            // The writer takes db's connection string rather than the four arguments, so it
            // reaches the same server and database; both provider arguments are the text "mysql".
            new eDbWriter(db.ConnectionString, "mysql", "mysql").Save(packet);
            Print("after the eDbWriter packet:", op.ExecuteTable("select id, name, qty from example_item order by id"));
            return 0;
        }

        private static void Print(string title, DataTable table)
        {
            Console.WriteLine(title);
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }
        }
    }
}
