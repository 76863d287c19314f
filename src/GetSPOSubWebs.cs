/*
 * Fetches the child webs of each piped-in web in one server round trip and writes that collection
 * to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOSubWebs")]
    public class GetSPOSubWebs : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get; set;
        }

        protected override void ProcessRecord()
        {
            var ctx = (ClientContext)Web.Context;

            // Include limits each child web to these four properties; the others stay unloaded.
            ctx.Load(Web, p => p.Webs.Include(
                    w => w.Id,
                    w => w.Title,
                    w => w.Url,
                    w => w.ServerRelativeUrl
                ));

            ctx.ExecuteQuery();

            WriteObject(Web.Webs);
        }
    }
}
