/*
 * Checks the Articles helpers and constructors against the shared site database. Each case seeds
 * its tables through Site.Db and runs its code as one request through Site.Run. Parallel runs are
 * switched off because every case writes the same database and the static job and result held by
 * Site.
 */
using IxneRel.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxneRel.Tests
{
    public class ArticlesTests
    {
        /// <summary>
        /// The verify, state and star helpers map codes to fixed markup, and codes outside their
        /// cases give an empty string. GetLink returns a non-empty link as is and otherwise falls
        /// back to ../{type}-{id}.aspx.
        /// </summary>
        [Fact]
        public void FieldHelpers()
        {
            Assert.Equal("<font color=#FF0000>未通过</font>", Articles.GetVerify(0));
            Assert.Equal("<font color=#00AA00>已通过</font>", Articles.GetVerify("1"));
            Assert.Equal("", Articles.GetVerify(2));
            Assert.Equal("", Articles.GetState(0));
            Assert.Equal("<font color=red>荐</font>", Articles.GetState(1));
            Assert.Equal("<font color=red>热</font>", Articles.GetState(2));
            Assert.Equal("<font color=red>顶</font>", Articles.GetState(3));
            Assert.Equal("<img src=../images/star.gif><img src=../images/star.gif><img src=../images/star.gif>", Articles.GetStars(3));
            Assert.Equal("", Articles.GetStars(0));
            Assert.Equal("http://x/", Articles.GetLink(12, "http://x/", "article"));
            Assert.Equal("../article-12.aspx", Articles.GetLink(12, "", "article"));
        }

        /// <summary>
        /// Category 1 (A) is the root of B (2, with its own link) and C (3). P (4) is a separate
        /// root with purview 5, and the two users sit in groups 3 and 5.
        /// </summary>
        const string Tree = "delete from b_article_categories; delete from d_users;"
            + "insert into b_article_categories (id, name, parent, root, depth, link, foldername, purview) values"
            + " (1, 'A', 0, 1, 0, '', 'news', 0), (2, 'B', 1, 1, 1, 'b.aspx', 'news', 0), (3, 'C', 2, 1, 2, '', 'news', 0), (4, 'P', 0, 4, 0, '', 'vip', 5);"
            + "insert into d_users (username, password, nickname, groupid) values ('low', 'pw', 'L', 3), ('high', 'pw', 'H', 5);";

        [Fact]
        public void CategoryPageClimbsToTheRoot()
        {
            Site.Db(Tree);
            // For category 3 the title runs from C up to A and the path runs from A down. B uses
            // its own link, the others use foldername-id, and the root is 1.
            Assert.Equal("C - B - A - |<a href=../news-1.aspx>A</a> > <a href=../b.aspx>B</a> > <a href=../news-3.aspx>C</a> > |C|1",
                Site.Result(Site.Run("", () => { Articles a = new Articles(3); return a.Title + "|" + a.Path + "|" + a.ClassName + "|" + a.Root; })));
            // With id=2 in the query the class name is B, so the query's id wins over the
            // constructor argument.
            Assert.Equal("B", Site.Result(Site.Run("id=2", () => new Articles(3).ClassName)));
        }

        [Fact]
        public void PurviewRefusesVisitorsAndLowerGroups()
        {
            Site.Db(Tree);
            const string alert = "<script language=javascript>alert('对不起，您没有访问该栏目的权限！');window.location.href='/';</script>";
            // A visitor and a group-3 user both get the alert script written into the response.
            // Group 5, equal to the purview, gets the name P and an empty response.
            Assert.Contains(alert, Site.Run("", () => new Articles(4).ClassName));
            Assert.Contains(alert, Site.Run("", () => { OleDbClient r = new OleDbClient(); User.Login(r, "low", "pw"); return new Articles(r, 4).ClassName; }));
            Assert.Equal("P\n--\n", Site.Run("", () => { OleDbClient r = new OleDbClient(); User.Login(r, "high", "pw"); return new Articles(r, 4).ClassName; }));
        }

        [Fact]
        public void ShowMenuDropsDownOnlyVisibleChildren()
        {
            // At the top level are One (orderflag 2), Two (orderflag 1, own link) and Hid
            // (hidden). Kid sits under One, HidKid (hidden) under Two, and Deep one level further
            // under Kid.
            Site.Db("delete from b_article_categories; insert into b_article_categories (id, name, parent, depth, link, foldername, hidden, orderflag) values"
                + " (1, 'One', 0, 0, '', 'news', 0, 2), (2, 'Two', 0, 0, 'two.aspx', '', 0, 1), (3, 'Hid', 0, 0, '', 'h', 1, 0),"
                + " (4, 'Kid', 1, 1, '', 'news', 0, 0), (5, 'HidKid', 2, 1, '', 'news', 1, 0), (6, 'Deep', 4, 2, '', 'news', 0, 0)");
            string menu = Site.Result(Site.Run("", () => Articles.ShowMenu()));
            // The home link comes first, then top-level items by ascending orderflag, so Two
            // precedes One and Hid is absent.
            Assert.StartsWith("<span class=menuitem><a href=/>网站首页</a></span><span class=menuitem><a id=\"menu2\" href=../two.aspx>Two</a></span>"
                + "<span class=menuitem><a id=\"menu1\" href=../news-1.aspx>One</a></span><script language=javascript>", menu);
            // Only One gets a drop-down, since Two's only child is hidden. Depth-2 Deep is left
            // out of the menu.
            Assert.Contains("var menu1 = ms.addMenu(document.getElementById('menu1'));\r\nmenu1.addItem('  &nbsp;Kid&nbsp;  ', '../news-4.aspx');\r\nmtDropDown.renderAll();", menu);
            Assert.DoesNotContain("menu2 =", menu);
            Assert.DoesNotContain("Hid", menu);
            Assert.DoesNotContain("Deep", menu);
        }

        [Fact]
        public void ShowLinksByType()
        {
            // ShowLinks(0) lists links without a logo in a select box that opens the chosen site;
            // ShowLinks(1) shows links with a logo as 88x31 images.
            Site.Db("delete from b_friends; insert into b_friends (l_title, l_url, l_logo) values ('Plain', 'http://p/', ''), ('Logo', 'http://l/', 'l.gif')");
            Assert.Equal("<select style='width:152px' onchange=\"if(this.options[this.selectedIndex].value!=''){window.open(this.options[this.selectedIndex].value,'_blank');}\">"
                + "<option value=''>相关网站链接</option><option value='http://p/'>Plain</option></select>"
                + "|<a href='http://l/'><img src=l.gif width=88 height=31 border=0></a>",
                Site.Result(Site.Run("", () => Articles.ShowLinks(0) + "|" + Articles.ShowLinks(1))));
        }
    }
}
