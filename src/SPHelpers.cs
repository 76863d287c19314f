/*
 * Static helpers for SharePoint work: mapping a list template name to its numeric ID, escaping CSV
 * values, and driving two SharePoint web forms over HTTP instead of the client object model. Each
 * form method fetches the page with an SPOWebClient built from the context's URL and credentials.
 * It copies the page's __VIEWSTATE, __EVENTVALIDATION and __REQUESTDIGEST inputs and adds the
 * fields for the chosen action. It then posts them back to the same URL with browser-like headers.
 * No state is kept between calls.
 */
using System;
using Microsoft.SharePoint.Client;
using System.Net;
using System.Collections.Specialized;
using HtmlAgilityPack;
using System.Linq;

namespace SharePointOnlineCmdlets
{
    public static class SPHelpers
    {
        /// <summary>
        /// Maps a fixed set of exact, case-sensitive names to ListTemplateType values as ints, and
        /// any other string must be a numeric ID. For example, "100" returns 100, while "link" or
        /// "" makes int.Parse throw FormatException and null throws ArgumentNullException.
        /// </summary>
        public static int GetListTemplate(string template)
        {
            switch (template)
            {
                case "Link":
                    return (int)ListTemplateType.Links;

                case "Document":
                    return (int)ListTemplateType.DocumentLibrary;

                case "Form":
                    return (int)ListTemplateType.XMLForm;

                case "Event":
                    return (int)ListTemplateType.Events;

                case "Task":
                    return (int)ListTemplateType.Tasks;

                case "Survey":
                    return (int)ListTemplateType.Survey;

                case "Contact":
                    return (int)ListTemplateType.Contacts;

                case "Image":
                    return (int)ListTemplateType.PictureLibrary;

                case "Announcement":
                    return (int)ListTemplateType.Announcements;

                case "List":
                    return (int)ListTemplateType.GenericList;

                case "Posts":
                    return (int)ListTemplateType.Posts;

                default:
                    return int.Parse(template);
            }
        }

        /// <summary>
        /// Runs an action on a solution gallery item through Activate.aspx. Op is the first three
        /// letters of action in upper case, e.g. "Activate" gives Op=ACT and "Deactivate" gives
        /// Op=DEA. The action text must also equal a link's text on the page exactly. An action
        /// shorter than three characters makes Substring throw.
        /// </summary>
        public static void CallActivateAspx(ClientContext context, int solutionListItemId, string action)
        {
            Uri baseurl = new Uri(context.Url);
            string activateaspxUrl = string.Format("{0}/_catalogs/solutions/Forms/Activate.aspx?Op={1}&ID={2}", context.Url, action.Substring(0, 3).ToUpper(), solutionListItemId);
            // context.Credentials must be a SharePointOnlineCredentials, or this cast throws
            // InvalidCastException.
            SPOWebClient wc = new SPOWebClient(baseurl, (SharePointOnlineCredentials)context.Credentials);
            string response = wc.DownloadString(activateaspxUrl);
            NameValueCollection values = new NameValueCollection();
            var doc = new HtmlDocument();
            doc.LoadHtml(response);
            // get all the __REQUESTDIGEST __VIEWSTATE __EVENTVALIDATION values and assemble new postback to activate.aspx
            foreach (HtmlNode htmlNode in doc.DocumentNode.SelectNodes("//input"))
            {
                HtmlAttribute nameAttribute = htmlNode.Attributes["name"];
                if (nameAttribute != null)
                {
                    // Only these three fields are copied from the page, and an input without a
                    // value attribute is sent as an empty string.
                    if (nameAttribute.Value == "__EVENTVALIDATION" || nameAttribute.Value == "__REQUESTDIGEST" || nameAttribute.Value == "__VIEWSTATE")
                    {
                        values.Add(htmlNode.Attributes["name"].Value, htmlNode.Attributes["value"] == null ? "" : htmlNode.Attributes["value"].Value);
                    }
                }
            }
            // get the post back from the link matching the action
            HtmlNode node = doc.DocumentNode.SelectNodes("//td/a").FirstOrDefault(n => n.InnerText == action);
            // FirstOrDefault gives null when no td/a link has text equal to action, so this names
            // the missing action instead of failing later on node.Attributes.
            if (node == null)
            {
                throw new Exception("The solution page offers no " + action + " link.");
            }
            // The href wraps the control id as javascript:__doPostBack(&#39;id&#39;,&#39;&#39;).
            // Stripping the wrapper leaves the id, which is posted as __EVENTTARGET.
            values.Add("__EVENTTARGET", node.Attributes["href"].Value.Replace("javascript:__doPostBack(&#39;", "").Replace("&#39;,&#39;&#39;)", ""));
            wc.Headers.Add(HttpRequestHeader.Host, context.Url.Replace("https://", "").Split('/').First());
            // Referer is the page just downloaded; the remaining headers are fixed browser-style
            // values.
            wc.Headers.Add(HttpRequestHeader.Referer, activateaspxUrl);
            wc.Headers.Add(HttpRequestHeader.Accept, "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            wc.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
            wc.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");
            wc.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:24.0) Gecko/20100101 Firefox/24.0");
            // perform the action on the solution
            wc.UploadValues(activateaspxUrl, values);
        }

        /// <summary>
        /// Posts the managectpublishing.aspx form for the given content type ID, with the same
        /// download, copy and repost steps as CallActivateAspx. It sets fixed form control values
        /// instead of a postback target taken from a link.
        /// </summary>
        public static void CallContentTypePublishing(ClientContext context, string contentTypeId, string action)
        {
            Uri baseurl = new Uri(context.Url);
            string managectaspxUrl = string.Format("{0}/_layouts/15/managectpublishing.aspx?ctype={1}", context.Url, contentTypeId);
            SPOWebClient wc = new SPOWebClient(baseurl, (SharePointOnlineCredentials)context.Credentials);
            string response = wc.DownloadString(managectaspxUrl);
            NameValueCollection values = new NameValueCollection();
            var doc = new HtmlDocument();
            doc.LoadHtml(response);
            // get all the __REQUESTDIGEST __VIEWSTATE __EVENTVALIDATION values and assemble new postback to managectpublishing.aspx
            foreach (HtmlNode htmlNode in doc.DocumentNode.SelectNodes("//input"))
            {
                HtmlAttribute nameAttribute = htmlNode.Attributes["name"];
                if (nameAttribute != null)
                {
                    if (nameAttribute.Value == "__EVENTVALIDATION" || nameAttribute.Value == "__REQUESTDIGEST" || nameAttribute.Value == "__VIEWSTATE")
                    {
                        values.Add(htmlNode.Attributes["name"].Value, htmlNode.Attributes["value"] == null ? "" : htmlNode.Attributes["value"].Value);
                    }
                }
            }
            // assemble the fields needed to publish a content type
            values.Add("ctl00$PlaceHolderMain$actionSection$RadioGroupAction", action + "Button");
            values.Add("ctl00$PlaceHolderMain$ctl00$RptControls$okButton", "OK");
            // Same Host and browser headers as CallActivateAspx, with Referer pointing at this
            // page.
            wc.Headers.Add(HttpRequestHeader.Host, context.Url.Replace("https://", "").Split('/').First());
            wc.Headers.Add(HttpRequestHeader.Referer, managectaspxUrl);
            wc.Headers.Add(HttpRequestHeader.Accept, "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8");
            wc.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
            wc.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-US,en;q=0.5");
            wc.Headers.Add(HttpRequestHeader.UserAgent, "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:24.0) Gecko/20100101 Firefox/24.0");
            // send publish post back
            wc.UploadValues(managectaspxUrl, values);
        }

        /// <summary>
        /// Quotes a CSV value that holds a comma, quote or line break and doubles its quotes, e.g.
        /// a,"b" gives "a,""b""". Any other value is written as it is.
        /// </summary>
        public static string CsvValue(string value)
        {
            // A null value comes back as null, and a value with none of the four characters comes
            // back unchanged.
            return value != null && value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
