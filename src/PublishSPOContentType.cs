/*
 * Publishes a content type by id through SPHelpers, or republishes it when -Republish is given,
 * then writes the site back out so further commands can be piped.
 */
using Microsoft.SharePoint.Client;
using System.Management.Automation;
using Microsoft.SharePoint.Client.Taxonomy;
using SharePointOnlineCmdlets;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Publish, "SPOContentType")]
    public class PublishSPOContentType : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site { get; set; }

        [Parameter(Mandatory = true)]
        public string ContentTypeId { get; set; }

        [Parameter]
        public SwitchParameter Republish { get; set; }

        protected override void ProcessRecord()
        {
            // The mode string is handed unchanged to the helper, which the unpublish cmdlet calls
            // with "unpublish".
            var mode = Republish.IsPresent ? "republish" : "publish";

            SPHelpers.CallContentTypePublishing(Site.Context as ClientContext, ContentTypeId, mode);

            WriteObject(Site);
        }
       
    }
}
