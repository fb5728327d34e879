// Stand-in, not the real provider: the shared part of the Jet (OleDb.cs) and SQL Server
// (SqlClient.cs) stand-ins. Each hands its calls on to SQLite through Mono.Data.Sqlite and
// rewrites only the SQL that SQLite does not take: "top N" and "@@Identity".
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace IxneRel.Stubs
{
    public class SqliteStandInConnection : IDisposable
    {
        internal SqliteConnection Inner;
        protected SqliteStandInConnection(string file) { Inner = new SqliteConnection("Data Source=" + file); }
        protected static string Value(string connectionString, string key)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            return builder[key].ToString();
        }
        public void Open() { Inner.Open(); }
        public void Close() { Inner.Close(); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class SqliteStandInDataAdapter : IDisposable
    {
        internal SqliteDataAdapter Inner;
        protected SqliteStandInDataAdapter(string command, SqliteStandInConnection conn) { Inner = new SqliteDataAdapter(SqliteStandInSql.Rewrite(command), conn.Inner); }
        public int Fill(DataSet dataSet, string srcTable) { return Inner.Fill(dataSet, srcTable); }
        public int Update(DataSet dataSet, string srcTable) { return Inner.Update(dataSet, srcTable); }
        public void Dispose() { Inner.Dispose(); }
    }

    public class SqliteStandInCommandBuilder : IDisposable
    {
        private SqliteCommandBuilder inner;
        protected SqliteStandInCommandBuilder(SqliteStandInDataAdapter adapter) { inner = new SqliteCommandBuilder(adapter.Inner); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SqliteStandInCommand : IDisposable
    {
        private SqliteCommand inner;
        protected SqliteStandInCommand(string command, SqliteStandInConnection conn) { inner = new SqliteCommand(SqliteStandInSql.Rewrite(command), conn.Inner); }
        public int ExecuteNonQuery() { return inner.ExecuteNonQuery(); }
        public void Dispose() { inner.Dispose(); }
    }

    public static class SqliteStandInSql
    {
        private static readonly Regex Top = new Regex(@"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);

        // "select top N ..." becomes "select ... limit N", the limit placed where that select
        // ends: at the parenthesis that closes its subquery, or at the end of the command.
        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, "@@Identity", "last_insert_rowid()", RegexOptions.IgnoreCase);
            MatchCollection matches = Top.Matches(sql);
            for (int m = matches.Count - 1; m >= 0; m--)
            {
                Match top = matches[m];
                int end = top.Index + top.Length, depth = 0;
                bool quoted = false;
                for (; end < sql.Length; end++)
                {
                    char c = sql[end];
                    if (c == '\'') quoted = !quoted;
                    else if (quoted) continue;
                    else if (c == '(') depth++;
                    else if (c == ')' && depth-- == 0) break;
                }
                sql = sql.Substring(0, top.Index) + "select " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " limit " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }
}
