/*
 * A WebClient that authenticates its requests to a SharePoint Online host with a FedAuth cookie.
 * The constructor takes the authentication cookie value from the credentials once; every request
 * built by GetWebRequest gets a cookie container holding that value. The container is cached and
 * rebuilt when absent or when the current time passes _expires.
 */
using System;
using System.Net;
using Microsoft.SharePoint.Client;
using System.Security;

namespace SharePointOnlineCmdlets
{
    class SPOWebClient : WebClient
    {
        readonly string _fedAuthFromSPOCredentials;
        private readonly Uri _host;

        private CookieContainer _cachedCookieContainer = null;
        private DateTime _expires = DateTime.MinValue;

        public SPOWebClient(Uri host, SharePointOnlineCredentials credentials)
        {
            _host = host;
            // The credentials return the cookie as "SPOIDCRL=value"; only the value is kept and
            // later sent under the name FedAuth.
            _fedAuthFromSPOCredentials = credentials.GetAuthenticationCookie(host).Replace("SPOIDCRL=", "");

        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // Timeout is in milliseconds, so 360000 allows six minutes per request.
            request.Timeout = 360000; //360 seconds
            if (request is HttpWebRequest)
            {
                (request as HttpWebRequest).CookieContainer = CookieContainer;
                (request as HttpWebRequest).ServicePoint.Expect100Continue = false;
                (request as HttpWebRequest).ProtocolVersion = HttpVersion.Version11;
            }

            return request;
        }

        private CookieContainer getCookieContainer()
        {
            // A new container is built when none is cached or when the current time is later than
            // _expires.
            if (_cachedCookieContainer == null || DateTime.Now > _expires)
            {
                var cookieContainer = new CookieContainer();
                var cookie = new Cookie("FedAuth", _fedAuthFromSPOCredentials)
                {
                    Expires = DateTime.Now.AddHours(3),
                    Path = "/",
                    Secure = (_host.Scheme == "https"),
                    HttpOnly = true,
                    Domain = _host.Host,
                };
                cookieContainer.Add(cookie);
                _cachedCookieContainer = cookieContainer;
                return cookieContainer;
            }

            return _cachedCookieContainer;
        }

        private CookieContainer CookieContainer
        {
            get
            {
                if (_cachedCookieContainer == null || DateTime.Now > _expires)
                {
                    return getCookieContainer();
                }
                return _cachedCookieContainer;

            }
        }
    }
}
