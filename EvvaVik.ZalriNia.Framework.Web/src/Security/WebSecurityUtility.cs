namespace EvvaVik.ZalriNia.Framework.Web.Security
{
    #region Using Directives

    using System;
    using System.Web;
    using System.Web.Security;
    using EvvaVik.ZalriNia.Framework.Web.Properties;

    #endregion

    /// <summary>
    /// 与 Web 安全操作有关的实用工具集合。
    /// </summary>
    public static class WebSecurityUtility
    {
        #region Public Fields

        /// <summary>
        /// <see cref="FormsAuthenticationTicket.Version"/> 成员的值。
        /// </summary>
        public static readonly Int32 FormsAuthenticationTicketVersion = new FormsAuthenticationTicket(String.Empty, false, 0).Version;

        #endregion

        #region Public Methods

        /// <summary>
        /// 创建一个 <see cref="FormsAuthenticationTicket"/>。
        /// </summary>
        /// <param name="userName">与票据相关联的用户名。</param>
        /// <param name="issueDate">票据发布时间。</param>
        /// <param name="timeout">验证票据的持续时间。</param>
        /// <param name="isPersistent">一个值，该值指示验证票据是否存储在持久性 Cookie 中。</param>
        /// <param name="userData">与票据关联的用户数据。</param>
        /// <param name="cookiePath">一个值，用于在客户端发送票据 Cookie 时都保留相同的路径。</param>
        /// <returns>一个 <see cref="FormsAuthenticationTicket"/>。</returns>
        public static FormsAuthenticationTicket CreateFormsAuthenticationTicket(String userName, DateTime? issueDate, TimeSpan? timeout, Boolean? isPersistent, String userData, String cookiePath)
        {
            // Without an issue date, the current local time is used. Expiration is the issue date
            // plus the timeout. For example, issued at 10:00 with a 30-minute timeout, it expires
            // at 10:30.
            DateTime dateTime = issueDate ?? DateTime.Now;
            // Every null argument falls back to a FormsAuthentication setting or an empty string,
            // so the ticket constructor never receives null. The version is the value a default
            // ticket reports.
            return new FormsAuthenticationTicket(FormsAuthenticationTicketVersion, userName ?? String.Empty, dateTime, dateTime.AddMinutes((timeout ?? FormsAuthentication.Timeout).TotalMinutes), isPersistent ?? false, userData ?? String.Empty, cookiePath ?? FormsAuthentication.FormsCookiePath);
        }

        /// <summary>
        /// 创建一个与 <see cref="FormsAuthentication"/> 兼容的 <see cref="HttpCookie"/>。
        /// </summary>
        /// <param name="name">Cookie 名称。</param>
        /// <param name="value">Cookie 值。</param>
        /// <returns>一个 <see cref="HttpCookie"/>。</returns>
        public static HttpCookie CreateFormsAuthenticationCookie(String name, String value)
        {
            // 创建 Cookie
            HttpCookie cookie = new HttpCookie(name, value);
            // 设置 Cookie 值
            SetupFormsAuthenticationCookie(cookie);
            // 返回 Cookie
            return cookie;
        }

        /// <summary>
        /// 创建一个与 <see cref="FormsAuthentication"/> 兼容的 <see cref="HttpCookie"/>。
        /// </summary>
        /// <param name="ticket">一个 <see cref="FormsAuthenticationTicket"/>。</param>
        /// <returns>一个 <see cref="HttpCookie"/>。</returns>
        public static HttpCookie CreateFormsAuthenticationCookie(FormsAuthenticationTicket ticket)
        {
            // 如果不支持 Cookie
            if (!FormsAuthentication.CookiesSupported)
            {
                // An encrypted ticket can only travel in a cookie, so cookieless configurations
                // are rejected.
                throw new HttpException(Resources.Http_WebSecurityUtility_CookieNotSupported);
            }
            // 加密票据
            String encryptedTicket = FormsAuthentication.Encrypt(ticket);
            // An empty result from Encrypt would yield a cookie that can never be decrypted, so it
            // is treated as a failure.
            if (String.IsNullOrEmpty(encryptedTicket))
            {
                throw new HttpException(Resources.Http_WebSecurityUtility_UnableToEncryptCookieTicket);
            }
            String name = FormsAuthentication.FormsCookieName;
            // 新建 Form 认证 Cookie
            HttpCookie cookie = CreateFormsAuthenticationCookie(name, encryptedTicket);
            // 设置路径
            cookie.Path = ticket.CookiePath;
            // 如果设置了永久持有 Cookie
            if (ticket.IsPersistent)
            {
                // 计算过期时间
                DateTime minimumExpiration = DateTime.Now.AddMonths(3);
                // 设置 Cookie 过期时间
                cookie.Expires = (minimumExpiration < ticket.Expiration) ? ticket.Expiration : minimumExpiration;
            }
            return cookie;
        }

        /// <summary>
        /// 更新一个与 <see cref="FormsAuthentication"/> 兼容的 <see cref="HttpCookie"/>。
        /// </summary>
        /// <param name="userName">与票据相关联的用户名。</param>
        /// <param name="issueDate">票据发布时间。</param>
        /// <param name="timeout">验证票据的持续时间。</param>
        /// <param name="isPersistent">一个值，该值指示验证票据是否存储在持久性 Cookie 中。</param>
        /// <param name="userData">与票据关联的用户数据。</param>
        /// <param name="cookiePath">一个值，用于在客户端发送票据 Cookie 时都保留相同的路径。</param>
        public static void RewriteFormsAuthenticationCookie(String userName, DateTime? issueDate, TimeSpan? timeout, Boolean? isPersistent, String userData, String cookiePath)
        {
            // 如果不支持 Cookie
            if (!FormsAuthentication.CookiesSupported)
            {
                // The cookie-support check comes before the context check. A cookieless setup
                // therefore throws even outside a request.
                throw new HttpException(Resources.Http_WebSecurityUtility_CookieNotSupported);
            }
            // 获取当前 Http 上下文
            HttpContext context = HttpContext.Current;
            // 上下文不能为裸指针
            if (context == null)
            {
                // Outside a request there are no response cookies, so the call silently does
                // nothing.
                return;
            }
            // 重建 Cookie
            RewriteFormsAuthenticationCookie(context.Response.Cookies, userName, issueDate, timeout, isPersistent, userData, cookiePath);
        }

        /// <summary>
        /// 更新一个与 <see cref="FormsAuthentication"/> 兼容的 <see cref="HttpCookie"/>。
        /// </summary>
        /// <param name="responseCookies">响应 Cookie 的集合。</param>
        /// <param name="userName">与票据相关联的用户名。</param>
        /// <param name="issueDate">票据发布时间。</param>
        /// <param name="timeout">验证票据的持续时间。</param>
        /// <param name="isPersistent">一个值，该值指示验证票据是否存储在持久性 Cookie 中。</param>
        /// <param name="userData">与票据关联的用户数据。</param>
        /// <param name="cookiePath">一个值，用于在客户端发送票据 Cookie 时都保留相同的路径。</param>
        public static void RewriteFormsAuthenticationCookie(HttpCookieCollection responseCookies, String userName, DateTime? issueDate, TimeSpan? timeout, Boolean? isPersistent, String userData, String cookiePath)
        {
            // 设置票据
            SetFormsAuthenticationCookie(responseCookies, CreateFormsAuthenticationTicket(userName, issueDate, timeout, isPersistent, userData, cookiePath));
        }

        /// <summary>
        /// 如果传入的 Cookie 票据已较旧，则替换为一个新的 Cookie。
        /// </summary>
        public static void RenewFormsAuthenticationCookieIfOld()
        {
            // 如果不支持 Cookie
            if (!FormsAuthentication.CookiesSupported)
            {
                throw new HttpException(Resources.Http_WebSecurityUtility_CookieNotSupported);
            }
            // 获取当前 Http 上下文
            HttpContext context = HttpContext.Current;
            // 上下文不能为裸指针
            if (context == null)
            {
                return;
            }
            RenewFormsAuthenticationCookieIfOld(context.Request.Cookies, context.Response.Cookies);
        }

        /// <summary>
        /// 如果传入的 Cookie 票据已较旧，则替换为一个新的 Cookie。
        /// </summary>
        /// <param name="requestCookies">请求 Cookie 的集合。</param>
        /// <param name="responseCookies">响应 Cookie 的集合。</param>
        public static void RenewFormsAuthenticationCookieIfOld(HttpCookieCollection requestCookies, HttpCookieCollection responseCookies)
        {
            // Without an incoming forms cookie there is nothing to renew.
            HttpCookie cookie = requestCookies[FormsAuthentication.FormsCookieName];
            // 请求的 Cookie 不能为裸指针
            if (cookie == null)
            {
                return;
            }
            FormsAuthenticationTicket ticket;
            try
            {
                // 解析 Cookie
                ticket = FormsAuthentication.Decrypt(cookie.Value);
            }
            catch (ArgumentException ex)
            {
                // Decrypt throws ArgumentException for a malformed value. It is rewrapped with a
                // message about the cookie.
                throw new HttpException(Resources.Http_WebSecurityUtility_CannotDecryptCookie, ex);
            }
            // An expired ticket is not renewed.
            if (ticket == null || ticket.Expired)
            {
                return;
            }
            // 刷新 Cookie 时间
            FormsAuthenticationTicket renewTicket = FormsAuthentication.RenewTicketIfOld(ticket);
            // 检查是否需要刷新
            if (ReferenceEquals(ticket, renewTicket))
            {
                return;
            }
            // 设置 Cookie
            SetFormsAuthenticationCookie(responseCookies, renewTicket);
        }

        /// <summary>
        /// 移除当前的表单 Cookie。
        /// </summary>
        public static void RemoveFormsAuthenticationCookie()
        {
            // 如果不支持 Cookie
            if (!FormsAuthentication.CookiesSupported)
            {
                throw new HttpException(Resources.Http_WebSecurityUtility_CookieNotSupported);
            }
            // 获取当前 Http 上下文
            HttpContext context = HttpContext.Current;
            // 上下文不能为裸指针
            if (context == null)
            {
                return;
            }
            // The browser capability decides which placeholder value is written into the expired
            // cookie.
            RemoveFormsAuthenticationCookie(context.Request.Cookies, context.Response.Cookies, context.Request.Browser.SupportsEmptyStringInCookieValue);
        }

        /// <summary>
        /// 移除表单 Cookie。
        /// </summary>
        /// <param name="requestCookies">请求 Cookie 的集合。</param>
        /// <param name="responseCookies">响应 Cookie 的集合。</param>
        /// <param name="supportsEmptyStringInCookieValue">一个值，该值指示客户端浏览器是否支持空字符串做为 Cookie 的值。</param>
        public static void RemoveFormsAuthenticationCookie(HttpCookieCollection requestCookies, HttpCookieCollection responseCookies, Boolean supportsEmptyStringInCookieValue)
        {
            // 获取 Cookie 名称
            String name = FormsAuthentication.FormsCookieName;
            // 尝试获取当前值
            HttpCookie requestCookie = requestCookies[name];
            // 请求的 Cookie 不能为裸指针
            if (requestCookie == null)
            {
                return;
            }
            FormsAuthenticationTicket ticket;
            try
            {
                // 解析票据
                ticket = FormsAuthentication.Decrypt(requestCookie.Value);
                // 票据不能为裸指针
                if (ticket == null)
                {
                    // A cookie whose ticket cannot be read is left alone, because its path, which
                    // is needed to overwrite it, is unknown.
                    return;
                }
            }
            catch (ArgumentException ex)
            {
                throw new HttpException(Resources.Http_WebSecurityUtility_CannotDecryptCookie, ex);
            }
            // 构造一个无效 Cookie 值
            String value = supportsEmptyStringInCookieValue ? String.Empty : "NoCookie";
            // 构造一个新的 Cookie
            HttpCookie cookie = CreateFormsAuthenticationCookie(name, value);
            // 设置新的路径
            cookie.Path = ticket.CookiePath;
            // 设置过期时间
            cookie.Expires = new DateTime(1999, 10, 12);
            // 保存 Cookie
            SaveCookie(responseCookies, cookie);
        }

        /// <summary>
        /// 设置 <paramref name="cookie"/> 的各个值，使之与 <see cref="FormsAuthentication"/> 兼容。
        /// </summary>
        /// <param name="cookie">指定的 Cookie 实例。</param>
        public static void SetupFormsAuthenticationCookie(HttpCookie cookie)
        {
            // 必须用 HTTP 方式获取
            cookie.HttpOnly = true;
            // Cookie 路径
            cookie.Path = FormsAuthentication.FormsCookiePath;
            // Cookie 安全 https
            cookie.Secure = FormsAuthentication.RequireSSL;
            // 域名
            if (FormsAuthentication.CookieDomain != null)
            {
                cookie.Domain = FormsAuthentication.CookieDomain;
            }
            // SameSite属性
            Object sameSite = Reflections.FormsAuthentication.GetCookieSameSite();
            if (sameSite != null)
            {
                Reflections.HttpCookie.SetSameSite(cookie, sameSite);
            }
        }

        #endregion

        #region Private Methods

        private static void SetFormsAuthenticationCookie(HttpCookieCollection responseCookies, FormsAuthenticationTicket ticket)
        {
            // 设置票据
            SaveCookie(responseCookies, CreateFormsAuthenticationCookie(ticket));
        }

        private static void SaveCookie(HttpCookieCollection responseCookies, HttpCookie cookie)
        {
            // 移除指定名称的 Cookie 项
            responseCookies.Remove(cookie.Name);
            // 设置新的 Cookie
            responseCookies.Add(cookie);
        }

        #endregion
    }
}
