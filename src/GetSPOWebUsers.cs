/*
 * Loads the site users of each piped web and writes them to the pipeline as one collection object,
 * not item by item.
 */
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOWebUsers")]
    public class GetSPOWebUsers : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        protected override void ProcessRecord()
        {
            Web.Context.Load(Web.SiteUsers);
            // Required before SiteUsers can be read.
            Web.Context.ExecuteQuery();

            WriteObject(Web.SiteUsers);
        }

    }
}
