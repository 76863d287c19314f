// Stand-in for the few SharePoint Online pages the module reads and posts: solution activation,
// content type publishing, the app principals list and add-an-app. Each form hands out hidden
// __VIEWSTATE, __EVENTVALIDATION and __REQUESTDIGEST values that a post must send back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

namespace SharePointOnline
{
    public static partial class StandIn
    {
        static (int, string, byte[]) Page(Tenant tenant, Node site, Node web, string path, HttpRequest request, Dictionary<string, StringValues> form)
        {
            var page = path.Substring(path.LastIndexOf('/') + 1).ToLowerInvariant();
            var post = request.Method == "POST";
            // Posting takes the view state out of Forms, so each handed-out digest works for one
            // post only; SharePoint instead accepts a form digest again until it times out.
            if (post && (!tenant.Forms.Remove(form.GetValueOrDefault("__VIEWSTATE").ToString(), out var expected) || expected != form.GetValueOrDefault("__REQUESTDIGEST") + "|" + form.GetValueOrDefault("__EVENTVALIDATION")))
            {
                return Text(403, "The security validation for this page is invalid.");
            }
            var files = tenant.Child(site, "Files", true).Items;
            string body;
            switch (page)
            {
                case "activate.aspx":
                    var solution = files.FirstOrDefault(f => f.C["ListItemAllFields"]["Id"] == request.Query["ID"] && f["ServerRelativeUrl"].Contains("/_catalogs/solutions/"));
                    if (solution == null)
                    {
                        return Text(404, "File Not Found.");
                    }
                    // Only the actions open to the solution are offered.
                    var actions = solution["Status"] == "Activated" ? new[] { "Deactivate", "Upgrade" } : new[] { "Activate" };
                    if (post)
                    {
                        var action = form.GetValueOrDefault("__EVENTTARGET").ToString().Split('$').Last().Replace("Btn", "");
                        if (!actions.Contains(action))
                        {
                            return Text(400, "The action '" + action + "' is not available for this solution.");
                        }
                        solution["Status"] = action == "Deactivate" ? "Deactivated" : "Activated";
                        solution["LastOperation"] = action;
                        return Text(200, "<html><body>" + action + "d</body></html>", "text/html");
                    }
                    body = "<table>" + string.Concat(actions.Select(a => "<tr><td><a href=\"javascript:__doPostBack(&#39;ctl00$PlaceHolderMain$Btn" + a + "&#39;,&#39;&#39;)\">" + a + "</a></td></tr>")) + "</table>";
                    break;
                case "managectpublishing.aspx":
                    var type = tenant.Child(site, "ContentTypes", true).Items.FirstOrDefault(t => Tenant.Same(t["Id"], request.Query["ctype"]));
                    if (type == null)
                    {
                        return Text(404, "The content type '" + request.Query["ctype"] + "' does not exist.");
                    }
                    if (post)
                    {
                        var action = form.GetValueOrDefault("ctl00$PlaceHolderMain$actionSection$RadioGroupAction").ToString().Replace("Button", "");
                        if (form.GetValueOrDefault("ctl00$PlaceHolderMain$ctl00$RptControls$okButton") != "OK" || !new[] { "publish", "republish", "unpublish" }.Contains(action))
                        {
                            return Text(400, "Choose publish, republish or unpublish.");
                        }
                        type["PublishAction"] = action;
                        type.P["Published"] = action != "unpublish";
                        return Text(200, "<html><body>" + action + "ed</body></html>", "text/html");
                    }
                    body = string.Concat(new[] { "publish", "republish", "unpublish" }.Select(a => "<input type=\"radio\" name=\"ctl00$PlaceHolderMain$actionSection$RadioGroupAction\" value=\"" + a + "Button\" />"));
                    break;
                case "appprincipals.aspx":
                    var rows = tenant.Root.C["AppPrincipals"].Items.Select(p => "<tr><td>" + WebUtility.HtmlEncode(p["Title"]) + "</td><td>" + p["ClientId"] + "</td><td>" + p["ClientId"] + "@" + tenant.Root["Realm"] + "</td></tr>");
                    return Text(200, "<html><body><table id=\"ctl00_PlaceHolderMain_GridApps\">" + string.Concat(rows) + "</table></body></html>", "text/html");
                case "addanapp.aspx":
                    if (post)
                    {
                        var principal = form.GetValueOrDefault("oID").ToString().Split('|').Last();
                        var client = tenant.Root.C["AppPrincipals"].Items.FirstOrDefault(p => Tenant.Same(p["ClientId"] + "@" + tenant.Root["Realm"], principal));
                        var package = tenant.Root.C["Sites"].Items.SelectMany(s => tenant.Child(s, "Files", true).Items)
                            .FirstOrDefault(f => f["ContentTag"].StartsWith("{" + form.GetValueOrDefault("appid") + "}", StringComparison.OrdinalIgnoreCase));
                        if (form.GetValueOrDefault("task") != "AppDownload" || client == null || package == null)
                        {
                            return Text(400, "The app could not be installed: unknown app principal or package.");
                        }
                        tenant.AddItem(tenant.Child(web, "Apps", true), new JsonObject { ["AppId"] = form.GetValueOrDefault("appid").ToString(), ["ClientId"] = client["ClientId"], ["Title"] = package["Name"] });
                        return Text(200, "<html><body>Installed</body></html>", "text/html");
                    }
                    body = "";
                    break;
                default:
                    return Text(404, "404 NOT FOUND");
            }
            var state = Guid.NewGuid().ToString("N");
            var digest = Guid.NewGuid().ToString("N");
            var validation = Guid.NewGuid().ToString("N");
            tenant.Forms[state] = digest + "|" + validation;
            return Text(200, "<html><body><form method=\"post\"><input type=\"hidden\" name=\"__VIEWSTATE\" value=\"" + state + "\" />"
                + "<input type=\"hidden\" name=\"__EVENTVALIDATION\" value=\"" + validation + "\" /><input type=\"hidden\" name=\"__REQUESTDIGEST\" value=\"" + digest + "\" />"
                + body + "</form></body></html>", "text/html");
        }
    }
}
