// Stand-in for SQL Server, which can't be had here: the SqlClient classes that SqlDbClient
// calls, handed on to SQLite (stubs/Sqlite.cs). The connection string's initial catalog names
// the SQLite database file, mapped like OleDbClient's dbpath; server, user and password are not used.
using System.Web;
using IxneRel.Stubs;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteStandInConnection
    {
        public SqlConnection(string connectionString) : base(HttpContext.Current.Server.MapPath(Value(connectionString, "initial catalog"))) { }
    }

    public class SqlDataAdapter : SqliteStandInDataAdapter
    {
        public SqlDataAdapter(string command, SqlConnection conn) : base(command, conn) { }
    }

    public class SqlCommandBuilder : SqliteStandInCommandBuilder
    {
        public SqlCommandBuilder(SqlDataAdapter adapter) : base(adapter) { }
    }

    public class SqlCommand : SqliteStandInCommand
    {
        public SqlCommand(string command, SqlConnection conn) : base(command, conn) { }
    }
}
