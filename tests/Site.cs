using System;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using IxneRel.Data;
using Mono.Data.Sqlite;
using Xunit;

namespace IxneRel.Tests
{
    // A test site: its own folder, Web.config and database, and an ASP.NET application domain
    // in which each job runs as one request.
    public class Site : MarshalByRefObject
    {
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "ixnerel-site-" + Guid.NewGuid().ToString("N"));
        static Site host;
        static Func<string> job;
        static string result;

        static Site Start()
        {
            string here = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Dir, "bin"));
            Directory.CreateDirectory(Path.Combine(Dir, "App_Data"));
            foreach (string file in Directory.GetFiles(here, "*.dll")) File.Copy(file, Path.Combine(Dir, "bin", Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Dir, "Web.config"), "<configuration><appSettings>"
                + "<add key=\"OleConnString\" value=\"~/App_Data/site.db\" />"
                + "<add key=\"SqlConnString\" value=\"(local),~/App_Data/site.db,user,password\" />"
                + "</appSettings><system.web><httpHandlers>"
                + "<add verb=\"*\" path=\"Default.aspx\" type=\"IxneRel.Tests.OleDbPage, IxneRel.Tests\" />"
                + "<add verb=\"*\" path=\"Sql.aspx\" type=\"IxneRel.Tests.SqlPage, IxneRel.Tests\" />"
                + "</httpHandlers></system.web></configuration>");
            Execute(File.ReadAllText(Path.Combine(here, "schema.sql")));
            return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", Dir);
        }

        // Runs SQL on the site's database from the test's own domain.
        public static void Db(string sql)
        {
            if (host == null) host = Start();
            Execute(sql);
        }

        static void Execute(string sql)
        {
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(Dir, "App_Data", "site.db")))
            {
                conn.Open();
                using (SqliteCommand command = new SqliteCommand(sql, conn)) command.ExecuteNonQuery();
            }
        }

        // Runs a job in a request for the page (Default.aspx: an OleDbClient, Sql.aspx: an
        // SqlDbClient) with the query; returns what the job returned and, after a line "--", what
        // the response wrote.
        public static string Run(string query, Func<string> job, string page = "Default.aspx")
        {
            if (host == null) host = Start();
            return host.Request(page, query, job);
        }

        // What the job returned, when the response wrote nothing.
        public static string Result(string run)
        {
            Assert.EndsWith("\n--\n", run);
            return run.Substring(0, run.Length - 4);
        }

        public string Request(string page, string query, Func<string> job)
        {
            Site.job = job;
            result = null;
            StringWriter writer = new StringWriter();
            using (Worker worker = new Worker(page, query, writer))
            {
                HttpRuntime.ProcessRequest(worker);
                worker.Done.WaitOne();
            }
            return result + "\n--\n" + writer;
        }

        // Runs the job as the page loads; an error other than the end of the response becomes
        // the job's result.
        internal static void Load()
        {
            try { result = job(); }
            catch (Exception e) when (!(e is ThreadAbortException)) { result = e.ToString(); }
        }

        class Worker : SimpleWorkerRequest, IDisposable
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public Worker(string page, string query, TextWriter output) : base(page, query, output) { }
            public override void EndOfRequest() { Done.Set(); }
            public void Dispose() { Done.Close(); }
        }

        public override object InitializeLifetimeService() { return null; }
    }

    public class OleDbPage : OleDbClient, IRequiresSessionState
    {
        protected override void OnLoad(EventArgs e) { Tests.Site.Load(); }
    }

    public class SqlPage : SqlDbClient, IRequiresSessionState
    {
        protected override void OnLoad(EventArgs e) { Tests.Site.Load(); }
    }
}
