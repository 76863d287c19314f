// Stand-in for the SharePoint Online service and its sign-in (not a SharePoint): one ASP.NET Core
// app that signs accounts in, answers the client replacement's ProcessQuery batches, stores files
// put and got by URL, serves the few pages the module reads and posts, and shows the whole tenant
// at GET /_state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace SharePointOnline
{
    public static partial class StandIn
    {
        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
            var tenant = new Tenant(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, app.Configuration["TenantFile"])));
            app.Run(async context =>
            {
                var body = new MemoryStream();
                await context.Request.Body.CopyToAsync(body);
                (int status, string type, byte[] bytes) answer;
                lock (tenant)
                {
                    answer = Handle(tenant, context.Request, body.ToArray());
                }
                context.Response.StatusCode = answer.status;
                context.Response.ContentType = answer.type;
                await context.Response.Body.WriteAsync(answer.bytes);
            });
            return app;
        }

        static (int, string, byte[]) Text(int status, string text, string type = "text/plain")
        {
            return (status, type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static (int, string, byte[]) Handle(Tenant tenant, HttpRequest request, byte[] body)
        {
            var path = Uri.UnescapeDataString(request.Path.Value);
            var host = request.Scheme + "://" + request.Host;
            var form = QueryHelpers.ParseQuery(Encoding.UTF8.GetString(body));
            try
            {
                if (path == "/_state")
                {
                    return Text(200, tenant.State(tenant.Root).ToJsonString(), "application/json");
                }
                if (path.EndsWith("/_vti_bin/idcrl.svc", StringComparison.OrdinalIgnoreCase))
                {
                    // The login and password come from the posted form and the token goes back as
                    // the body. SharePoint's idcrl.svc instead takes a token from the Microsoft
                    // sign-in service in the Authorization header and sets the SPOIDCRL cookie.
                    return Text(200, tenant.SignIn(form.GetValueOrDefault("login"), form.GetValueOrDefault("password")));
                }
                var user = SignedIn(tenant, request);
                if (user == null)
                {
                    return Text(401, "Access denied. You do not have permission to perform this action or access this resource.");
                }
                var cut = new[] { "/_vti_bin", "/_layouts", "/_catalogs" }.Select(s => path.IndexOf(s, StringComparison.OrdinalIgnoreCase)).Where(i => i >= 0).DefaultIfEmpty(-1).Min();
                var webPath = cut >= 0 ? path.Substring(0, cut) : path;
                var site = tenant.SiteAt(webPath == "" ? "/" : webPath);
                var web = site == null ? null : tenant.Webs(site.C["RootWeb"]).FirstOrDefault(w => Tenant.Same(w["ServerRelativeUrl"], webPath));
                if (path.EndsWith("/_vti_bin/client.svc/ProcessQuery", StringComparison.OrdinalIgnoreCase))
                {
                    if (web == null)
                    {
                        return Text(404, "404 NOT FOUND: there is no site at '" + host + webPath + "'.");
                    }
                    try
                    {
                        var actions = JsonNode.Parse(body)["actions"].AsArray();
                        return Text(200, new Query(tenant, site, web, user, host).Run(actions).ToJsonString(), "application/json");
                    }
                    catch (SpoException e)
                    {
                        return Text(200, new JsonObject { ["error"] = e.Message }.ToJsonString(), "application/json");
                    }
                }
                if (path.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                {
                    return Page(tenant, site, web, path, request, form);
                }
                var file = tenant.File(site, path);
                if (request.Method == "GET")
                {
                    return file == null ? Text(404, "File Not Found.") : (200, "application/octet-stream", Convert.FromBase64String(file["Content"]));
                }
                return SaveFile(tenant, site, file, path, body, request.Headers["Overwrite"] != "F");
            }
            catch (SpoException e)
            {
                return Text(400, e.Message);
            }
        }

        static string SignedIn(Tenant tenant, HttpRequest request)
        {
            var user = tenant.UserOf(request.Cookies["SPOIDCRL"] ?? request.Cookies["FedAuth"]);
            var basic = request.Headers.Authorization.ToString();
            if (user == null && basic.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6))).Split(':', 2);
                user = tenant.Account(pair[0])?["Password"] == pair[1] ? pair[0] : null;
            }
            return user;
        }

        static (int, string, byte[]) SaveFile(Tenant tenant, Node site, Node file, string path, byte[] body, bool overwrite)
        {
            var folder = path.Substring(0, path.LastIndexOf('/'));
            var files = tenant.Child(site, "Files", true);
            var known = (site.P["Folders"] as JsonArray ?? new JsonArray()).Any(f => Tenant.Same((string)f, folder))
                || files.Items.Any(f => f["ServerRelativeUrl"].StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase));
            if (!known)
            {
                return Text(404, "The folder '" + folder + "' does not exist.");
            }
            if (file != null && !overwrite)
            {
                return Text(409, "A file with the name " + path + " already exists.");
            }
            file = file ?? tenant.AddItem(files, new JsonObject { ["ServerRelativeUrl"] = path, ["Version"] = 0 });
            file["Content"] = Convert.ToBase64String(body);
            file.P["Version"] = (int)file.P["Version"] + 1;
            tenant.PrepareFile(file);
            return Text(200, "");
        }
    }
}
