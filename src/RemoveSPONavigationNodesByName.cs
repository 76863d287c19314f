/*
 * Cmdlet that deletes the navigation nodes of a piped-in collection whose Title equals Name
 * exactly, at every depth. RecurseAndDeleteNodes loads each level with its own ExecuteQuery and
 * queues deletes, which go out with the next load. ProcessRecord sends whatever deletes remain
 * after the last load.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "SPONavigationNodesByName")]
    public class RemoveSPONavigationNodesByName : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public NavigationNodeCollection Collection { get; set; }

        [Parameter(Mandatory = true)]
        public string Name { get; set; }

        protected override void ProcessRecord()
        {
            RecurseAndDeleteNodes(this.Collection);
            // Sends the deletes queued after the last recursive load.
            Collection.Context.ExecuteQuery();
        }

        public void RecurseAndDeleteNodes(NavigationNodeCollection nodes)
        {
            Collection.Context.Load(nodes);
            Collection.Context.ExecuteQuery();
            // Walking from the last index down keeps lower indexes valid while matches are
            // deleted; a matched node is not descended into.
            for (int i = nodes.Count; i > 0; i--)
            {
                if (nodes[i - 1].Title == Name)
                {
                    nodes[i - 1].DeleteObject();
                }
                else
                {
                    RecurseAndDeleteNodes(nodes[i - 1].Children);
                }
            }
        }
    }
}
