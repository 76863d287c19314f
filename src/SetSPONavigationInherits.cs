/*
 * Makes a web use shared navigation, then writes it back with its Title and ServerRelativeUrl
 * loaded.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using HtmlAgilityPack;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Set,"SPONavigationInherits")]
    public class SetSPONavigationInherits : Cmdlet
    {
        [Parameter(Mandatory =true, ValueFromPipeline =true)]
        public Web Web { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = Web.Context;


            Web.Navigation.UseShared = true;
            Web.Update();

            // The load is queued after Update, so one ExecuteQuery sends the change and fetches
            // both properties.
            Web.Context.Load(Web, w => w.Title, x => x.ServerRelativeUrl);
            ctx.ExecuteQuery();
            base.WriteObject(Web);
        }
    }

}
