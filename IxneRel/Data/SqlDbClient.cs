/*
 * Wraps one open SQL Server connection and one DataSet for a page. The constructor builds a
 * connection string from four values, opens it, and hooks the page's Unload event to Dispose. Each
 * query goes through Fill, which reloads a named table in the shared DataSet and records its
 * adapter in the public adapters list. The Bind methods fill a table and load it into a Web
 * control, paging either in SQL or in memory through PagedDataSource. Update writes a table back
 * through a recorded adapter and returns @@Identity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Web;
using System.Web.UI; 
using System.Web.UI.HtmlControls; 
using System.Web.UI.WebControls; 

namespace IxneRel.Data
{
	#region SqlClient

	/// <summary>
	/// 数据库操作类
	/// </summary>
	public class SqlDbClient : IxneRel.UI.Page
    {
        private SqlConnection conn;
		public  SqlConnection Conn { get { return conn; } set { conn = value; } }
		private DataSet data;
		public  DataSet Data { get { return data; } set { data = value; } }
        /// <summary>
        /// This list is public, so callers can read or add adapters directly. Update indexes it in
        /// Fill order, starting with the first Fill because the constructor adds no adapter.
        /// </summary>
        public ArrayList adapters = new ArrayList();

        public SqlDbClient(string[] args)
		{
            data = new DataSet();
            // args supplies the server, database, user id and password in that order. At least
            // four elements are needed, and any extras are ignored.
            conn = new SqlConnection("data source=" + args[0] + ";initial catalog=" + args[1] + ";user id=" + args[2] + ";password=" + args[3] + ";persist security info=True;packet size=4096");
            conn.Open();

            this.Unload += new EventHandler(SqlDbClient_Unload);
		}

		/// <summary>
		/// Splits the SqlConnString app setting on commas; for example, "srv,db,user,pw" gives the
		/// four constructor arguments.
		/// </summary>
		public SqlDbClient() : this(System.Configuration.ConfigurationSettings.AppSettings["SqlConnString"].Split(new char[]{',' }))
		{}

        public void SqlDbClient_Unload(object sender, EventArgs e)
        {
            Dispose();
        }

        public override void Dispose() { Conn.Close(); Conn.Dispose(); this.Data.Clear(); this.Data.Dispose(); }
        /// <summary>
        /// Performs the same cleanup as Dispose and can then end the current response.
        /// </summary>
        public void Dispose(bool end) { Conn.Close(); Conn.Dispose(); this.Data.Clear(); this.Data.Dispose(); if (end) HttpContext.Current.Response.End(); }

        
        public void Fill(string command, string srcTable)
        {
            // For a missing table, Clear throws NullReferenceException, which is ignored.
            // Otherwise the old rows are dropped so this fill replaces them.
            try { data.Tables[srcTable].Clear(); } catch (NullReferenceException) { }
            SqlDataAdapter adapter = new SqlDataAdapter(command, Conn);
            adapter.Fill(data, srcTable);
            adapters.Add(adapter);
        }

        public void BindGrid(string command, string srcTable, DataGrid srcDataGrid)
        {
            Fill(command, srcTable);
            srcDataGrid.DataSource = data.Tables[srcTable].DefaultView;
            srcDataGrid.DataBind();
            // The footer appears only when no rows came back.
            if (data.Tables[srcTable].Rows.Count == 0) srcDataGrid.ShowFooter = true;
            else srcDataGrid.ShowFooter = false;
        }

        public void BindGrid(string sql, string filter, string order, string srcTable, DataGrid srcDataGrid, int pageSize, Label srcLabel)
        {
            // filter must be empty or begin with a space, and the count column is aliased as count
            // here.
            Fill("Select count(id) as count from " + srcTable + filter, "count");
            int amount = int.Parse(Data.Tables["count"].Rows[0]["count"].ToString());
            int pagenow = GetPageNow();
            int pagecount = (int)Math.Ceiling((double)amount / pageSize);

            sql = "Select top " + pageSize + sql + filter;
            // The exclusion is always added. On page 1 it reads "select top 0 id", which excludes
            // nothing, and because it starts with "and", filter must always hold a where clause.
            // For example, with pageSize 10, page 2 skips the first 10 ids in order.
            sql = sql + " and id not in (select top " + pageSize * (pagenow - 1) + " id from " + srcTable + filter + " order by " + order + ") order by " + order;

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

        public void BindList(string command, string srcTable, DataList srcDataList, int pagesize, Label srcLabel)
        {
            // The page number is read first because it sets CurrentPageIndex below.
            int curpage = GetPageNow();

            // Every row of the query is loaded, and paging then happens in memory.
            Fill(command, srcTable);

            PagedDataSource pageddatasource = new PagedDataSource();
            pageddatasource.DataSource = Data.Tables[srcTable].DefaultView;
            pageddatasource.AllowPaging = true;
            pageddatasource.PageSize = pagesize;
            // PagedDataSource counts pages from zero, so page 1 maps to index 0.
            pageddatasource.CurrentPageIndex = curpage - 1;

            srcDataList.DataSource = pageddatasource;
            srcDataList.DataBind();
            // Calls the base three-argument GetPagedButtons with the page count from
            // PagedDataSource and the total row count.
            srcLabel.Text = base.GetPagedButtons(curpage, pageddatasource.PageCount, Data.Tables[srcTable].Rows.Count);
        }

        /// <summary>
        /// Uses the same SQL paging as the paged BindGrid, but binds a DataList.
        /// </summary>
        public void BindList(string sql, string filter, string order, string srcTable, DataList srcDataList, int pageSize, Label srcLabel)
        {
            Fill("Select count(id) as count from " + srcTable + filter, "count");
            int amount = int.Parse(Data.Tables["count"].Rows[0]["count"].ToString());
            int pagenow = GetPageNow();
            int pagecount = (int)Math.Ceiling((double)amount / pageSize);

            sql = "Select top " + pageSize + sql + filter;
            sql = sql + " and id not in (select top " + pageSize * (pagenow - 1) + " id from " + srcTable + filter + " order by " + order + ") order by " + order;

            BindList(sql, srcTable, srcDataList);
            srcLabel.Text = GetPagedButtons(pagenow, pagecount, pageSize, amount);
        }

        public void BindDropDownList(string command, string srcTable, DropDownList srcList)
        {
            Fill(command, srcTable);
            foreach (DataRow item in Data.Tables[srcTable].Rows)
            {
                ListItem list = new ListItem();
                // Column 0 supplies the text and column 1 the value. A depth column adds
                // ConvertDepth's prefix, and any exception falls back to the plain text.
                try { list.Text = ConvertDepth(item["depth"]) + item[0].ToString(); } catch { list.Text = item[0].ToString(); }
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
            // Always uses the first adapter recorded by Fill, whose select the command builder
            // turns into write commands, so srcTable must come from that query.
            SqlDataAdapter adapter = (SqlDataAdapter)adapters[0];
            using (SqlCommandBuilder scb = new SqlCommandBuilder(adapter))
            {
                adapter.Update(data, srcTable);
                data.Tables[srcTable].AcceptChanges();
                // @@Identity on this connection returns the last identity value inserted through
                // it. This Fill also adds one more adapter to the list.
                Fill("Select @@Identity as ID", "data_id");
                return data.Tables["data_id"].Rows[0]["ID"].ToString();
            }
        }

        public string Update(string srcTable, int index)
        {
            SqlDataAdapter adapter = (SqlDataAdapter)adapters[index];
            using (SqlCommandBuilder scb = new SqlCommandBuilder(adapter))
            {
                adapter.Update(data, srcTable);
                data.Tables[srcTable].AcceptChanges();
                Fill("Select @@Identity as ID", "data_id");
                return data.Tables["data_id"].Rows[0]["ID"].ToString();
            }
        }

        public int Execute(string command)
        {
            using (SqlCommand scmd = new SqlCommand(command, conn))
            {
                // Returns the number of rows affected.
                return scmd.ExecuteNonQuery();
            }
        }


        public string GetIdentity()
        {
            // The alias ID is then read as "id", which works because DataRow column lookup falls
            // back to a case-insensitive match.
            Fill("Select @@Identity as ID", "GetIdentity");
            return Data.Tables["GetIdentity"].Rows[0]["id"].ToString();
        }

	}
	#endregion

}
