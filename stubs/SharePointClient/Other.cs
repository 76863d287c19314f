// Replacement of the SharePoint client library's taxonomy, publishing, search and tenant
// administration types (no registry serves them): what src/ calls, worked by the server.
using System;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Search.Administration;
using Microsoft.SharePoint.Client.Taxonomy;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomySession : ClientObject
    {
        public TaxonomySession(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public static TaxonomySession GetTaxonomySession(ClientRuntimeContext context) { return new TaxonomySession(context, new ObjectPath { Name = "GetTaxonomySession", Args = new object[0], IsMethod = true }); }
        public TermStore GetDefaultKeywordsTermStore() { return Method<TermStore>("GetDefaultKeywordsTermStore"); }
    }

    public class TermStore : ClientObject
    {
        public TermStore(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public TermGroupCollection Groups { get { return Child<TermGroupCollection>(); } }
    }

    public class TermGroup : ClientObject
    {
        public TermGroup(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public string Name { get { return Get<string>(); } }
        public TermSetCollection TermSets { get { return Child<TermSetCollection>(); } }
    }

    public class TermGroupCollection : ClientObjectCollection<TermGroup>
    {
        public TermGroupCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public TermGroup GetByName(string name) { return Method<TermGroup>("GetByName", name); }
    }

    public class TermSet : ClientObject
    {
        public TermSet(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsAvailableForTagging { get { return Get<bool>(); } }
        public TermCollection Terms { get { return Child<TermCollection>(); } }
    }

    public class TermSetCollection : ClientObjectCollection<TermSet>
    {
        public TermSetCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public TermSet GetByName(string name) { return Method<TermSet>("GetByName", name); }
    }

    public class Term : ClientObject
    {
        public Term(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid Id { get { return Get<Guid>(); } }
        public string Name { get { return Get<string>(); } }
        public string Description { get { return Get<string>(); } }
        public bool IsAvailableForTagging { get { return Get<bool>(); } }
        public TermCollection Terms { get { return Child<TermCollection>(); } }
    }

    public class TermCollection : ClientObjectCollection<Term>
    {
        public TermCollection(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Term GetByName(string name) { return Method<Term>("GetByName", name); }
    }

    public class TaxonomyField : Field
    {
        public TaxonomyField(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public Guid SspId { get { return Get<Guid>(); } set { Set(value); } }
        public Guid TermSetId { get { return Get<Guid>(); } set { Set(value); } }
        public Guid AnchorId { get { return Get<Guid>(); } set { Set(value); } }
        public string TargetTemplate { get { return Get<string>(); } set { Set(value); } }
    }
}

namespace Microsoft.SharePoint.Client.Publishing
{
    public class DesignPackageInfo
    {
        public string PackageName { get; set; }
    }

    public static class DesignPackage
    {
        public static void Install(ClientRuntimeContext context, Site site, DesignPackageInfo info, string path) { context.Queue("call", null, "DesignPackage.Install", new object[] { site, info, path }); }
        public static void Apply(ClientRuntimeContext context, Site site, DesignPackageInfo info) { context.Queue("call", null, "DesignPackage.Apply", new object[] { site, info }); }
    }
}

namespace Microsoft.SharePoint.Client.Publishing.Navigation
{
    public class WebNavigationSettings : ClientObject
    {
        public WebNavigationSettings(ClientRuntimeContext context, Web web) : base(context, new ObjectPath { Name = "WebNavigationSettings", Args = new object[] { web }, IsMethod = true }) { }
        public StandardNavigationSettings GlobalNavigation { get { return Child<StandardNavigationSettings>(); } }
        public StandardNavigationSettings CurrentNavigation { get { return Child<StandardNavigationSettings>(); } }
        public void Update(TaxonomySession taxonomySession) { Invoke(new object[] { taxonomySession }); }
    }

    public class StandardNavigationSettings : ClientObject
    {
        public StandardNavigationSettings(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public StandardNavigationSource Source { get { return Get<StandardNavigationSource>(); } set { Set(value); } }
    }

    public enum StandardNavigationSource
    {
        Unknown, PortalProvider, TaxonomyProvider, InheritFromParentWeb
    }
}

namespace Microsoft.SharePoint.Client.Search.Administration
{
    public enum SearchObjectLevel
    {
        SPWeb, SPSite, SPSiteSubscription, Ssa
    }

    public class SearchObjectOwner : ClientObject
    {
        public SearchObjectOwner(ClientRuntimeContext context, SearchObjectLevel lowestLevel) : base(context, new ObjectPath { Name = "SearchObjectOwner", Args = new object[] { lowestLevel }, IsMethod = true }) { }
    }
}

namespace Microsoft.SharePoint.Client.Search.Portability
{
    public class SearchConfigurationPortability : ClientObject
    {
        public SearchConfigurationPortability(ClientRuntimeContext context) : base(context, new ObjectPath { Name = "SearchConfigurationPortability", Args = new object[0], IsMethod = true }) { }
        public void ImportSearchConfiguration(SearchObjectOwner owningScope, string searchConfiguration) { Invoke(new object[] { owningScope, searchConfiguration }); }
    }
}

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public class Tenant : ClientObject
    {
        public Tenant(ClientRuntimeContext context) : base(context, new ObjectPath { Name = "Tenant", Args = new object[0], IsMethod = true }) { }
        public SpoOperation CreateSite(SiteCreationProperties siteCreationProperties) { return Create<SpoOperation>("CreateSite", siteCreationProperties); }
        public Site GetSiteByUrl(string url) { return Method<Site>("GetSiteByUrl", url); }
        public SpoOperation RemoveSite(string siteUrl) { return Create<SpoOperation>("RemoveSite", siteUrl); }
        public SpoOperation RemoveDeletedSite(string siteUrl) { return Create<SpoOperation>("RemoveDeletedSite", siteUrl); }
    }

    public class SiteCreationProperties
    {
        public string Url { get; set; }
        public string Template { get; set; }
        public string Title { get; set; }
        public int TimeZoneId { get; set; }
        public string Owner { get; set; }
        public uint Lcid { get; set; }
        public long StorageMaximumLevel { get; set; }
        public long StorageWarningLevel { get; set; }
        public double UserCodeMaximumLevel { get; set; }
    }

    public class SpoOperation : ClientObject
    {
        public SpoOperation(ClientRuntimeContext context, ObjectPath objectPath) : base(context, objectPath) { }
        public bool IsComplete { get { return Get<bool>(); } }
        public int PollingInterval { get { return Get<int>(); } }
    }
}
