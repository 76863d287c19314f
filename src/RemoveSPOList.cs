/*
 * Deletes each SharePoint list piped in, sending one delete request per list to the server.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet("Remove", "SPOList")]
    public class RemoveSPOList:Cmdlet
    {
        private List list;

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public List List
        { get { return list; } set { list = value; } }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext context = List.Context;
            // DeleteObject only queues the delete on the context; ExecuteQuery sends it.
            List.DeleteObject();
            context.ExecuteQuery();
        }
    }

}
