/*
 * Installs an app package from the app catalog onto the piped-in web by replaying the form post of
 * the web's add-an-app page. It loads the web's server-relative URL, reads the realm from the app
 * principals page, and reads the package's catalog id from the file's ContentTag. It then
 * downloads the add-an-app page, copies its form tokens and posts them along with the install
 * fields. ProcessRecord sets the private Context field first, and both helpers read it.
 */
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;
using System;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Collections.Specialized;
using System.IO;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsLifecycle.Install, "SPOApp")]
    public class InstallSPOApp : PSCmdlet
    {
        private ClientContext Context;

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string AppCatalogUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string ClientId { get; set; }

        [Parameter(Mandatory = true)]
        public string AppPackage { get; set; }

        protected override void ProcessRecord()
        {
            Context = (ClientContext) Web.Context;
            Context.Load(Web, i => i.ServerRelativeUrl);
            Context.ExecuteQuery();

            // Scheme, host and port alone, whichever site or web the context was opened on.
            string hostUrl = new Uri(Context.Url).GetLeftPart(UriPartial.Authority);
            Uri webUri = new Uri(hostUrl);

            //Retrieve Authentication Realm
            string realm = GetAuthenticationRealm(hostUrl);

            //Retrieve App Catalog Id for the app
            string appCatalogId = GetAppCatalogIdForApp(hostUrl);

            //Install app from the app catalog
            string addAnAppUrl = String.Format("{0}/_layouts/15/addanapp.aspx", hostUrl.TrimEnd('/') +  Web.ServerRelativeUrl);

            var webClient = new SPOWebClient(webUri, (SharePointOnlineCredentials)Context.Credentials);
            string pageContent = webClient.DownloadString(addAnAppUrl);

            NameValueCollection parameters = new NameValueCollection();
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(pageContent);
            foreach (HtmlNode input in doc.DocumentNode.SelectNodes("//input"))
            {
                var attribute = input.Attributes["name"];
                // Only the view state, event validation and request digest inputs are carried
                // over, and an input with no value attribute is posted as an empty string.
                if (attribute != null && ((attribute.Value == "__EVENTVALIDATION") || (attribute.Value == "__REQUESTDIGEST") || (attribute.Value == "__VIEWSTATE")))
                {
                    parameters.Add(input.Attributes["name"].Value, input.Attributes["value"] != null ? input.Attributes["value"].Value : "");
                }
            }
            parameters.Add("task", "AppDownload");
            // The app principal identity combines ClientId and realm; for example, ClientId 'abc'
            // with realm 'r1' gives 'i:0i.t|ms.sp.ext|abc@r1'.
            parameters.Add("oID", string.Format("i:0i.t|ms.sp.ext|{0}@{1}", ClientId, realm));
            parameters.Add("catalog", "1");
            parameters.Add("appid", appCatalogId);
            webClient.Headers.Add(HttpRequestHeader.Host, Context.Url.Replace("https://", "").Split('/').First());
            webClient.Headers.Add(HttpRequestHeader.Referer, addAnAppUrl);
            webClient.Headers.Add(HttpRequestHeader.Accept, "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            webClient.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
            webClient.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");
            webClient.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:24.0) Gecko/20100101 Firefox/24.0");

            // UploadValues posts the collected fields form-encoded back to the same add-an-app
            // URL.
            webClient.UploadValues(addAnAppUrl, parameters);
        }


        private string GetAuthenticationRealm(string hostUrl)
        {
            Uri webUri = new Uri(hostUrl);
            // The realm is always read from the app principals page of the /sites/contenttypehub
            // site on this host, whichever web is being installed to.
            string appPrincipalsUrl = String.Format("{0}/_layouts/15/appprincipals.aspx", hostUrl.TrimEnd('/') + "/sites/contenttypehub");
            var webClient = new SPOWebClient(webUri, (SharePointOnlineCredentials)Context.Credentials);
            string pageContent = webClient.DownloadString(appPrincipalsUrl);

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(pageContent);
            // The grid's third cells hold identifiers ending in '@' plus the realm, and only the
            // first matching cell is used.
            HtmlNode realmNode = doc.DocumentNode.SelectSingleNode("//table[@id='ctl00_PlaceHolderMain_GridApps']//td[position()=3]");
            
            // Only CR, tab and LF are trimmed, so 'id@r1\r\n' gives 'r1'.
            return realmNode.InnerText.Split('@').Last().Trim(new char[] {'\r', '\t', '\n'});
        }

        private string GetAppCatalogIdForApp(string hostUrl)
        {
            String appRequestUrl = String.Format("{0}{1}", hostUrl.TrimEnd('/'), this.AppCatalogUrl);
            using(ClientContext ac = new ClientContext(appRequestUrl))
            {
                ac.Credentials = Context.Credentials;
                Web web = ac.Web;
                // The package path is AppCatalogUrl + '/appcatalog/' + AppPackage; for example,
                // '/sites/apps/' and 'my.app' give '/sites/apps/appcatalog/my.app'.
                Microsoft.SharePoint.Client.File f = web.GetFileByServerRelativeUrl( this.AppCatalogUrl.TrimEnd('/') + "/appcatalog/" + this.AppPackage);
                ac.Load(f);
                ac.ExecuteQuery();
                // The id is the ContentTag text before the first comma, with its braces removed;
                // for example, '{a1b2},5' gives 'a1b2'.
                return f.ContentTag.Split(',').First().Trim(new char[] { '{', '}' });
            }
        }
    }
}
