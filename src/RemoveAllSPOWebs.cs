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
        [Parameter(Mandatory = true, Position = 0)]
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

            // The sub-sites of each web are added after it, and the list is then reversed, because
            // the server refuses to delete a web that still has sub-sites.
            for (int i = 0; i < mWebs.Count; i++)
            {
                Context.Load(mWebs[i].Webs);
                Context.ExecuteQuery();
                mWebs.AddRange(mWebs[i].Webs);
            }
            mWebs.Reverse();

            foreach (Web mWeb in mWebs)
            {
                mWeb.DeleteObject();
            }

            // All deletions queued above are sent in this single round trip.
            Context.ExecuteQuery();
        }
    }
}
