/*
 * Loads the site groups of each piped web and writes them to the pipeline as one collection
 * object.
 */
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOGroups")]
    public class GetSPOGroups : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        protected override void ProcessRecord()
        {
            Web.Context.Load(Web.SiteGroups);
            // The collection holds no data until this query runs.
            Web.Context.ExecuteQuery();

            WriteObject(Web.SiteGroups);
        }

    }
}
