/*
 * Deletes every node in a piped navigation node collection, sends all the deletions in one server
 * round trip, and writes the reloaded collection back to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Clear,"SPONavigation")]
    public class ClearSPONavigation : Cmdlet
    {
        [ Parameter(Mandatory =true, ValueFromPipeline=true)]
        public NavigationNodeCollection NodeCollection { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = NodeCollection.Context;
            // Count is read before any query, so the piped collection must already be loaded.
            // Counting down deletes index Count-1 first, so a Count of 3 deletes 2, then 1, then
            // 0.
            for(int i=NodeCollection.Count; i > 0; i--)
            {
                NodeCollection[i-1].DeleteObject();

            }
            ctx.Load(NodeCollection);
            ctx.ExecuteQuery();
            base.WriteObject(NodeCollection);

        }
    }
}
