/*
 * Deletes a named file from a site's solution gallery, and writes the site back. A second cmdlet
 * here reads the gallery folder's files.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove,"SPOSolution")]
    public class RemoveSPOSolution : Cmdlet
    {

        [ Parameter(Mandatory =true, ValueFromPipeline=true)]
        public Site Site {get;set;}

        [Parameter(Mandatory = true)]
        public String Solution { get; set; }
        protected override void ProcessRecord()
        {
            var ctx = (ClientContext)Site.Context;
            var relativeUrl = Site.ServerRelativeUrl.TrimEnd(new char[] { '/' }) + "/_catalogs/solutions/" + Solution;
            // Unlike the other solution cmdlets, this resolves the path through ctx.Web, the
            // context's own web, rather than through Site.RootWeb.
            var file = ctx.Web.GetFileByServerRelativeUrl(relativeUrl);
            // The file is queried before DeleteObject, so a missing file makes this first
            // ExecuteQuery throw before any delete is queued.
            ctx.Load(file);
            ctx.ExecuteQuery();
            file.DeleteObject();
            // DeleteObject only queues the deletion, and this second round trip sends it.
            ctx.ExecuteQuery();
            base.WriteObject(Site);
        }
    }

    /// <summary>
    /// Writes the files of the piped site's solution gallery as one collection.
    /// </summary>
    [Cmdlet(VerbsCommon.Get, "SPOSolutions")]
    public class GetSPOSolutions : Cmdlet
    {

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site { get; set; }

        protected override void ProcessRecord()
        {
            // This uses the same trailing-slash trim as the file paths, but stops at the gallery
            // folder itself.
            var gallery = Site.RootWeb.GetFolderByServerRelativeUrl(Site.ServerRelativeUrl.TrimEnd(new char[] { '/' }) + "/_catalogs/solutions");
            Site.Context.Load(gallery.Files);
            Site.Context.ExecuteQuery();
            base.WriteObject(gallery.Files);
        }
    }
}
