/*
 * Deletes each piped-in web on the server and writes nothing to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "SPOWeb")]
    public class RemoveSPOWeb : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get; set;
        }

        protected override void ProcessRecord()
        {
            // DeleteObject only queues the deletion; ExecuteQuery commits it.
            Web.DeleteObject();
            Web.Context.ExecuteQuery();
        }
    }
}
