/*
 * Gathers a category id and all its descendants by following the parent column depth-first,
 * reading each level through R, and builds one comma-separated string. For example, if 1 has
 * children 2 and 3 and 2 has child 4, Childs becomes "2,4,3,1".
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using IxneRel.Data;


namespace IxneRel
{
	public class Categories : System.Web.UI.Page
	{
		OleDbClient R;
		public string Childs;
		public string Root;
        public string TableName;
		
		public Categories(IxneRel.Data.OleDbClient r, string id, string table) {
			if (r == null) R = new OleDbClient(); else R = r;
			
			//TableName	
			TableName = table;
			
			//get child categories into Childs
			GetChilds(id);
			
			//add ID
			Childs += id;
		}
        public Categories(IxneRel.Data.OleDbClient r, string id) : this (r, id, "b_article_categories") {}
		
		protected void UnLoad()
		{
			R.Dispose();
		}
		
		private void GetChilds(string parent)
		{
			long parentId;
			// An id that is not numeric adds no children, but the constructor still appends it.
			if (!long.TryParse(parent, out parentId)) return;
			// Doubling "]" keeps the name inside the brackets.
			string table = TableName == null ? null : TableName.Replace("]", "]]");
			// Each parent fills its own named table, so deeper calls do not overwrite the rows
			// being looped over here.
			R.Fill("select id from ["+table+"] where parent = "+parentId, "data_childs_"+parent);
			foreach(DataRow d in R.Data.Tables["data_childs_"+parent].Rows)
			{
				Childs = Childs + d["id"].ToString() +",";
				GetChilds(d["id"].ToString());
			}
		}
	}
}
