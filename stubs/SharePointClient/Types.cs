// Replacement of the SharePoint client library's object model (no registry serves it): the types
// and members that src/ calls, each a thin client object whose work happens on the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;

namespace Microsoft.SharePoint.Client
{
    public class Site : ClientObject
    {
        public Site(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public User Owner { get { return Child<User>(); } }
        public Web RootWeb { get { return Child<Web>(); } }
        public FeatureCollection Features { get { return Child<FeatureCollection>(); } }
    }

    public class Web : ClientObject
    {
        public Web(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } }
        public string Url { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public string MasterUrl { get { return Get<string>(); } set { Set(value); } }
        public string CustomMasterUrl { get { return Get<string>(); } set { Set(value); } }
        public ListCollection Lists { get { return Child<ListCollection>(); } }
        public WebCollection Webs { get { return Child<WebCollection>(); } }
        public GroupCollection SiteGroups { get { return Child<GroupCollection>(); } }
        public UserCollection SiteUsers { get { return Child<UserCollection>(); } }
        public RoleDefinitionCollection RoleDefinitions { get { return Child<RoleDefinitionCollection>(); } }
        public RoleAssignmentCollection RoleAssignments { get { return Child<RoleAssignmentCollection>(); } }
        public ContentTypeCollection AvailableContentTypes { get { return Child<ContentTypeCollection>(); } }
        public FieldCollection Fields { get { return Child<FieldCollection>(); } }
        public FeatureCollection Features { get { return Child<FeatureCollection>(); } }
        public Navigation Navigation { get { return Child<Navigation>(); } }
        public User EnsureUser(string logonName) { return Create<User>("EnsureUser", logonName); }
        public File GetFileByServerRelativeUrl(string serverRelativeUrl) { return Method<File>("GetFileByServerRelativeUrl", serverRelativeUrl); }
        public Folder GetFolderByServerRelativeUrl(string serverRelativeUrl) { return Method<Folder>("GetFolderByServerRelativeUrl", serverRelativeUrl); }
        public WebTemplateCollection GetAvailableWebTemplates(uint lcid, bool doIncludeCrossLanguage) { return Method<WebTemplateCollection>("GetAvailableWebTemplates", lcid, doIncludeCrossLanguage); }
        public void ApplyWebTemplate(string webTemplate) { Invoke(new object[] { webTemplate }); }
        public void ApplyTheme(string colorPaletteUrl, string fontSchemeUrl, string backgroundImageUrl, bool shareGenerated) { Invoke(new object[] { colorPaletteUrl, fontSchemeUrl, backgroundImageUrl, shareGenerated }); }
        public void Update() { Invoke(new object[0]); }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        public WebCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Web Add(WebCreationInformation parameters) { return AddItem(Create<Web>("Add", parameters)); }
    }

    public class WebCreationInformation
    {
        public string Description { get; set; }
        public int Language { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool UseSamePermissionsAsParentSite { get; set; }
        public string WebTemplate { get; set; }
    }

    public class WebTemplate : ClientObject
    {
        public WebTemplate(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Name { get { return Get<string>(); } }
        public string Title { get { return Get<string>(); } }
    }

    public class WebTemplateCollection : ClientObjectCollection<WebTemplate>
    {
        public WebTemplateCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }

    public class List : ClientObject
    {
        public List(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public string Title { get { return Get<string>(); } }
        public bool ContentTypesEnabled { get { return Get<bool>(); } set { Set(value); } }
        public ContentTypeCollection ContentTypes { get { return Child<ContentTypeCollection>(); } }
        public ViewCollection Views { get { return Child<ViewCollection>(); } }
        public ListItem AddItem(ListItemCreationInformation parameters) { return Create<ListItem>("AddItem", parameters); }
        public void Update() { Invoke(new object[0]); }
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        public ListCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public List GetByTitle(string title) { return Method<List>("GetByTitle", title); }
        public List GetById(Guid id) { return Method<List>("GetById", id); }
        public List Add(ListCreationInformation parameters) { return AddItem(Create<List>("Add", parameters)); }
    }

    public class ListCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public int TemplateType { get; set; }
        public Guid TemplateFeatureId { get; set; }
    }

    public class ListItem : ClientObject
    {
        public ListItem(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public int Id { get { return Get<int>(); } }
        public object this[string fieldName] { get { return Get<object>(fieldName); } set { Set(value, fieldName); } }
        public void Update() { Invoke(new object[0]); }
    }

    public class ListItemCreationInformation
    {
    }

    public class View : ClientObject
    {
        public View(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }

    public class ViewCollection : ClientObjectCollection<View>
    {
        public ViewCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public View GetById(Guid guidId) { return Method<View>("GetById", guidId); }
        public View GetByTitle(string strTitle) { return Method<View>("GetByTitle", strTitle); }
        public View Add(ViewCreationInformation parameters) { return AddItem(Create<View>("Add", parameters)); }
    }

    public class ViewCreationInformation
    {
        public bool Paged { get; set; }
        public bool PersonalView { get; set; }
        public string Query { get; set; }
        public uint RowLimit { get; set; }
        public bool SetAsDefaultView { get; set; }
        public string Title { get; set; }
        public string[] ViewFields { get; set; }
        public ViewType ViewTypeKind { get; set; }
    }

    public enum ViewType
    {
        None, Html, Grid, Calendar, Recurrence, Chart, Gantt
    }

    public class ContentType : ClientObject
    {
        public ContentType(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Name { get { return Get<string>(); } }
        public FieldCollection Fields { get { return Child<FieldCollection>(); } }
    }

    public class ContentTypeCollection : ClientObjectCollection<ContentType>
    {
        public ContentTypeCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public ContentType AddExistingContentType(ContentType contentType) { return AddItem(Create<ContentType>("AddExistingContentType", contentType)); }
    }

    public class Field : ClientObject
    {
        public Field(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public string InternalName { get { return Get<string>(); } }
        public void UpdateAndPushChanges(bool pushChangesToLists) { Invoke(new object[] { pushChangesToLists }); }
    }

    public class FieldLookup : Field
    {
        public FieldLookup(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid LookupWebId { get { return Get<Guid>(); } set { Set(value); } }
        public string LookupList { get { return Get<string>(); } set { Set(value); } }
        public string LookupField { get { return Get<string>(); } set { Set(value); } }
        public string PrimaryFieldId { get { return Get<string>(); } set { Set(value); } }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        public FieldCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Field GetByInternalNameOrTitle(string strName) { return Method<Field>("GetByInternalNameOrTitle", strName); }
        public Field GetByTitle(string title) { return Method<Field>("GetByTitle", title); }
    }

    public class File : ClientObject
    {
        public File(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Name { get { return Get<string>(); } }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public CheckOutType CheckOutType { get { return Get<CheckOutType>(); } }
        public string ContentTag { get { return Get<string>(); } }
        public ListItem ListItemAllFields { get { return Child<ListItem>(); } }
        public void CheckOut() { Invoke(new object[0]); }
        public void UndoCheckOut() { Invoke(new object[0]); }
        public void CheckIn(string comment, CheckinType checkInType) { Invoke(new object[] { comment, checkInType }); }
        public void Publish(string comment) { Invoke(new object[] { comment }); }

        // The binary calls are plain HTTP PUT and GET of the file's URL on the context's host.
        public static void SaveBinaryDirect(ClientContext context, string serverRelativeUrl, Stream stream, bool overwriteIfExists)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, new Uri(new Uri(context.Url), serverRelativeUrl)) { Content = new StreamContent(stream) };
            request.Headers.Add("Overwrite", overwriteIfExists ? "T" : "F");
            context.Send(request, out _);
        }

        public static FileInformation OpenBinaryDirect(ClientContext context, string serverRelativeUrl)
        {
            // This stub reads the whole response into memory and wraps it in a MemoryStream. The
            // real OpenBinaryDirect hands back the response stream itself, for the caller to read
            // and close.
            context.Send(new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(context.Url), serverRelativeUrl)), out var bytes);
            return new FileInformation(new MemoryStream(bytes));
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        public FileCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }

    public class Folder : ClientObject
    {
        public Folder(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string ServerRelativeUrl { get { return Get<string>(); } }
        public FileCollection Files { get { return Child<FileCollection>(); } }
    }

    public enum CheckOutType
    {
        Online, Offline, None
    }

    public enum CheckinType
    {
        MinorCheckIn, MajorCheckIn, OverwriteCheckIn
    }

    public class Principal : ClientObject
    {
        public Principal(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Title { get { return Get<string>(); } }
        public string LoginName { get { return Get<string>(); } }
    }

    public class User : Principal
    {
        public User(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public bool IsSiteAdmin { get { return Get<bool>(); } set { Set(value); } }
        public void Update() { Invoke(new object[0]); }
    }

    public class UserCollection : ClientObjectCollection<User>
    {
        public UserCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public User AddUser(User user) { return AddItem(Create<User>("AddUser", user)); }
    }

    public class Group : Principal
    {
        public Group(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public UserCollection Users { get { return Child<UserCollection>(); } }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        public GroupCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Group GetByName(string name) { return Method<Group>("GetByName", name); }
        public Group Add(GroupCreationInformation parameters) { return AddItem(Create<Group>("Add", parameters)); }
    }

    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class RoleDefinition : ClientObject
    {
        public RoleDefinition(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinitionCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public RoleDefinition GetByName(string name) { return Method<RoleDefinition>("GetByName", name); }
        public RoleDefinition Add(RoleDefinitionCreationInformation parameters) { return AddItem(Create<RoleDefinition>("Add", parameters)); }
    }

    public class RoleDefinitionCreationInformation
    {
        public BasePermissions BasePermissions { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Lives on the client only and is sent as an argument.
    /// </summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : base(context, null) { }
        public void Add(RoleDefinition roleDefinition) { Items.Add(roleDefinition); }
    }

    public class RoleAssignment : ClientObject
    {
        public RoleAssignment(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        public RoleAssignmentCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings) { return AddItem(Create<RoleAssignment>("Add", principal, roleBindings)); }
    }

    public class BasePermissions
    {
        internal readonly HashSet<PermissionKind> Kinds = new HashSet<PermissionKind>();

        /// <summary>
        /// This stub only adds each kind to a set, EmptyMask and FullMask included. The real
        /// BasePermissions sets the kind's bit in a 64-bit mask, where FullMask turns on all bits
        /// and EmptyMask clears them all.
        /// </summary>
        public void Set(PermissionKind perm)
        {
            Kinds.Add(perm);
        }
    }

    // SharePoint's documented permission kinds and their values.
    public enum PermissionKind
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 3,
        DeleteListItems = 4,
        ApproveItems = 5,
        OpenItems = 6,
        ViewVersions = 7,
        DeleteVersions = 8,
        CancelCheckout = 9,
        ManagePersonalViews = 10,
        ManageLists = 12,
        ViewFormPages = 13,
        AnonymousSearchAccessList = 14,
        Open = 17,
        ViewPages = 18,
        AddAndCustomizePages = 19,
        ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21,
        ViewUsageData = 22,
        CreateSSCSite = 23,
        ManageSubwebs = 24,
        CreateGroups = 25,
        ManagePermissions = 26,
        BrowseDirectories = 27,
        BrowseUserInfo = 28,
        AddDelPrivateWebParts = 29,
        UpdatePersonalWebParts = 30,
        ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32,
        UseClientIntegration = 37,
        UseRemoteAPIs = 38,
        ManageAlerts = 39,
        CreateAlerts = 40,
        EditMyUserInfo = 41,
        EnumeratePermissions = 63,
        FullMask = 65
    }

    public class Feature : ClientObject
    {
        public Feature(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid DefinitionId { get { return Get<Guid>(); } }
    }

    public class FeatureCollection : ClientObjectCollection<Feature>
    {
        public FeatureCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Feature Add(Guid featureId, bool force, FeatureDefinitionScope featdefScope) { return AddItem(Create<Feature>("Add", featureId, force, featdefScope)); }
        public void Remove(Guid featureId, bool force) { Invoke(new object[] { featureId, force }); }
    }

    public enum FeatureDefinitionScope
    {
        None, Farm, Site, Web
    }

    public class Navigation : ClientObject
    {
        public Navigation(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public bool UseShared { get { return Get<bool>(); } set { Set(value); } }
        public NavigationNodeCollection QuickLaunch { get { return Child<NavigationNodeCollection>(); } }
        public NavigationNodeCollection TopNavigationBar { get { return Child<NavigationNodeCollection>(); } }
        public NavigationNode GetNodeById(int id) { return Method<NavigationNode>("GetNodeById", id); }
    }

    public class NavigationNode : ClientObject
    {
        public NavigationNode(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Title { get { return Get<string>(); } }
        public string Url { get { return Get<string>(); } }
        public NavigationNodeCollection Children { get { return Child<NavigationNodeCollection>(); } }
    }

    public class NavigationNodeCollection : ClientObjectCollection<NavigationNode>
    {
        public NavigationNodeCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public NavigationNode Add(NavigationNodeCreationInformation parameters) { return AddItem(Create<NavigationNode>("Add", parameters)); }
    }

    public class NavigationNodeCreationInformation
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool AsLastNode { get; set; }
        public bool IsExternal { get; set; }
    }

    // SharePoint's documented list template ids.
    public enum ListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101,
        Survey = 102,
        Links = 103,
        Announcements = 104,
        Contacts = 105,
        Events = 106,
        Tasks = 107,
        PictureLibrary = 109,
        XMLForm = 115,
        Posts = 301
    }
}
