/*
 * Upgrades a named gallery solution. It resolves the file's list item, reads its Id, and passes
 * that Id with "Upgrade" to SPHelpers.CallActivateAspx. It writes the site back so calls can be
 * chained.
 */
using System;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Update,"SPOSolution")]
    public class UpdateSPOSolution : Cmdlet
    {
        [ Parameter(Mandatory =true, ValueFromPipeline=true)]
        public Site Site {get;set;}
        [Parameter(Mandatory = true)]
        public String Solution { get; set; }

        protected override void ProcessRecord()
        {
            // Trimming the trailing slash keeps a root site "/" from giving a doubled "//" before
            // "_catalogs".
            var file = Site.RootWeb.GetFileByServerRelativeUrl(Site.ServerRelativeUrl.TrimEnd(new char[] { '/'}) + "/_catalogs/solutions/" + Solution);
            Site.Context.Load(file.ListItemAllFields);
            // This round trip must finish before the Id is read, since reading it earlier would
            // find it unloaded.
            Site.Context.ExecuteQuery();

            // Solution ID will be file.ListItemAllFields.Id
            SPHelpers.CallActivateAspx((ClientContext)Site.Context, file.ListItemAllFields.Id, "Upgrade");
            base.WriteObject(Site);
        }
    }
}
