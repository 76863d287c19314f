// Replacement of the SharePoint client library's runtime (no registry serves it), written from its
// callers in src/. It records what the caller asks for, sends the whole batch to the server in one
// POST at ExecuteQuery and fills the objects from the answer. The wire format (JSON) is shared only
// with the stand-in service in stubs/SharePointOnline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Where an object lives: a step (property or method with its arguments) from its parent, or,
    /// once the server has resolved it, the identity the server gave it.
    /// </summary>
    public class ObjectPath
    {
        static int next;
        internal readonly int Id = Interlocked.Increment(ref next);
        internal ObjectPath Parent;
        internal string Name;
        internal object[] Args;
        internal bool IsMethod;
        internal bool IsCollection;
        internal string Identity;

        internal JsonArray ToJson(ClientRuntimeContext ctx)
        {
            if (Identity != null)
            {
                return new JsonArray(new JsonObject { ["o"] = Id, ["i"] = Identity });
            }
            var steps = Parent == null ? new JsonArray() : Parent.ToJson(ctx);
            var step = new JsonObject { ["o"] = Id, [IsMethod ? "m" : "p"] = Name, ["c"] = IsCollection };
            if (IsMethod)
            {
                step["a"] = new JsonArray(Args.Select(a => ctx.ToJson(a)).ToArray());
            }
            steps.Add(step);
            ctx.Sent[Id] = this;
            return steps;
        }
    }

    /// <summary>
    /// What a Load asks for: scalar properties (all when none is named), child objects and the
    /// retrievals of a collection's items (Include).
    /// </summary>
    internal class Retrieval
    {
        internal readonly HashSet<string> Select = new HashSet<string>();
        internal readonly Dictionary<string, Retrieval> Expand = new Dictionary<string, Retrieval>();
        internal Retrieval Items;

        internal void Add(Expression e)
        {
            while (e is UnaryExpression u)
            {
                e = u.Operand;
            }
            if (e is LambdaExpression l)
            {
                Add(l.Body);
                return;
            }
            if (e is MethodCallExpression call && call.Method.Name == "Include")
            {
                var target = Walk(call.Arguments[0], true);
                target.Items = target.Items ?? new Retrieval();
                foreach (var arg in ((NewArrayExpression)call.Arguments[1]).Expressions)
                {
                    target.Items.Add(arg);
                }
                return;
            }
            Walk(e, false);
        }

        // Follows a member chain from the lambda's parameter; the last member is selected when it
        // is a scalar and expanded when it is a client object.
        Retrieval Walk(Expression e, bool expandLast)
        {
            var chain = new List<PropertyInfo>();
            while (e is MemberExpression m)
            {
                chain.Insert(0, (PropertyInfo)m.Member);
                e = m.Expression;
            }
            var r = this;
            foreach (var p in chain)
            {
                if (p == chain.Last() && !expandLast && !typeof(ClientObject).IsAssignableFrom(p.PropertyType))
                {
                    r.Select.Add(p.Name);
                    break;
                }
                r.Select.Add(p.Name);
                r = r.Expand.TryGetValue(p.Name, out var sub) ? sub : r.Expand[p.Name] = new Retrieval();
            }
            return r;
        }

        internal JsonObject ToJson()
        {
            return new JsonObject
            {
                ["s"] = new JsonArray(Select.Select(s => (JsonNode)s).ToArray()),
                ["e"] = new JsonObject(Expand.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode)kv.Value.ToJson()))),
                ["it"] = Items?.ToJson()
            };
        }
    }

    public class ClientObject
    {
        internal readonly Dictionary<string, JsonNode> Values = new Dictionary<string, JsonNode>();
        readonly Dictionary<string, ClientObject> children = new Dictionary<string, ClientObject>();
        internal IList OwnerList;

        public ClientObject(ClientRuntimeContext context, ObjectPath objectPath)
        {
            Context = context;
            Path = objectPath ?? new ObjectPath();
        }

        public ClientRuntimeContext Context { get; }

        public ObjectPath Path { get; }

        protected T Get<T>([CallerMemberName] string name = null)
        {
            if (!Values.TryGetValue(name, out var value))
            {
                throw new PropertyOrFieldNotInitializedException(name);
            }
            return ClientRuntimeContext.FromJson<T>(value);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            Values[name] = Context.ToJson(value);
            Context.Queue("set", this, name, new[] { value });
        }

        // A child object is created once, so what one Load filled is there on the next read.
        protected T Child<T>([CallerMemberName] string name = null) where T : ClientObject
        {
            if (!children.TryGetValue(name, out var child))
            {
                children[name] = child = New<T>(Context, new ObjectPath { Parent = Path, Name = name, IsCollection = typeof(IEnumerable).IsAssignableFrom(typeof(T)) });
            }
            return (T)child;
        }

        // An object reached through a method; the call runs on the server when the object is used.
        protected T Method<T>(string name, params object[] args) where T : ClientObject
        {
            return New<T>(Context, new ObjectPath { Parent = Path, Name = name, Args = args, IsMethod = true, IsCollection = typeof(IEnumerable).IsAssignableFrom(typeof(T)) });
        }

        // A method that changes the server (Add, EnsureUser ...) is queued so it runs even when
        // its result is never loaded.
        protected T Create<T>(string name, params object[] args) where T : ClientObject
        {
            var result = Method<T>(name, args);
            Context.Queue("obj", result, null, null);
            return result;
        }

        protected void Invoke(object[] args, [CallerMemberName] string name = null)
        {
            Context.Queue("call", this, name, args);
        }

        public void DeleteObject()
        {
            Invoke(new object[0]);
            OwnerList?.Remove(this);
        }

        internal static T New<T>(ClientRuntimeContext context, ObjectPath path)
        {
            return (T)Activator.CreateInstance(typeof(T), context, path);
        }

        internal virtual void Apply(JsonObject data)
        {
            Path.Identity = (string)data["_id"];
            foreach (var kv in data)
            {
                if (kv.Key.StartsWith("_"))
                {
                    continue;
                }
                if (kv.Value is JsonObject child && child.ContainsKey("_id"))
                {
                    (GetType().GetProperty(kv.Key)?.GetValue(this) as ClientObject)?.Apply(child);
                }
                else
                {
                    Values[kv.Key] = kv.Value?.DeepClone();
                }
            }
        }
    }

    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        // Until a load fills it, the collection holds only what was added on the client, so an
        // unloaded collection reads as empty.
        internal readonly List<T> Items = new List<T>();

        public ClientObjectCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath)
        {
        }

        /// <summary>
        /// The real library's Count and enumerator throw CollectionNotInitializedException on a
        /// collection that no load has filled. This stub answers from Items instead.
        /// </summary>
        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // The new object is appended to the client collection, so Last() is the object just added.
        protected TItem AddItem<TItem>(TItem item) where TItem : T
        {
            item.OwnerList = Items;
            Items.Add(item);
            return item;
        }

        internal override void Apply(JsonObject data)
        {
            base.Apply(data);
            if (data["_items"] is JsonArray items)
            {
                Items.Clear();
                foreach (JsonObject itemData in items)
                {
                    var item = New<T>(Context, new ObjectPath());
                    item.Apply(itemData);
                    AddItem(item);
                }
            }
        }
    }

    public static class ClientObjectQueryableExtension
    {
        // Only read from the Load expression it stands in; it never runs.
        public static IEnumerable<T> Include<T>(this ClientObjectCollection<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }
    }

    public class ClientRuntimeContext
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        JsonArray actions = new JsonArray();
        List<(ClientObject, int)> loads = new List<(ClientObject, int)>();
        internal Dictionary<int, ObjectPath> Sent = new Dictionary<int, ObjectPath>();

        public ClientRuntimeContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        public string Url { get; }

        public ICredentials Credentials { get; set; }

        public int RequestTimeout { get; set; } = 180000;

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            Retrieval r = null;
            foreach (var e in retrievals)
            {
                r = r ?? new Retrieval();
                r.Add(e);
            }
            var load = new JsonObject { ["q"] = "load", ["path"] = clientObject.Path.ToJson(this), ["r"] = r?.ToJson() };
            loads.Add((clientObject, actions.Count));
            actions.Add(load);
        }

        internal void Queue(string kind, ClientObject target, string name, object[] args)
        {
            actions.Add(new JsonObject
            {
                ["q"] = kind,
                ["path"] = target?.Path.ToJson(this) ?? new JsonArray(),
                ["n"] = name,
                ["a"] = args == null ? null : new JsonArray(args.Select(a => ToJson(a)).ToArray())
            });
        }

        public void ExecuteQuery()
        {
            // The real library writes this request body as XML, not JSON.
            var body = new JsonObject { ["actions"] = actions }.ToJsonString();
            var sentLoads = loads;
            var sent = Sent;
            actions = new JsonArray();
            loads = new List<(ClientObject, int)>();
            Sent = new Dictionary<int, ObjectPath>();

            var request = new HttpRequestMessage(HttpMethod.Post, Url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery")
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json")
            };
            var answer = JsonNode.Parse(Send(request, out _));
            if (answer["error"] != null)
            {
                throw new ServerException((string)answer["error"]);
            }
            // Every object the server resolved is addressed by its identity from now on, so an Add
            // or EnsureUser is never run again by a later load of its result.
            foreach (var kv in answer["ids"].AsObject())
            {
                if (sent.TryGetValue(int.Parse(kv.Key), out var path))
                {
                    path.Identity = (string)kv.Value;
                }
            }
            var results = answer["results"].AsArray();
            foreach (var (obj, index) in sentLoads)
            {
                obj.Apply(results[index].AsObject());
            }
        }

        internal string Send(HttpRequestMessage request, out byte[] bytes)
        {
            if (Credentials is SharePointOnlineCredentials online)
            {
                request.Headers.Add("Cookie", online.GetAuthenticationCookie(request.RequestUri));
            }
            else if (Credentials is NetworkCredential network)
            {
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(network.UserName + ":" + network.Password)));
            }
            using (var cancel = new CancellationTokenSource(RequestTimeout))
            using (var response = http.Send(request, cancel.Token))
            {
                bytes = response.Content.ReadAsByteArrayAsync().Result;
                var text = Encoding.UTF8.GetString(bytes);
                if (!response.IsSuccessStatusCode && !text.StartsWith("{"))
                {
                    throw new ServerException(text.Length > 0 ? text : response.ReasonPhrase);
                }
                return text;
            }
        }

        internal JsonNode ToJson(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case RoleDefinitionBindingCollection bindings:
                    return new JsonArray(bindings.Items.Select(ToJson).ToArray());
                case ClientObject obj:
                    return new JsonObject { ["$path"] = obj.Path.ToJson(this) };
                case BasePermissions permissions:
                    return new JsonArray(permissions.Kinds.Select(k => (JsonNode)k.ToString()).ToArray());
                case string _:
                case Guid _:
                case Enum _:
                case ValueType _:
                    return JsonSerializer.SerializeToNode(value, options);
                case IEnumerable list:
                    return new JsonArray(list.Cast<object>().Select(ToJson).ToArray());
                default:
                    return new JsonObject(value.GetType().GetProperties().Select(p => KeyValuePair.Create(p.Name, ToJson(p.GetValue(value)))));
            }
        }

        internal static T FromJson<T>(JsonNode value)
        {
            if (typeof(T) == typeof(object))
            {
                return (T)(value is JsonValue v ? (v.TryGetValue(out string s) ? s : v.TryGetValue(out bool b) ? b : (object)v.GetValue<double>()) : value?.ToJsonString());
            }
            return value.Deserialize<T>(options);
        }
    }

    public class ClientContext : ClientRuntimeContext, IDisposable
    {
        Site site;
        Web web;

        public ClientContext(string webFullUrl) : base(webFullUrl)
        {
        }

        public Site Site
        {
            get { return site = site ?? new Site(this, new ObjectPath { Name = "Site" }); }
        }

        public Web Web
        {
            get { return web = web ?? new Web(this, new ObjectPath { Name = "Web" }); }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Signs in at the service's sign-in endpoint with the account's name and password and sends
    /// the cookie it hands out with every request.
    /// </summary>
    public class SharePointOnlineCredentials : ICredentials
    {
        readonly string userName;
        readonly SecureString password;
        readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        public SharePointOnlineCredentials(string username, SecureString password)
        {
            userName = username;
            this.password = password;
        }

        public string GetAuthenticationCookie(Uri url)
        {
            if (!cookies.TryGetValue(url.Authority, out var cookie))
            {
                var request = new HttpRequestMessage(HttpMethod.Post, url.GetLeftPart(UriPartial.Authority) + "/_vti_bin/idcrl.svc")
                {
                    Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["login"] = userName, ["password"] = new NetworkCredential("", password).Password })
                };
                cookies[url.Authority] = cookie = "SPOIDCRL=" + new ClientRuntimeContext(url.AbsoluteUri).Send(request, out _);
            }
            return cookie;
        }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return null;
        }
    }

    /// <summary>
    /// This stub's exception carries only the message. The real ServerException also exposes the
    /// server's error code, error type name and stack trace.
    /// </summary>
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }

    public class PropertyOrFieldNotInitializedException : InvalidOperationException
    {
        public PropertyOrFieldNotInitializedException(string name)
            : base("The property or field '" + name + "' has not been initialized. It has not been requested or the request has not been executed. It may need to be explicitly requested.")
        {
        }
    }

    public class FileInformation
    {
        internal FileInformation(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}
