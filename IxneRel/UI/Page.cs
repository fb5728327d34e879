/*
 * Base page for the site's pages. It holds a per-page settings dictionary, writes script blocks
 * into the response, reads the requested page number, and builds a pager. GetPageNow reads the
 * page number from the query string. GetPagedButtons takes that number and the page count and
 * wraps the first, previous, next and last labels in links that keep the rest of the query.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace IxneRel.UI
{
    /// <summary>
    /// 页面基类
    /// </summary>
    public class Page : System.Web.UI.Page
    {
        /// <summary>
        /// Starts empty for each page instance; nothing in this class adds to it.
        /// </summary>
        private Dictionary<string, string> configuration = new Dictionary<string, string>();
        public Dictionary<string, string> Configuration { get { return configuration; } }

        //输出脚本
        public void JWrite(string script)
        {
            HttpContext.Current.Response.Write("<script language=javascript>" + script + "</script>");
        }

        //当前页码：缺少、非数字或小于 1 时为第 1 页
        public int GetPageNow()
        {
            int pagenow;
            // There is no upper bound: a page past the last one is returned unchanged.
            if (!int.TryParse(HttpContext.Current.Request.QueryString["page"], out pagenow) || pagenow < 1) pagenow = 1;
            return pagenow;
        }

        //分页按钮
        public string GetPagedButtons(int pagenow, int pagecount, int pageSize, int amount)
        {
            return PagedButtons(pagenow, pagecount, "共 " + amount + " 条记录 每页 " + pageSize + " 条 ");
        }

        public string GetPagedButtons(int curpage, int pagecount, int amount)
        {
            return PagedButtons(curpage, pagecount, "共 " + amount + " 条记录 ");
        }

        private static string PagedButtons(int pagenow, int pagecount, string strButtons)
        {
            // Parsed once and shared by all four links. Each PageLink call overwrites page before
            // printing, so with ?id=7 on page 1 of 3 the next link is ?id=7&page=2.
            NameValueCollection query = HttpUtility.ParseQueryString(HttpContext.Current.Request.Url.Query);
            return strButtons + "第 " + pagenow + "/" + pagecount + " 页 "
                + PageLink(query, 1, "首页", pagenow, pagecount) + " " + PageLink(query, pagenow - 1, "上一页", pagenow, pagecount) + " "
                + PageLink(query, pagenow + 1, "下一页", pagenow, pagecount) + " " + PageLink(query, pagecount, "尾页", pagenow, pagecount);
        }

        private static string PageLink(NameValueCollection query, int page, string text, int pagenow, int pagecount)
        {
            // A target outside 1..pagecount, or equal to the current page, stays plain text, so on
            // page 1 both first and previous are unlinked.
            if (page == pagenow || page < 1 || page > pagecount) return text;
            query["page"] = page.ToString();
            return "<a href=?" + query + ">" + text + "</a>";
        }

        //栏目深度缩进
        public string ConvertDepth(object depth)
        {
            // Gives one full-width space per level, so depth 2 gives two; a null depth converts to
            // 0 and gives an empty string.
            return new string('　', Convert.ToInt32(depth));
        }
    }
}
