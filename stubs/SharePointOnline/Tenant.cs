// Stand-in for SharePoint Online: the tenant's objects held in memory as one generic node model,
// loaded from tenant.json. A node has a name (the property or collection it stands in), scalar
// properties, named children and, for a collection, its items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SharePointOnline
{
    public class Node
    {
        public string Id;
        public string Name;
        public Node Parent;
        public JsonObject P = new JsonObject();
        public Dictionary<string, Node> C = new Dictionary<string, Node>();
        public List<Node> Items;
        public bool Deleted;

        public string this[string name]
        {
            get { return P[name]?.ToString(); }
            set { P[name] = value; }
        }

        public IEnumerable<Node> Descendants()
        {
            return (Items ?? new List<Node>()).Concat(C.Values).SelectMany(n => new[] { n }.Concat(n.Descendants()));
        }
    }

    /// <summary>
    /// An error SharePoint would answer; its message goes back to the client as it is.
    /// </summary>
    public class SpoException : Exception
    {
        public SpoException(string message) : base(message)
        {
        }
    }

    public partial class Tenant
    {
        // Collections whose items SharePoint numbers with integers; the others get GUIDs.
        static readonly HashSet<string> intIds = new HashSet<string> { "TopNavigationBar", "QuickLaunch", "Children", "Items", "Users", "Groups", "ListItemAllFields" };
        readonly Dictionary<string, Node> index = new Dictionary<string, Node>();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        // The hidden form values each page handed out: view state to digest and validation.
        public readonly Dictionary<string, string> Forms = new Dictionary<string, string>();
        int nextId;
        /// <summary>
        /// One counter from 1000 numbers integer ids across the whole tenant, where SharePoint
        /// numbers list items per list, starting at 1.
        /// </summary>
        int nextIntId = 1000;
        public readonly JsonObject Source;
        public readonly Node Root;

        public Tenant(string json)
        {
            Source = JsonNode.Parse(json).AsObject();
            Root = Load("Tenant", Source, null);
            foreach (var site in Root.C["Sites"].Items)
            {
                Prepare(site);
            }
        }

        public Node Load(string name, JsonNode json, Node parent)
        {
            var node = NewNode(name, parent, json is JsonArray);
            if (json is JsonArray array)
            {
                node.Items.AddRange(array.Select(item => Load(name, item, node)));
            }
            else
            {
                foreach (var kv in (JsonObject)json)
                {
                    if (kv.Value is JsonObject || kv.Value is JsonArray a && (a.Count == 0 || a[0] is JsonObject))
                    {
                        node.C[kv.Key] = Load(kv.Key, kv.Value, node);
                    }
                    else
                    {
                        node.P[kv.Key] = kv.Value?.DeepClone();
                    }
                }
                if (!node.P.ContainsKey("Id") && parent != null)
                {
                    node.P["Id"] = intIds.Contains(name) ? (JsonNode)nextIntId++ : Guid.NewGuid().ToString();
                }
            }
            return node;
        }

        public Node NewNode(string name, Node parent, bool collection)
        {
            var node = new Node { Id = "n" + ++nextId, Name = name, Parent = parent, Items = collection ? new List<Node>() : null };
            index[node.Id] = node;
            return node;
        }

        // Creates an item from plain properties and appends it to the collection.
        public Node AddItem(Node collection, JsonObject props)
        {
            var item = Load(collection.Name, props, collection);
            collection.Items.Add(item);
            return item;
        }

        public Node Find(string id)
        {
            if (!index.TryGetValue(id, out var node) || node.Deleted || node.Parent?.Deleted == true)
            {
                throw new SpoException("Item does not exist. It may have been deleted by another user.");
            }
            return node;
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a?.TrimEnd('/'), b?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<Node> Webs(Node web)
        {
            return new[] { web }.Concat(Child(web, "Webs", true).Items.SelectMany(Webs));
        }

        public Node SiteOf(Node node)
        {
            while (node.Name != "Sites")
            {
                node = node.Parent;
            }
            return node;
        }

        // The site collection is the longest site URL that starts the path.
        public Node SiteAt(string path)
        {
            return Root.C["Sites"].Items.Where(s => Same(s["ServerRelativeUrl"], path) || path.StartsWith(s["ServerRelativeUrl"].TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s["ServerRelativeUrl"].Length).FirstOrDefault();
        }

        // Every web of the site gets the tenant's default navigation, and every file its item.
        public void Prepare(Node site)
        {
            foreach (var web in Webs(Child(site, "RootWeb", false)))
            {
                if (!web.C.ContainsKey("Navigation"))
                {
                    web.C["Navigation"] = Load("Navigation", Source["DefaultNavigation"], web);
                }
            }
            foreach (var file in Child(site, "Files", true).Items)
            {
                PrepareFile(file);
            }
        }

        // The site's file at a server-relative URL, matched without regard to case; null if none.
        public Node File(Node site, string url)
        {
            return Child(site, "Files", true).Items.FirstOrDefault(f => Same(f["ServerRelativeUrl"], url));
        }

        public void PrepareFile(Node file)
        {
            file["Name"] = file["ServerRelativeUrl"].Split('/').Last();
            file.P["CheckOutType"] ??= "None";
            file.P["Version"] = (int?)file.P["Version"] ?? 1;
            file["ContentTag"] = "{" + file["Id"] + "}," + file.P["Version"];
            Child(file, "ListItemAllFields", false);
        }

        public Node Child(Node node, string name, bool collection)
        {
            if (!node.C.TryGetValue(name, out var child))
            {
                node.C[name] = child = Load(name, collection ? new JsonArray() : new JsonObject(), node);
            }
            return child;
        }

        public Node Account(string login)
        {
            return Root.C["Accounts"].Items.FirstOrDefault(a => Same(a["LoginName"], login));
        }

        public string SignIn(string login, string password)
        {
            if (Account(login)?["Password"] != password)
            {
                throw new SpoException("Sign-in failed: the user name or password is not correct.");
            }
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = Account(login)["LoginName"];
            return token;
        }

        public string UserOf(string token)
        {
            return token != null && tokens.TryGetValue(token, out var login) ? login : null;
        }

        public JsonNode State(Node node)
        {
            if (node.Items != null)
            {
                return new JsonArray(node.Items.Select(State).ToArray());
            }
            var state = (JsonObject)node.P.DeepClone();
            foreach (var kv in node.C)
            {
                state[kv.Key] = State(kv.Value);
            }
            return state;
        }
    }
}
