/*
 * Exercises the OleDbClient and SqlDbClient data helpers and the User login and purview checks.
 * Each case seeds tables with Site.Db and runs inside a site request with Site.Run. Result strips
 * the empty-response marker and fails if the response wrote anything, so these jobs must only
 * return values. The paged cases use the request's handler, which is the running page, so the page
 * number comes from the query passed to Run.
 */
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using IxneRel.Data;
using Xunit;

namespace IxneRel.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Six friends, of which only 3 has a logo, so the l_logo = '' filter keeps five rows: 1,
        /// 2, 4, 5 and 6.
        /// </summary>
        const string Friends = "delete from b_friends; insert into b_friends (id, l_title, l_url, l_logo) values"
            + " (1, 'f1', 'u1', ''), (2, 'f2', 'u2', ''), (3, 'f3', 'u3', 'x.gif'), (4, 'f4', 'u4', ''), (5, 'f5', 'u5', ''), (6, 'f6', 'u6', '')";

        [Fact]
        public void SettingsComeFromConfig()
        {
            // Each b_config column set here must come back under the same key in Configuration.
            Site.Db("update b_config set title='T', keywords='K', description='D', address='A', tel='1', fax='2', email='e@x', icp='I'");
            Assert.Equal("T K D A 1 2 e@x I", Site.Result(Site.Run("", () =>
            {
                OleDbClient r = new OleDbClient();
                return string.Join(" ", new[] { "title", "keywords", "description", "address", "tel", "fax", "email", "icp" }.Select(key => r.Configuration[key]));
            })));
        }

        [Fact]
        public void CategoriesListChildsDepthFirst()
        {
            Site.Db("delete from b_article_categories; insert into b_article_categories (id, name, parent) values (1, 'a', 0), (2, 'b', 1), (3, 'c', 1), (4, 'd', 2), (5, 'e', 0)");
            // Childs lists descendants depth first with the category itself last. Since 1 has
            // children 2 and 3 and 2 has child 4, this gives 2,4,3,1; an unknown id gives just
            // itself.
            Assert.Equal("2,4,3,1|x", Site.Result(Site.Run("", () => new Categories(null, "1").Childs + "|" + new Categories(null, "x").Childs)));
        }

        [Fact]
        public void BindFillsControlsAndShowsFooterWhenEmpty()
        {
            Site.Db(Friends + "; delete from b_article_categories; insert into b_article_categories (id, name, depth) values (1, 'top', 0), (2, 'sub', 2)");
            // Grid, view and list take their row counts and show the footer only when no rows came
            // back. In the lists the first column becomes the text and the second the value, and a
            // third depth column indents the text by one full-width space per level.
            Assert.Equal("6 False|0 True|6 False|top=1 　　sub=2|none=n1|f1=u1 f2=u2", Site.Result(Site.Run("", () =>
            {
                OleDbClient r = new OleDbClient();
                DataGrid grid = new DataGrid();
                GridView view = new GridView();
                DataList list = new DataList();
                DropDownList tree = new DropDownList(), flat = new DropDownList();
                CheckBoxList check = new CheckBoxList();
                r.BindGrid("select * from b_friends", "grid", grid);
                r.BindView("select * from b_friends where id = 0", "view", view);
                r.BindList("select * from b_friends", "list", list);
                r.BindDropDownList("select name, id, depth from b_article_categories", "tree", tree);
                r.BindDropDownList("select 'none', 'n1'", "flat", flat);
                r.BindCheckBoxList("select l_title, l_url from b_friends where id < 3", "check", check);
                return grid.Items.Count + " " + grid.ShowFooter + "|" + view.Rows.Count + " " + view.ShowFooter + "|" + list.Items.Count + " " + list.ShowFooter
                    + "|" + Items(tree.Items) + "|" + Items(flat.Items) + "|" + Items(check.Items);
            })));
        }

        [Fact]
        public void PagedBindShowsOnePageAndPager()
        {
            Site.Db(Friends);
            // Five matching rows at two per page make three pages. Page 1 holds 1 and 2; page 2
            // skips 3 and holds 4 and 5; every link keeps id=7.
            Assert.Equal("1,2|1,2|共 5 条记录 每页 2 条 第 1/3 页 首页 上一页 <a href=?id=7&page=2>下一页</a> <a href=?id=7&page=3>尾页</a>",
                Site.Result(Site.Run("id=7", PagedJob)));
            Assert.Equal("4,5|4,5|共 5 条记录 每页 2 条 第 2/3 页 <a href=?id=7&page=1>首页</a> <a href=?id=7&page=1>上一页</a> <a href=?id=7&page=3>下一页</a> <a href=?id=7&page=3>尾页</a>",
                Site.Result(Site.Run("id=7&page=2", PagedJob)));
        }

        static string PagedJob()
        {
            // Default.aspx is served by OleDbPage, so the handler is the running page and reads
            // page from this request.
            OleDbClient r = (OleDbClient)HttpContext.Current.Handler;
            DataGrid grid = new DataGrid();
            DataList list = new DataList();
            Label gridLabel = new Label(), listLabel = new Label();
            // The arguments are the select list without its select keyword, the where clause, the
            // key column, the table name, the control, the page size and the label that receives
            // the pager.
            r.BindGrid(" * from b_friends", " where l_logo = ''", "id", "b_friends", grid, 2, gridLabel);
            string gridIds = Ids(r.Data.Tables["b_friends"]);
            r.BindList(" * from b_friends", " where l_logo = ''", "id", "b_friends", list, 2, listLabel);
            // Grid and list paging over the same query must give the same pager text.
            Assert.Equal(gridLabel.Text, listLabel.Text);
            return gridIds + "|" + Ids(r.Data.Tables["b_friends"]) + "|" + listLabel.Text;
        }

        [Fact]
        public void UpdateReturnsNewIdsAndExecuteCountsRows()
        {
            Site.Db(Friends + "; delete from d_users");
            // Expects 7 for the added friend, 1 for the first user, and 6 rows updated: the five
            // original rows without a logo plus f7.
            Assert.Equal("7 7|1 1|6", Site.Result(Site.Run("", () =>
            {
                OleDbClient r = new OleDbClient();
                r.Fill("select * from b_friends", "friends");
                // A null id lets the database assign it; Update returns that id as a string, which
                // is checked against a fresh read.
                r.Data.Tables["friends"].Rows.Add(null, "f7", "u7", "");
                string friend = r.Update("friends");
                r.Fill("select * from d_users", "users");
                r.Data.Tables["users"].Rows.Add(null, "u", "p", "n", 1);
                string user = r.Update("users", 2);
                r.Fill("select id from b_friends where l_title = 'f7'", "check");
                r.Fill("select id from d_users where username = 'u'", "check2");
                return friend + " " + r.Data.Tables["check"].Rows[0]["id"] + "|" + user + " " + r.Data.Tables["check2"].Rows[0]["id"]
                    + "|" + r.Execute("update b_friends set l_url = 'v' where l_logo = ''");
            })));
        }

        [Fact]
        public void CompressReportsAFailedCompaction()
        {
            // Compacting a file that does not exist must throw.
            Assert.ThrowsAny<System.Exception>(() => OleDbClient.Compress(@"C:\site\App_Data\missing.mdb"));
        }

        [Fact]
        public void LoginFillsSessionOnlyForRightPassword()
        {
            Site.Db("delete from d_users; insert into d_users (id, username, password, nickname, groupid) values (9, 'mary', 'pw', 'M', 3)");
            Assert.Equal("True 9 mary M 3|False|False", Site.Result(Site.Run("", () =>
            {
                OleDbClient r = new OleDbClient();
                var session = HttpContext.Current.Session;
                // A right password fills id, username, nickname and groupid in the session. A
                // wrong one, or input full of quotes, returns False.
                return User.Login(r, "mary", "pw") + " " + session["id"] + " " + session["username"] + " " + session["nickname"] + " " + session["groupid"]
                    + "|" + User.Login(r, "mary", "bad") + "|" + User.Login(r, "x' or '1'='1", "x' or '1'='1");
            })));
        }

        [Fact]
        public void CheckPurviewByAdminLevel()
        {
            // With no admin session the check gives False. Admin 2 with purview 1,3 passes 3 but
            // not 2, and admin 4 passes 2 whatever the list.
            Assert.Equal("False|True False|True", Site.Result(Site.Run("", () =>
            {
                var session = HttpContext.Current.Session;
                string none = User.CheckPurview(1).ToString();
                session["adminid"] = "2";
                session["purview"] = "1,3";
                string low = User.CheckPurview(3) + " " + User.CheckPurview(2);
                session["adminid"] = "4";
                return none + "|" + low + "|" + User.CheckPurview(2);
            })));
        }

        [Fact]
        public void SqlDbClientPagesBindings()
        {
            Site.Db(Friends);
            // On Sql.aspx with page=2 the grid pages like the OleDb one, with links carrying only
            // page. The list overload without a where clause pages all six rows at four per page,
            // so page 2 holds 2 rows. Its summary omits the page size, and next and last stay
            // plain on the last page.
            Assert.Equal("4,5|共 5 条记录 每页 2 条 第 2/3 页 <a href=?page=1>首页</a> <a href=?page=1>上一页</a> <a href=?page=3>下一页</a> <a href=?page=3>尾页</a>"
                + "|2 共 6 条记录 第 2/2 页 <a href=?page=1>首页</a> <a href=?page=1>上一页</a> 下一页 尾页", Site.Result(Site.Run("page=2", () =>
            {
                SqlDbClient r = (SqlDbClient)HttpContext.Current.Handler;
                DataGrid grid = new DataGrid();
                DataList list = new DataList();
                Label gridLabel = new Label(), listLabel = new Label();
                r.BindGrid(" * from b_friends", " where l_logo = ''", "id", "b_friends", grid, 2, gridLabel);
                string gridIds = Ids(r.Data.Tables["b_friends"]);
                r.BindList("select * from b_friends", "all", list, 4, listLabel);
                return gridIds + "|" + gridLabel.Text + "|" + list.Items.Count + " " + listLabel.Text;
            }, "Sql.aspx")));
        }

        [Fact]
        public void SqlDbClientSaves()
        {
            Site.Db(Friends);
            // Update and GetIdentity both report the new id 7, and deleting id 1 affects one row.
            Assert.Equal("7 7 7|1", Site.Result(Site.Run("", () =>
            {
                SqlDbClient r = new SqlDbClient();
                r.Fill("select * from b_friends", "friends");
                r.Data.Tables["friends"].Rows.Add(null, "f7", "u7", "");
                string id = r.Update("friends");
                string identity = r.GetIdentity();
                r.Fill("select id from b_friends where l_title = 'f7'", "check");
                return id + " " + identity + " " + r.Data.Tables["check"].Rows[0]["id"] + "|" + r.Execute("delete from b_friends where id = 1");
            })));
        }

        /// <summary>
        /// Joins the id column of each row in table order.
        /// </summary>
        static string Ids(DataTable table)
        {
            return string.Join(",", table.Rows.Cast<DataRow>().Select(row => row["id"].ToString()));
        }

        /// <summary>
        /// Joins each item as text=value, separated by spaces.
        /// </summary>
        static string Items(ListItemCollection items)
        {
            return string.Join(" ", items.Cast<ListItem>().Select(item => item.Text + "=" + item.Value));
        }
    }
}
