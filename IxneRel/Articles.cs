/*
 * Builds the breadcrumb path, page title and access check for one article category, and renders
 * HTML fragments for status labels, star ratings, links, the top menu with its drop-down script,
 * and friend links. A constructor stores or creates the database client, takes the category id
 * from its argument or the "id" query string, then Initialize walks from that category up through
 * its parents with one query per level. Only the first, deepest category sets ClassName and
 * Purview and checks Purview against the session's groupid. The static helpers each create and
 * dispose their own client.
 */
using System;
using System.Web;
using System.Data;
using IxneRel.Data;

namespace IxneRel
{
    public class Articles
    {
        #region------------------------

        private OleDbClient R;
        public string Title;
        public string Path, ClassName;
        public int Root, Cid, Purview;
        /// <summary>
        /// True only when the constructor created R itself, so UnLoad disposes it; a client passed
        /// in by the caller is left for the caller to release.
        /// </summary>
        public bool disposing = false;

        //带查询的
        public Articles(OleDbClient r, object cid)
        {
            if (r == null)
            {
                R = new OleDbClient();
                disposing = true;
            }
            else
            {
                R = r;
            }

            // A null cid leaves Cid at 0 unless the query string supplies one.
            if (cid != null) Cid = Convert.ToInt32(cid);
            Initialize(null);
        }
        //不带查询的
        public Articles(OleDbClient r) : this(r, null)
        {
        }

        //用于非列表的页面
        public Articles(int cid)
            : this(null, cid)
        {
        }

        //用与首页
        public Articles()
            : this(null, null)
        {
        }

        //释放资源
        protected void UnLoad()
        {
            if (disposing) R.Dispose();
        }

        //栏目导航组装
        private void Initialize(object parent)
        {
            // The "id" query string wins over any id given to the constructor.
            if (HttpContext.Current.Request.QueryString["id"] != null) Cid = int.Parse(HttpContext.Current.Request.QueryString["id"]);
            // The first call uses Cid; recursive calls pass the parent column of the row just
            // read.
            int cid = (parent == null) ? Cid : int.Parse(parent.ToString());

            R.Fill("select * from [b_article_categories] where id = " + cid, "data_category");
            // The id must match a row; with no row, Rows[0] throws.
            DataRow dr = R.Data.Tables["data_category"].Rows[0];

            // Overwritten at every level, so Root ends up holding the value from the top-level
            // category.
            Root = Convert.ToInt32(dr["root"]);

            // ClassName is null only on the first call, so the name and permission check come from
            // the requested category and not its ancestors.
            if (ClassName == null)
            {
                ClassName = dr["name"].ToString();
                Purview = int.Parse(dr["purview"].ToString());
                // A Purview of 0 lets everyone in; otherwise groupid must be at least Purview,
                // e.g. Purview 2 with groupid 1 is refused, groupid 3 passes.
                if (Purview > 0)
                {
                    if (HttpContext.Current.Session["groupid"] == null)
                    {
                        Refuse();
                    }
                    else
                    { 
                        if (Convert.ToInt32(HttpContext.Current.Session["groupid"]) < Purview) 
                        {
                            Refuse(); 
                        }
                    }
                }
            }
            // Names add up deepest first: a child "News" under "Home" gives Title "News - Home -
            // ".
            Title += dr["name"].ToString() + " - ";
            if (dr["link"].ToString()!="")
            {
                // Each level is put in front of Path, so the same example reads "Home > News > ";
                // a non-empty link column replaces the generated foldername-id.aspx address.
                this.Path = "<a href=../" + dr["link"].ToString() + ">" + dr["name"].ToString() + "</a> > " + this.Path;
            }
            else
            {
                this.Path = "<a href=../" + dr["foldername"].ToString() + "-" + cid + ".aspx>" + dr["name"].ToString() + "</a> > " + this.Path;
            }
            // Depth 0 ends the climb; any deeper category recurses into its parent.
            if (int.Parse(dr["depth"].ToString())>0) Initialize(dr["parent"]);
        }

        //拒绝请求
        public void Refuse()
        {
            // Writes a script that shows a no-permission alert and sends the browser to the site
            // root, then calls Dispose(true) on the client.
            R.JWrite("alert('对不起，您没有访问该栏目的权限！');window.location.href='/';");
            R.Dispose(true);
        }

        #endregion------------------------------------


        #region-------静态调用函数---------
        //审核状态
        public static string GetVerify(object dr)
        {
            string verify = "";
            // Only 0 and 1 give a label; other numbers give an empty string, and non-numeric text
            // makes int.Parse throw.
            switch (int.Parse(dr.ToString()))
            {
                case 0:
                    verify = "<font color=#FF0000>未通过</font>";
                    break;
                case 1:
                    verify = "<font color=#00AA00>已通过</font>";
                    break;
            }
            return verify;
        }

        //显示信息状态
        public static string GetState(object dr)
        {
            string strState = "";
            switch (int.Parse(dr.ToString()))
            {
                case 0: strState = ""; break;
                case 1: strState = "<font color=red>荐</font>"; break;
                case 2: strState = "<font color=red>热</font>"; break;
                case 3: strState = "<font color=red>顶</font>"; break;
            }
            return strState;
        }

        //星星显示
        public static string GetStars(object dr)
        {
            string strStar = "";
            // The count is parsed from dr; e.g. 3 gives three star images, and 0 or less gives an
            // empty string.
            for (int i = 1; i <= int.Parse(dr.ToString()); i++)
            {
                strStar += "<img src=../images/star.gif>";
            }
            return strStar;
        }

        //网页转向
        public static string GetLink(object id,object link, object filename)
        {
            // With an empty link, id 5 and filename "news", the result is "../news-5.aspx".
            if (link.ToString() != "")
            {
                return link.ToString();
            }
            else
            {
                return "../" + filename.ToString() + "-" + id.ToString() + ".aspx";
            }
        }

        //显示横向菜单
        public static string ShowMenu()
        {
            OleDbClient R=new OleDbClient();

            string strMenu = "<span class=menuitem><a href=/>网站首页</a></span>";
            // The count subquery counts the visible direct children of each top-level category; it
            // decides below which items get a drop-down.
            R.Fill("select *,(select count(id) from [b_article_categories] where parent = c.id and hidden=0) as count from [b_article_categories] c where depth=0 and hidden=0 order by orderflag", "data_menu");
            // This fresh client has filled only data_menu so far, so Tables[0] is that table.
            for (int i = 0; i < R.Data.Tables[0].Rows.Count; i++)
            {
                DataRow drMenu = R.Data.Tables[0].Rows[i];
                strMenu += "<span class=menuitem>";
                if (drMenu["link"].ToString() != "")
                {
                    strMenu += "<a id=\"menu" + drMenu["id"].ToString() + "\" href=../" + drMenu["link"].ToString() + ">" + drMenu["name"].ToString() + "</a>";
                }
                else
                {
                    strMenu += "<a id=\"menu" + drMenu["id"].ToString() + "\" href=../" + drMenu["foldername"].ToString() + "-" + drMenu["id"].ToString() + ".aspx>" + drMenu["name"].ToString() + "</a>";
                }
                strMenu += "</span>";
            }
            // Anchors get ids "menu" plus category id, and the script declares a variable with the
            // same name, so addMenu finds each anchor by that id.
            string strScript = "if (mtDropDown.isSupported()) {\r\n\t\t\t\tvar ms = new mtDropDownSet(mtDropDown.direction.down, -124, 7, mtDropDown.reference.bottomLeft);";
            foreach (DataRow drMenu in R.Data.Tables["data_menu"].Rows)
            {
                // Only categories with visible children get a drop-down variable.
                if (Convert.ToInt32(drMenu["count"]) > 0) strScript += "var menu" + drMenu["id"].ToString() + " = ms.addMenu(document.getElementById('menu" + drMenu["id"].ToString() + "'));\r\n";
            }

            R.Fill("select * from [b_article_categories] where depth=1 and hidden=0 order by orderflag", "data_childs");
            // Each child row adds an item to the variable named after its parent id, declared by
            // the loop above.
            foreach (DataRow drMenu in R.Data.Tables["data_childs"].Rows)
            {
                if (drMenu["link"].ToString() != "")
                {
                    strScript += "menu" + drMenu["parent"].ToString() + ".addItem('  &nbsp;" + drMenu["name"].ToString() + "&nbsp;  ', '../" + drMenu["link"].ToString() + "');\r\n";
                }
                else
                {
                    strScript += "menu" + drMenu["parent"].ToString() + ".addItem('  &nbsp;" + drMenu["name"].ToString() + "&nbsp;  ', '../" + drMenu["foldername"].ToString() + "-" + drMenu["id"].ToString() + ".aspx');\r\n";
                }
            }
            strScript += "mtDropDown.renderAll();\r\n\t\t\t\t}";
            strMenu += "<script language=javascript>" + strScript + "</script>";
            // The static helpers create their own client, so they dispose it before returning.
            R.Dispose();
            return strMenu;
        }

        //显示相关网站链接
        public static string ShowLinks(int type)
        {
            OleDbClient R = new OleDbClient();
            string strLink = "";
            // Type 0 builds a select of friend links without a logo, opening the chosen address in
            // a new window; type 1 builds 88x31 logo images; any other value returns an empty
            // string.
            switch (type)
            {
                case 0:
                    strLink = "<select style='width:152px' onchange=\"if(this.options[this.selectedIndex].value!=''){window.open(this.options[this.selectedIndex].value,'_blank');}\"><option value=''>相关网站链接</option>";
                    R.Fill("select * from [b_friends] where l_logo = ''", "data_links");
                    foreach (DataRow drLinks in R.Data.Tables[0].Rows)
                    {
                        strLink += "<option value='" + drLinks["l_url"].ToString() + "'>" + drLinks["l_title"].ToString() + "</option>";
                    }
                    strLink += "</select>";
                    break;
                case 1:
                    R.Fill("select * from [b_friends] where l_logo <> ''", "data_links");
                    foreach (DataRow drLinks in R.Data.Tables[0].Rows)
                    {
                        strLink += "<a href='" + drLinks["l_url"].ToString() + "'><img src=" + drLinks["l_logo"].ToString() + " width=88 height=31 border=0></a>";
                    }
                    break;
            }
            R.Dispose();
            return strLink;
        }

        #endregion-------静态调用函数---------
    }
}
