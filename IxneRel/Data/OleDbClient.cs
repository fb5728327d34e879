/*
 * Wraps one open Jet OLE DB connection and one DataSet for a page. The constructor maps the
 * database path, opens the connection, copies the first b_config row into Configuration, and hooks
 * the page's Unload event so that Dispose closes everything. Every query goes through Fill, which
 * reloads a named table in the shared DataSet and records its adapter in adapters. The Bind
 * methods call Fill and then load that table into a Web control; the paged overloads build a
 * top/not-in query from a count query and the current page. Update writes a table back through a
 * recorded adapter and reads @@Identity, and Compress compacts a database file in place.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Web;
using System.Web.UI; 
using System.Web.UI.HtmlControls; 
using System.Web.UI.WebControls;

namespace IxneRel.Data
{
	#region OleClient

	/// <summary>
	/// 数据库操作类
	/// </summary>
	public class OleDbClient : IxneRel.UI.Page
	{
        /// <summary>
        /// Opened in the constructor and kept open until Dispose; Fill, Execute and every recorded
        /// adapter share it.
        /// </summary>
        private OleDbConnection conn;
		public OleDbConnection Conn { get { return conn; } set { conn = value; } }
        private DataSet data;
		/// <summary>
		/// Holds every table loaded by Fill under its srcTable name, so later calls reach earlier
		/// results through Data or T.
		/// </summary>
		public  DataSet Data { get { return data; } set { data = value; } }
        public DataTableCollection T { get { return data.Tables; } }
        /// <summary>
        /// Adapters in the order Fill created them. Update picks one by position, so index 0 is the
        /// first Fill of this object's life, because the constructor's config adapter is never
        /// added.
        /// </summary>
        private ArrayList adapters = new ArrayList();

        public OleDbClient(string dbpath, string password)
		{
            data = new DataSet();
            // Turns the application-relative path into a file path for the provider, which
            // requires a current HTTP request.
            dbpath = System.Web.HttpContext.Current.Server.MapPath(dbpath);
            // A null password omits the password clause entirely, while an empty string still adds
            // it.
            if (password == null) conn = new OleDbConnection("Provider = Microsoft.Jet.OLEDB.4.0;Data Source = " + dbpath);
            else conn = new OleDbConnection("Provider = Microsoft.Jet.OLEDB.4.0;Data Source = " + dbpath + ";Jet OLEDB:Database Password=" + password + ";");
            conn.Open();
            
            OleDbDataAdapter mAdapter = new OleDbDataAdapter("select * from [b_config]", conn);
            DataSet mData = new DataSet();
            mAdapter.Fill(mData, "config");
            // Requires b_config to have at least one row; an empty table makes Rows[0] throw, so
            // the object is never built.
            DataRow config = mData.Tables[0].Rows[0];

            Configuration.Add("title", config["title"].ToString());
            Configuration.Add("keywords", config["keywords"].ToString());
            Configuration.Add("description", config["description"].ToString());
            Configuration.Add("address", config["address"].ToString());
            Configuration.Add("tel", config["tel"].ToString());
            Configuration.Add("fax", config["fax"].ToString());
            Configuration.Add("email", config["email"].ToString());
            Configuration.Add("icp", config["icp"].ToString());

            // The config values were already copied out as strings, so this temporary set and
            // adapter are no longer needed.
            mData.Dispose();
            mAdapter.Dispose();

            // Ties cleanup to the page lifecycle so the connection is closed when the page
            // unloads.
            this.Unload += new EventHandler(OleDbClient_Unload);
        }

        public OleDbClient(string dbpath) : this(dbpath, null) { }
        /// <summary>
        /// Uses the OleConnString app setting as the database path.
        /// </summary>
        public OleDbClient() : this(System.Configuration.ConfigurationSettings.AppSettings["OleConnString"], null) { }

        public void OleDbClient_Unload(object sender, EventArgs e)
        {
            Dispose();
        }

        public override void Dispose() { Conn.Close(); Conn.Dispose(); this.Data.Clear(); this.Data.Dispose(); }
        /// <summary>
        /// Performs the same cleanup as Dispose and can then end the current response, which stops
        /// the rest of the request.
        /// </summary>
        public void Dispose(bool end) { Conn.Close(); Conn.Dispose(); this.Data.Clear(); this.Data.Dispose(); if (end) HttpContext.Current.Response.End(); }

        
        public void Fill(string command, string srcTable)
        {
            // For a missing table the indexer returns null and Clear throws
            // NullReferenceException, which is ignored. An existing table is emptied so the new
            // rows replace the old ones instead of being appended.
            try { data.Tables[srcTable].Clear(); } catch (NullReferenceException) { }
            OleDbDataAdapter adapter = new OleDbDataAdapter(command, conn);
            adapter.Fill(data, srcTable);
            adapters.Add(adapter);
        }

        public void BindGrid(string command, string srcTable, DataGrid srcDataGrid)
        {
            Fill(command, srcTable);
            srcDataGrid.DataSource = data.Tables[srcTable].DefaultView;
            srcDataGrid.DataBind();
            // The footer is shown only when the query returned no rows.
            if (data.Tables[srcTable].Rows.Count == 0) srcDataGrid.ShowFooter = true;
            else srcDataGrid.ShowFooter = false;
        }

        public void BindGrid(string sql, string filter, string order, string srcTable, DataGrid srcDataGrid, int pageSize, Label srcLabel)
        {
            // filter is appended straight after the table name, so it must be empty or begin with
            // a space and a where clause.
            Fill("Select count(id) as count_1 from " + srcTable + filter, "count");
            int amount = int.Parse(Data.Tables["count"].Rows[0]["count_1"].ToString());
            int pagenow = GetPageNow();
            // For example, amount 25 and pageSize 10 give ceil(2.5) = 3 pages.
            int pagecount = (int)Math.Ceiling((double)amount / pageSize);

            // sql must begin with a space, the column list and the from clause, such as " * from
            // news". For page 3 of size 10 this produces "Select top 10 * from news where ... and
            // id not in (select top 20 id from news where ... order by ...)".
            sql = "Select top " + pageSize + sql + filter;
            // Page 1 needs no exclusion, while later pages skip the first pageSize*(pagenow-1) ids
            // in the same order. Because the clause starts with "and", filter must hold a where
            // clause for any page past the first.
            if (pagenow > 1)
            { sql = sql + " and id not in (select top " + pageSize * (pagenow - 1) + " id from " + srcTable + filter + " order by " + order + ")"; }
            
            sql = sql + " order by " + order;

            BindGrid(sql, srcTable, srcDataGrid);
            srcLabel.Text = GetPagedButtons(pagenow, pagecount, pageSize, amount);
        }

        public void BindView(string command, string srcTable, GridView srcGridView)
        {
            Fill(command, srcTable);
            srcGridView.DataSource = data.Tables[srcTable].DefaultView;
            srcGridView.DataBind();
            if (data.Tables[srcTable].Rows.Count == 0) srcGridView.ShowFooter = true;
            else srcGridView.ShowFooter = false;
        }

        public void BindList(string command, string srcTable, DataList srcDataList)
        {
            Fill(command, srcTable);
            srcDataList.DataSource = data.Tables[srcTable].DefaultView;
            srcDataList.DataBind();
            if (data.Tables[srcTable].Rows.Count == 0) srcDataList.ShowFooter = true;
            else srcDataList.ShowFooter = false;
        }

        /// <summary>
        /// Uses the same count, page and query building as the paged BindGrid, but binds a DataList
        /// instead.
        /// </summary>
        public void BindList(string sql, string filter, string order, string srcTable, DataList srcDataList, int pageSize, Label srcLabel)
        {
            Fill("Select count(id) as count_1 from " + srcTable + filter, "count");
            int amount = int.Parse(Data.Tables["count"].Rows[0]["count_1"].ToString());
            int pagenow = GetPageNow();
            int pagecount = (int)Math.Ceiling((double)amount / pageSize);

            sql = "Select top " + pageSize + sql + filter;
            if (pagenow > 1)
            { sql = sql + " and id not in (select top " + pageSize * (pagenow - 1) + " id from " + srcTable + filter + " order by " + order + ")"; }

            sql = sql + " order by " + order;


            BindList(sql, srcTable, srcDataList);
            srcLabel.Text = GetPagedButtons(pagenow, pagecount, pageSize, amount);
        }


        public void BindDropDownList(string command, string srcTable, DropDownList srcList)
        {
            Fill(command, srcTable);
            foreach (DataRow item in Data.Tables[srcTable].Rows)
            {
                ListItem list = new ListItem();
                // Column 0 supplies the text and column 1 the value. When a depth column exists,
                // ConvertDepth's result prefixes the text; any exception, such as a missing depth
                // column, falls back to the plain text.
                try { list.Text = ConvertDepth(item["depth"]) + item[0].ToString(); }
                catch { list.Text = item[0].ToString(); }
                list.Value = item[1].ToString();
                srcList.Items.Add(list);
            }
        }

        public void BindCheckBoxList(string command, string srcTable, CheckBoxList srcList)
        {
            Fill(command, srcTable);
            foreach (DataRow item in Data.Tables[srcTable].Rows)
            {
                ListItem list = new ListItem();
                list.Text = item[0].ToString();
                list.Value = item[1].ToString();
                srcList.Items.Add(list);
            }
        }

        public string Update(string srcTable)
        {
            // Always uses the first adapter recorded by Fill. The command builder derives insert,
            // update and delete commands from that adapter's select, so srcTable must have been
            // loaded by that query.
            OleDbDataAdapter adapter = (OleDbDataAdapter)adapters[0];
            using (OleDbCommandBuilder ocb = new OleDbCommandBuilder(adapter))
            {
                adapter.Update(data, srcTable);
                data.Tables[srcTable].AcceptChanges();
                // @@Identity is read on the same connection, so it gives the identity from the
                // insert just sent. This Fill also appends one more adapter to adapters.
                Fill("Select @@Identity as ID", "data_id");
                return data.Tables["data_id"].Rows[0]["ID"].ToString();
            }
        }

        /// <summary>
        /// index is the zero-based position of the wanted Fill call in adapters.
        /// </summary>
        public string Update(string srcTable, int index)
        {
            OleDbDataAdapter adapter = (OleDbDataAdapter)adapters[index];
            using (OleDbCommandBuilder ocb = new OleDbCommandBuilder(adapter))
            {
                adapter.Update(data, srcTable);
                data.Tables[srcTable].AcceptChanges();
                Fill("Select @@Identity as ID", "data_id");
                return data.Tables["data_id"].Rows[0]["ID"].ToString();
            }
        }

        public int Execute(string command)
        {
            using (OleDbCommand ocmd = new OleDbCommand(command, conn))
            {
                // Returns the number of rows affected.
                return ocmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Compress the unreferenced spaces in the database.
        /// </summary>
        /// <param name="dbpath"></param>
        public static void Compress(string dbpath)
        {
            // dbpath must contain a backslash; the compacted copy is written as ICache.tmp beside
            // the original.
            string dbpath2 = dbpath.Substring(0, dbpath.LastIndexOf("\\")) + "\\ICache.tmp";

            string sourceConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbpath;
            string destConnStr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbpath2;

            // The JRO engine is created from its ProgID and called by late binding, so no COM
            // reference is needed at compile time.
            object objJet = Activator.CreateInstance(System.Type.GetTypeFromProgID("JRO.JetEngine"));
            objJet.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, objJet, new object[] { sourceConnStr, destConnStr });
            // Moves the compacted copy over the original without keeping a backup file.
            System.IO.File.Replace(dbpath2, dbpath, null);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(objJet);
        }
	}
	#endregion

}
