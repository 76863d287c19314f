using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "AllSPOWebs")]
    public class RemoveAllSPOWebs : PSCmdlet
    {
        [Parameter(Position = 0)]
        [ValidateNotNullOrEmpty]
        public ClientContext Context { get; set; }

        protected override void ProcessRecord()
        {
            WebCollection webs = Context.Site.RootWeb.Webs;
            Context.Load(webs);
            Context.ExecuteQuery();

            // Snapshot the collection first, because DeleteObject removes items from the client
            // collection while it is being enumerated.
            List<Web> mWebs = webs.ToList<Web>();

            foreach (Web mWeb in mWebs)
            {
                mWeb.DeleteObject();
            }

            // All deletions queued above are sent in this single round trip. Only direct children
            // of the root web are loaded.
            Context.ExecuteQuery();
        }
    }
}
