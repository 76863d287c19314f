/*
 * Unpublishes a content type by id on the piped site, using the same helper as the publish cmdlet
 * with a fixed mode, and writes the site back out for chaining.
 */
using Microsoft.SharePoint.Client;
using System.Management.Automation;
using Microsoft.SharePoint.Client.Taxonomy;
using SharePointOnlineCmdlets;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Unpublish, "SPOContentType")]
    public class UnpublishSPOContentType : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site { get; set; }

        [Parameter(Mandatory = true)]
        public string ContentTypeId { get; set; }

        protected override void ProcessRecord()
        {
            // The as cast yields null when the context is not a ClientContext.
            SPHelpers.CallContentTypePublishing(Site.Context as ClientContext, ContentTypeId, "unpublish");

            WriteObject(Site);
        }

    }
}
