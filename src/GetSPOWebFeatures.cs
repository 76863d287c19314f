/*
 * Reads the feature collection of each piped-in web from the server and writes it to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOWebFeatures")]
    public class GetSPOWebFeatures : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get; set;
        }

        protected override void ProcessRecord()
        {
            var ctx = (ClientContext)Web.Context;

            // Load only queues the request; Features can't be read until ExecuteQuery sends it.
            ctx.Load(Web, p => p.Features);

            ctx.ExecuteQuery();

            WriteObject(Web.Features);
        }        
    }
}
