/*
 * Makes a user or group a site collection administrator: it is resolved on the root web, flagged
 * as admin, and the queued changes are sent in one request.
 */
using Microsoft.SharePoint.Client;
using SharePointOnlineCmdlets;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPOSiteCollectionAdmin")]
    public class AddSPOSiteCollectionAdmin : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site { get; set; }

        [Parameter(Mandatory = true)]
        public string UserOrGroup { get; set; }

        protected override void ProcessRecord()
        {
            var admin = Site.RootWeb.EnsureUser(UserOrGroup);

            admin.IsSiteAdmin = true;
            admin.Update();

            Site.Context.Load(admin);
            // Nothing reaches the server until this call.
            Site.Context.ExecuteQuery();
        }
       
    }
}
