/*
 * Loads a web's quick launch, its top navigation bar and the node with id 1040 in one query, then
 * writes one of them. Current wins over Search, and with neither switch the top bar is written.
 * Only Search needs a second query, for that node's children.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get,"SPONavigation")]
    public class GetSPONavigation : Cmdlet
    {
        [Parameter(Mandatory =true, ValueFromPipeline=true)]
        public Web Web { get; set; }

        [Parameter]
        public SwitchParameter Current { get; set; }

        [Parameter]
        public SwitchParameter Search { get; set; }

        protected override void ProcessRecord()
        {
            // The node is requested and loaded even when Search is absent.
            NavigationNode searchNode = Web.Navigation.GetNodeById(1040);
            Web.Context.Load(Web.Navigation.QuickLaunch);
            Web.Context.Load(Web.Navigation.TopNavigationBar);
            Web.Context.Load(searchNode);
            Web.Context.ExecuteQuery();

            if (Current.IsPresent)
            {
                 base.WriteObject(Web.Navigation.QuickLaunch);
            }
            else if (Search.IsPresent)
            {
                // Children are loaded only on this branch, so the extra round trip is paid only
                // with Search.
                Web.Context.Load(searchNode.Children);
                Web.Context.ExecuteQuery();
                base.WriteObject(searchNode.Children);
            }
            else
            {
                 base.WriteObject(Web.Navigation.TopNavigationBar);
            }
        }
    }
}
