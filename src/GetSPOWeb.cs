/*
 * Cmdlet that finds a direct child site of a piped-in web by the last segment of its URL, compared
 * without case. It loads the child webs in one round trip, filters them in memory, then loads the
 * match in a second. Any exception along the way is swallowed and null is written to the pipeline.
 */
using System;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Linq;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOWeb")]
    public class GetSPOWeb : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string WebUrl { get; set; }

        protected override void ProcessRecord()
        {
            try
            {
                ClientContext context = (ClientContext)Web.Context;
                context.Load(Web, p => p.Webs);
                context.ExecuteQuery();
                WebCollection childWebs = Web.Webs;
                Web subWeb = childWebs.Where(w => w.Url.Split('/').Last().ToLower() == WebUrl.ToLower()).FirstOrDefault();
                context.Load(subWeb);
                context.ExecuteQuery();
                WriteObject(subWeb);
            }
            catch (Exception)
            {
                WriteObject(null);
            }
        }
    }
}
