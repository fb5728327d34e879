// Stand-in for the Microsoft Jet (Access) database, which can't be had here: the OleDb classes
// that OleDbClient calls, handed on to SQLite (stubs/Sqlite.cs). The connection string's Data
// Source is the SQLite database file; the Jet password is not used.
using IxneRel.Stubs;

namespace System.Data.OleDb
{
    public class OleDbConnection : SqliteStandInConnection
    {
        public OleDbConnection(string connectionString) : base(Value(connectionString, "Data Source")) { }
    }

    public class OleDbDataAdapter : SqliteStandInDataAdapter
    {
        public OleDbDataAdapter(string command, OleDbConnection conn) : base(command, conn) { }
    }

    public class OleDbCommandBuilder : SqliteStandInCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) : base(adapter) { }
    }

    public class OleDbCommand : SqliteStandInCommand
    {
        public OleDbCommand(string command, OleDbConnection conn) : base(command, conn) { }
    }
}
