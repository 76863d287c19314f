/*
 * PowerShell cmdlet that appends a link to a SharePoint navigation node collection received from
 * the pipeline. It builds the node description from the parameters and queues the add. It loads
 * the last node and its children, sends everything in one ExecuteQuery, then writes the whole
 * collection back out.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Linq;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPONavigationItem")]
    public class AddSPONavigationItem : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public NavigationNodeCollection Collection { get; set; }

        [Parameter(Mandatory = true)]
        public string Title { get; set; }

        [Parameter(Mandatory = true)]
        public string Url { get; set; }

        [Parameter]
        public SwitchParameter External { get; set; }

        protected override void ProcessRecord()
        {
            ClientContext context = (ClientContext)Collection.Context;
            var nodeCreateInfo = new NavigationNodeCreationInformation()
            {
                Title = Title,
                Url = Url,
                AsLastNode = true,
                IsExternal = External.IsPresent
            };
            Collection.Add(nodeCreateInfo);
            // AsLastNode puts the new node at the end, which is why Last() is the node loaded here
            // along with its children.
            context.Load(Collection.Last());
            context.Load(Collection.Last().Children);
            context.ExecuteQuery();
            WriteObject(Collection);
        }
    }
}
