/*
 * Checks a username and password against the d_users table and copies the matching row's id,
 * username, nickname and groupid into the ASP.NET session. It separately decides permission from
 * the session values adminid and purview. Both methods use HttpContext.Current, so they only work
 * inside a request with session state.
 */
using System;
using System.Web;
using IxneRel.Data;

namespace IxneRel {
	public class Users {
		/// <summary>
		/// 用户类
		/// </summary>
		public Users() {
		}
    }

    public class User {
        /// <summary>
        /// 用户类
        /// </summary>
        public User() {
        }
    
    
        #region 用户相关 ------------
        /// <summary>
        /// 验证是否登录
        /// </summary>
        /// <param name="username">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>布尔值</returns>
        public static bool Login(OleDbClient r, string username, string password) {
            // Single quotes are doubled before being placed in the SQL literals, and null inputs
            // become empty strings.
            r.Fill("Select Top 1 * From [d_users] where username = '" + (username ?? "").Replace("'", "''") + "' and password = '" + (password ?? "").Replace("'", "''") + "'", "data_user");
                
            // No matching row means the credentials did not match.
            if (r.Data.Tables["data_user"].Rows.Count == 0) {
                return false;
            }
                
            System.Data.DataRow dataRow = r.Data.Tables["data_user"].Rows[0];
            HttpContext.Current.Session["id"] = dataRow["id"].ToString();
            HttpContext.Current.Session["username"] = dataRow["username"].ToString();
            HttpContext.Current.Session["nickname"] = dataRow["nickname"].ToString();
            HttpContext.Current.Session["groupid"] = dataRow["groupid"].ToString();
            return true;
        }

        /// <summary>
        /// 检查权限
        /// </summary>
        /// <param name="limit">权限</param>
        /// <returns>布尔值</returns>
        public static bool CheckPurview(int limit) {
            bool result = false;
            if ((HttpContext.Current.Session["adminid"] != null) && (HttpContext.Current.Session["adminid"].ToString() != "")) {
                // Example: adminid "2", limit 5 and purview "1,5,9" return true on the second
                // entry. Adminid 4 or more, or limit 0 or below, grants access without checking
                // purview.
                if ((int.Parse(HttpContext.Current.Session["adminid"].ToString()) < 4) && (limit > 0)) {

                    foreach (string str in HttpContext.Current.Session["purview"].ToString().Split(new char[] { ',' })) {
                        if (int.Parse(str) == limit) {
                            result = true;
                            break;
                        }
                    }
                }
                else {
                    result = true;
                }
            }
            // False when adminid is missing or empty.
            return result;
        }
        #endregion
    }
}
