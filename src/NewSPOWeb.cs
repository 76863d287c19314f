/*
 * Cmdlet that creates a subsite under a piped-in web and writes the new web to the pipeline. It
 * first loads the parent's child webs, then queues the creation. The second ExecuteQuery sends
 * both the creation and a load of the new web's Title and ServerRelativeUrl.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.New, "SPOWeb")]
    public class NewSPOWeb : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Title { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter(Mandatory = true)]
        public string WebTemplate { get; set; }

        [Parameter(Mandatory = true)]
        public string Url { get; set; }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext context = Web.Context;
            WebCollection childWebs = Web.Webs;
            context.Load(childWebs);
            context.ExecuteQuery();
            Web newWeb = childWebs.Add(new WebCreationInformation()
            {
                Description = Description,
                Language = 1033,
                Title = Title,
                Url = Url,
                UseSamePermissionsAsParentSite = true,
                WebTemplate = WebTemplate
            });
            // Only these two properties are requested, so other properties of the written web stay
            // unloaded.
            Web.Context.Load(newWeb, w => w.Title, x => x.ServerRelativeUrl);
            context.ExecuteQuery();
            WriteObject(newWeb);
        }
    }
}
