// Stand-in for SharePoint Online: the methods the client replacement calls on the tenant's objects,
// each doing to the in-memory tenant what SharePoint does, with SharePoint's kind of errors.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;

namespace SharePointOnline
{
    public partial class Query
    {
        Node MoreMethods(Node node, string name, JsonArray a, bool coll)
        {
            var arg = a.Count > 0 ? a[0]?.ToString() : null;
            switch (name)
            {
                case "Add":
                    return Add(node, a);
                case "AddItem":
                    // The new item joins the list only when its Update is sent, as in SharePoint.
                    return tenant.Load("Items", new JsonObject(), tenant.Child(node, "Items", true));
                case "AddExistingContentType":
                    var type = Arg(a[0]);
                    return tenant.AddItem(node, new JsonObject { ["Id"] = type["Id"], ["Name"] = type["Name"] });
                case "AddUser":
                    var added = Arg(a[0]);
                    return node.Items.FirstOrDefault(u => Tenant.Same(u["LoginName"], added["LoginName"])) ?? tenant.AddItem(node, new JsonObject { ["LoginName"] = added["LoginName"], ["Title"] = added["Title"] });
                case "GetNodeById":
                    return node.Descendants().FirstOrDefault(n => n.Items == null && n["Id"] == arg) ?? throw new SpoException("The navigation node " + arg + " does not exist.");
                case "GetFolderByServerRelativeUrl":
                    var url = arg.StartsWith("/") ? arg : node["ServerRelativeUrl"].TrimEnd('/') + "/" + arg;
                    var files = tenant.Child(tenant.SiteOf(node), "Files", true).Items.Where(f => Tenant.Same(f["ServerRelativeUrl"].Substring(0, f["ServerRelativeUrl"].LastIndexOf('/')), url)).ToList();
                    var folders = tenant.SiteOf(node).P["Folders"] as JsonArray ?? new JsonArray();
                    if (files.Count == 0 && !folders.Any(f => Tenant.Same((string)f, url)))
                    {
                        throw new SpoException("File Not Found.");
                    }
                    var folder = tenant.NewNode("Folder", null, false);
                    folder["ServerRelativeUrl"] = url;
                    folder.C["Files"] = tenant.NewNode("Files", folder, true);
                    folder.C["Files"].Items.AddRange(files);
                    return folder;
                case "GetAvailableWebTemplates":
                    var templates = tenant.NewNode("WebTemplates", null, true);
                    // Only the language argument is read here, and the cross-language flag that
                    // SharePoint takes second is ignored. Templates in other languages therefore
                    // never appear, even when that flag is true and SharePoint would list them.
                    templates.Items.AddRange(tenant.Root.C["WebTemplates"].Items.Where(t => t["Lcid"] == arg));
                    return templates;
                case "GetTaxonomySession":
                    return tenant.NewNode("TaxonomySession", null, false);
                case "GetDefaultKeywordsTermStore":
                    return tenant.Root.C["TermStore"];
                case "WebNavigationSettings":
                    var settings = tenant.Child(Arg(a[0]), "NavigationSettings", false);
                    tenant.Child(settings, "GlobalNavigation", false).P["Source"] ??= "PortalProvider";
                    tenant.Child(settings, "CurrentNavigation", false).P["Source"] ??= "PortalProvider";
                    return settings;
                case "SearchConfigurationPortability":
                    return tenant.NewNode(name, null, false);
                case "SearchObjectOwner":
                    var owner = tenant.NewNode(name, null, false);
                    owner["Level"] = arg;
                    return owner;
                case "Tenant":
                    return tenant.Root;
                case "CreateSite":
                    return CreateSite(a[0].AsObject());
                case "GetSiteByUrl":
                    return SiteByUrl(tenant.Root.C["Sites"], arg);
                case "RemoveSite":
                    Move(SiteByUrl(tenant.Root.C["Sites"], arg), tenant.Child(tenant.Root, "DeletedSites", true));
                    return Operation();
                case "RemoveDeletedSite":
                    var deleted = SiteByUrl(tenant.Child(tenant.Root, "DeletedSites", true), arg);
                    deleted.Parent.Items.Remove(deleted);
                    return Operation();
            }
            return null;
        }

        Node Add(Node node, JsonArray a)
        {
            var info = a[0] as JsonObject;
            var title = (string)info?["Title"];
            switch (node.Name)
            {
                case "Lists":
                    if (node.Items.Any(l => Tenant.Same(l["Title"], title)))
                    {
                        throw new SpoException("A list, survey, discussion board, or document library with the specified name already exists in this Web site.  Please choose another name.");
                    }
                    return tenant.AddItem(node, new JsonObject
                    {
                        ["Title"] = title,
                        ["Description"] = info["Description"]?.DeepClone(),
                        ["BaseTemplate"] = info["TemplateType"]?.DeepClone(),
                        ["TemplateFeatureId"] = info["TemplateFeatureId"]?.DeepClone(),
                        ["ServerRelativeUrl"] = node.Parent["ServerRelativeUrl"].TrimEnd('/') + "/" + info["Url"],
                        ["ContentTypesEnabled"] = false
                    });
                case "Webs":
                    var url = node.Parent["ServerRelativeUrl"].TrimEnd('/') + "/" + info["Url"];
                    if (tenant.SiteAt(url) != tenant.SiteOf(node) || tenant.Webs(tenant.SiteOf(node).C["RootWeb"]).Any(w => Tenant.Same(w["ServerRelativeUrl"], url)))
                    {
                        throw new SpoException("The Web site address \"" + url + "\" is already in use.");
                    }
                    CheckTemplate((string)info["WebTemplate"]);
                    var web = tenant.AddItem(node, new JsonObject
                    {
                        ["Title"] = title,
                        ["Description"] = info["Description"]?.DeepClone(),
                        ["ServerRelativeUrl"] = url,
                        ["WebTemplate"] = info["WebTemplate"]?.DeepClone(),
                        ["Language"] = info["Language"]?.DeepClone(),
                    });
                    web.C["Navigation"] = tenant.Load("Navigation", tenant.Source["DefaultNavigation"], web);
                    return web;
                case "Views":
                    if ((bool)info["SetAsDefaultView"])
                    {
                        node.Items.ForEach(v => v.P["DefaultView"] = false);
                    }
                    return tenant.AddItem(node, new JsonObject
                    {
                        ["Title"] = title,
                        ["ViewFields"] = info["ViewFields"]?.DeepClone(),
                        ["RowLimit"] = info["RowLimit"]?.DeepClone(),
                        ["ViewType"] = info["ViewTypeKind"]?.DeepClone(),
                        ["ViewQuery"] = info["Query"]?.DeepClone(),
                        ["Paged"] = info["Paged"]?.DeepClone(),
                        ["PersonalView"] = info["PersonalView"]?.DeepClone(),
                        ["DefaultView"] = info["SetAsDefaultView"]?.DeepClone()
                    });
                case "Groups":
                    if (node.Items.Any(g => Tenant.Same(g["Title"], title)))
                    {
                        throw new SpoException("The specified name is already in use.");
                    }
                    return tenant.AddItem(node, new JsonObject { ["Title"] = title, ["Description"] = info["Description"]?.DeepClone(), ["Users"] = new JsonArray() });
                case "RoleDefinitions":
                    if (node.Items.Any(r => Tenant.Same(r["Name"], (string)info["Name"])))
                    {
                        throw new SpoException("The permission level name is already in use.");
                    }
                    return tenant.AddItem(node, new JsonObject { ["Name"] = info["Name"]?.DeepClone(), ["Description"] = info["Description"]?.DeepClone(), ["BasePermissions"] = info["BasePermissions"]?.DeepClone() });
                case "RoleAssignments":
                    var member = Arg(a[0]);
                    var roles = new JsonArray(a[1].AsArray().Select(r => (JsonNode)Arg(r)["Name"]).ToArray());
                    return tenant.AddItem(node, new JsonObject { ["Member"] = member["LoginName"] ?? member["Title"], ["RoleDefinitions"] = roles });
                case "Features":
                    var id = a[0].ToString();
                    if (!tenant.Root.C["FeatureDefinitions"].Items.Any(f => Tenant.Same(f["Id"], id)))
                    {
                        throw new SpoException("Feature with Id '" + id + "' is not installed in this farm, and cannot be added to this scope.");
                    }
                    // The force argument that SharePoint takes second is ignored here. A feature
                    // that is already active always throws in this stub, whereas SharePoint
                    // reactivates it when force is true.
                    if (node.Items.Any(f => Tenant.Same(f["DefinitionId"], id)))
                    {
                        throw new SpoException("Feature with Id '" + id + "' is already activated at this scope.");
                    }
                    return tenant.AddItem(node, new JsonObject { ["DefinitionId"] = id });
                default:
                    // Navigation nodes; AsLastNode puts the new node at the end.
                    var item = tenant.AddItem(node, new JsonObject { ["Title"] = title, ["Url"] = info["Url"]?.DeepClone(), ["IsExternal"] = info["IsExternal"]?.DeepClone(), ["Children"] = new JsonArray() });
                    if (!(bool)info["AsLastNode"])
                    {
                        node.Items.Remove(item);
                        node.Items.Insert(0, item);
                    }
                    return item;
            }
        }

        void CheckTemplate(string name)
        {
            if (!tenant.Root.C["WebTemplates"].Items.Any(t => Tenant.Same(t["Name"], name)))
            {
                throw new SpoException("The web template '" + name + "' is not available.");
            }
        }

        Node SiteByUrl(Node sites, string url)
        {
            var path = new Uri(new Uri(host), url).AbsolutePath;
            return sites.Items.FirstOrDefault(s => Tenant.Same(s["ServerRelativeUrl"], path)) ?? throw new SpoException("Cannot get site " + url + ".");
        }

        void Move(Node node, Node collection)
        {
            node.Parent.Items.Remove(node);
            collection.Items.Add(node);
            node.Parent = collection;
        }

        Node Operation()
        {
            var operation = tenant.NewNode("SpoOperation", null, false);
            // Every operation reports complete at once, so a caller's polling ends on its first
            // check. In SharePoint Online, site creation and removal run in the background, and
            // the returned operation can show IsComplete as false until the work finishes.
            operation.P["IsComplete"] = true;
            operation.P["PollingInterval"] = 1000;
            return operation;
        }

        Node CreateSite(JsonObject props)
        {
            var url = new Uri(new Uri(host), (string)props["Url"]).AbsolutePath;
            var sites = tenant.Root.C["Sites"];
            if (sites.Items.Concat(tenant.Child(tenant.Root, "DeletedSites", true).Items).Any(s => Tenant.Same(s["ServerRelativeUrl"], url)))
            {
                throw new SpoException("A site already exists at url " + props["Url"] + ".");
            }
            var owner = tenant.Account((string)props["Owner"]) ?? throw new SpoException("The specified user " + props["Owner"] + " could not be found.");
            CheckTemplate((string)props["Template"]);
            var site = tenant.AddItem(sites, new JsonObject
            {
                ["ServerRelativeUrl"] = url,
                ["Lcid"] = props["Lcid"]?.DeepClone(),
                ["Folders"] = new JsonArray(url.TrimEnd('/') + "/_catalogs/solutions", url.TrimEnd('/') + "/_catalogs/theme/15"),
                ["Owner"] = new JsonObject { ["LoginName"] = owner["LoginName"], ["Title"] = owner["Title"] },
                ["RootWeb"] = new JsonObject { ["Title"] = props["Title"]?.DeepClone(), ["ServerRelativeUrl"] = url, ["WebTemplate"] = props["Template"]?.DeepClone() },
                ["Users"] = new JsonArray(new JsonObject { ["LoginName"] = owner["LoginName"], ["Title"] = owner["Title"], ["IsSiteAdmin"] = true }),
                ["Groups"] = tenant.Source["DefaultGroups"]?.DeepClone() ?? new JsonArray(),
                ["RoleDefinitions"] = tenant.Source["DefaultRoleDefinitions"]?.DeepClone() ?? new JsonArray()
            });
            tenant.Prepare(site);
            return Operation();
        }

        bool MoreCalls(Node node, string name, JsonArray a)
        {
            var arg = a.Count > 0 ? a[0]?.ToString() : null;
            switch (name)
            {
                case "Remove":
                    var feature = node.Items.FirstOrDefault(f => Tenant.Same(f["DefinitionId"], arg)) ?? throw new SpoException("Feature with Id '" + arg + "' is not activated at this scope.");
                    node.Items.Remove(feature);
                    return true;
                case "CheckOut":
                    if (node["CheckOutType"] != "None")
                    {
                        throw new SpoException("The file \"" + node["ServerRelativeUrl"] + "\" is checked out for editing by " + node["CheckedOutBy"] + ".");
                    }
                    node["CheckOutType"] = "Online";
                    node["CheckedOutBy"] = user;
                    return true;
                case "CheckIn":
                case "UndoCheckOut":
                    if (node["CheckOutType"] == "None" || !Tenant.Same(node["CheckedOutBy"], user))
                    {
                        throw new SpoException("The file \"" + node["ServerRelativeUrl"] + "\" is not checked out.");
                    }
                    node["CheckOutType"] = "None";
                    node.P.Remove("CheckedOutBy");
                    if (name == "CheckIn")
                    {
                        node["CheckInComment"] = arg;
                        node["CheckInType"] = a[1].ToString();
                    }
                    return true;
                case "Publish":
                    node["Level"] = "Published";
                    node["PublishComment"] = arg;
                    return true;
                case "UpdateAndPushChanges":
                    // The column's settings go to every list field that is this site column.
                    var lists = tenant.Webs(tenant.SiteOf(node).C["RootWeb"]).SelectMany(w => tenant.Child(w, "Lists", true).Items);
                    foreach (var field in lists.SelectMany(l => tenant.Child(l, "Fields", true).Items).Where(f => f["Id"] == node["Id"] && (bool)a[0]))
                    {
                        foreach (var kv in node.P)
                        {
                            field.P[kv.Key] = kv.Value?.DeepClone();
                        }
                    }
                    return true;
                case "ApplyWebTemplate":
                    CheckTemplate(arg);
                    node["WebTemplate"] = arg;
                    return true;
                case "ApplyTheme":
                    foreach (var url in a.Take(3).Where(u => u != null).Select(u => (string)u))
                    {
                        if (tenant.File(tenant.SiteOf(node), url) == null)
                        {
                            throw new SpoException("File Not Found: " + url);
                        }
                    }
                    node.C["Theme"] = tenant.Load("Theme", new JsonObject { ["ColorPaletteUrl"] = arg, ["FontSchemeUrl"] = a[1]?.DeepClone(), ["BackgroundImageUrl"] = a[2]?.DeepClone(), ["ShareGenerated"] = a[3]?.DeepClone() }, node);
                    return true;
                case "ImportSearchConfiguration":
                    try
                    {
                        new XmlDocument().LoadXml((string)a[1]);
                    }
                    catch (XmlException e)
                    {
                        throw new SpoException("The search configuration could not be imported: " + e.Message);
                    }
                    tenant.Child(tenant.Root, "SearchConfiguration", false)[Arg(a[0])["Level"]] = (string)a[1];
                    return true;
                case "DesignPackage.Install":
                    var site = Arg(a[0]);
                    if (tenant.File(site, (string)a[2]) == null)
                    {
                        throw new SpoException("File Not Found.");
                    }
                    tenant.AddItem(tenant.Child(site, "DesignPackages", true), new JsonObject { ["PackageName"] = a[1]["PackageName"]?.DeepClone(), ["FileUrl"] = a[2].DeepClone() });
                    return true;
                case "DesignPackage.Apply":
                    var designSite = Arg(a[0]);
                    var package = tenant.Child(designSite, "DesignPackages", true).Items.LastOrDefault(p => p["PackageName"] == (string)a[1]["PackageName"]) ?? throw new SpoException("The design package is not installed.");
                    designSite["AppliedDesignPackage"] = package["PackageName"];
                    return true;
            }
            return false;
        }
    }
}
