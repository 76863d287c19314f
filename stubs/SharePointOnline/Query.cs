// Stand-in for SharePoint Online's client.svc/ProcessQuery: runs one batch of the client
// replacement's actions (load, obj, set, call) in order against the in-memory tenant. Objects are
// addressed by a path of steps from the request's context, or by the identity handed out earlier.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SharePointOnline
{
    public partial class Query
    {
        readonly Tenant tenant;
        readonly Node site;
        readonly Node web;
        readonly string user;
        readonly string host;
        readonly Dictionary<int, Node> objects = new Dictionary<int, Node>();

        public Query(Tenant tenant, Node site, Node web, string user, string host)
        {
            this.tenant = tenant;
            this.site = site;
            this.web = web;
            this.user = user;
            this.host = host;
        }

        public JsonObject Run(JsonArray actions)
        {
            var results = new JsonArray();
            foreach (JsonObject action in actions)
            {
                var path = action["path"].AsArray();
                var args = action["a"] as JsonArray ?? new JsonArray();
                var name = (string)action["n"];
                JsonNode result = null;
                switch ((string)action["q"])
                {
                    case "load":
                        result = Data(Resolve(path), action["r"] as JsonObject);
                        break;
                    case "obj":
                        Resolve(path);
                        break;
                    case "set":
                        Resolve(path).P[name] = args[0]?.DeepClone();
                        break;
                    default:
                        Call(path.Count == 0 ? null : Resolve(path), name, args);
                        break;
                }
                results.Add(result);
            }
            var ids = new JsonObject(objects.Select(kv => KeyValuePair.Create(kv.Key.ToString(), (JsonNode)kv.Value.Id)));
            return new JsonObject { ["results"] = results, ["ids"] = ids };
        }

        Node Resolve(JsonArray path)
        {
            Node node = null;
            foreach (JsonObject step in path)
            {
                var o = (int)step["o"];
                if (!objects.TryGetValue(o, out var known))
                {
                    var coll = (bool?)step["c"] ?? false;
                    known = step["i"] != null ? tenant.Find((string)step["i"])
                        : step["p"] != null ? Property(node, (string)step["p"], coll)
                        : Method(node, (string)step["m"], step["a"].AsArray(), coll);
                    objects[o] = known;
                }
                node = known;
            }
            return node;
        }

        Node Arg(JsonNode arg)
        {
            return Resolve(arg["$path"].AsArray());
        }

        static bool IsWeb(Node node)
        {
            return node.Items == null && (node.Name == "RootWeb" || node.Name == "Webs");
        }

        Node Property(Node node, string name, bool coll)
        {
            if (node == null)
            {
                return name == "Site" ? site : web;
            }
            // Users, groups, permission levels and content types are shared by the webs of a site.
            var shared = name switch { "SiteUsers" => "Users", "SiteGroups" => "Groups", "RoleDefinitions" => name, "AvailableContentTypes" => "ContentTypes", _ => null };
            if (shared != null && IsWeb(node))
            {
                return tenant.Child(tenant.SiteOf(node), shared, true);
            }
            // An unknown property name is no error here, since Child makes an empty object or
            // collection under that name; SharePoint rejects a property its type does not have.
            return tenant.Child(node, name, coll);
        }

        JsonObject Data(Node node, JsonObject r)
        {
            var select = (r?["s"] as JsonArray)?.Select(s => (string)s).ToList();
            var all = select == null || select.Count == 0;
            var data = new JsonObject { ["_id"] = node.Id };
            foreach (var kv in node.P)
            {
                if (all || select.Contains(kv.Key))
                {
                    data[kv.Key] = kv.Value?.DeepClone();
                }
            }
            if (node["ServerRelativeUrl"] != null && (all || select.Contains("Url")))
            {
                data["Url"] = host + node["ServerRelativeUrl"].TrimEnd('/');
            }
            foreach (var kv in r?["e"] as JsonObject ?? new JsonObject())
            {
                data[kv.Key] = Data(Property(node, kv.Key, kv.Key.EndsWith("s")), kv.Value.AsObject());
            }
            if (node.Items != null)
            {
                data["_items"] = new JsonArray(node.Items.Select(i => (JsonNode)Data(i, r?["it"] as JsonObject)).ToArray());
            }
            return data;
        }

        Node Single(Node collection, Func<Node, bool> match, string missing)
        {
            return collection.Items.FirstOrDefault(match) ?? throw new SpoException(missing);
        }

        string WebUrl(Node node)
        {
            return host + node["ServerRelativeUrl"];
        }

        Node Method(Node node, string name, JsonArray a, bool coll)
        {
            var arg = a.Count > 0 ? a[0]?.ToString() : null;
            switch (name)
            {
                case "GetByTitle" when node.Name == "Lists":
                    return Single(node, n => Tenant.Same(n["Title"], arg), "List '" + arg + "' does not exist at site with URL '" + WebUrl(node.Parent) + "'.");
                case "GetByTitle":
                    return Single(node, n => Tenant.Same(n["Title"], arg), "The " + node.Name.TrimEnd('s').ToLowerInvariant() + " '" + arg + "' does not exist.");
                case "GetById":
                    return Single(node, n => Tenant.Same(n["Id"], arg), "Item does not exist. It may have been deleted by another user.");
                case "GetByName":
                    return Single(node, n => Tenant.Same(n["Name"] ?? n["Title"], arg), "The " + node.Name.TrimEnd('s').ToLowerInvariant() + " '" + arg + "' cannot be found.");
                case "GetByInternalNameOrTitle":
                    return Single(node, n => Tenant.Same(n["InternalName"], arg) || Tenant.Same(n["Title"], arg), "Column '" + arg + "' does not exist. It may have been deleted by another user.");
                case "GetFileByServerRelativeUrl":
                    return tenant.File(tenant.SiteOf(node), arg) ?? throw new SpoException("File Not Found.");
                case "EnsureUser":
                    return EnsureUser(node, arg);
            }
            return MoreMethods(node, name, a, coll) ?? throw new SpoException("Method '" + name + "' is not supported.");
        }

        Node EnsureUser(Node node, string login)
        {
            var account = tenant.Account(login) ?? throw new SpoException("The specified user " + login + " could not be found.");
            var users = tenant.Child(tenant.SiteOf(node), "Users", true);
            return users.Items.FirstOrDefault(u => Tenant.Same(u["LoginName"], login))
                ?? tenant.AddItem(users, new JsonObject { ["LoginName"] = account["LoginName"], ["Title"] = account["Title"], ["IsSiteAdmin"] = false });
        }

        void Call(Node node, string name, JsonArray a)
        {
            switch (name)
            {
                case "Update" when node.Parent?.Items?.Contains(node) == false:
                    node.Parent.Items.Add(node);
                    break;
                case "Update":
                    break;
                case "DeleteObject" when IsWeb(node) && tenant.Child(node, "Webs", true).Items.Count > 0:
                    throw new SpoException("Error deleting Web site \"" + node["ServerRelativeUrl"] + "\". You can't delete a site that has subsites.");
                case "DeleteObject":
                    node.Parent.Items.Remove(node);
                    node.Deleted = true;
                    break;
                default:
                    if (!MoreCalls(node, name, a))
                    {
                        throw new SpoException("Method '" + name + "' is not supported.");
                    }
                    break;
            }
        }
    }
}
