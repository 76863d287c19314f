/*
 * Returns all lists of the piped web, loaded in one server round trip and written to the pipeline
 * as a single collection object.
 */
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet("Get", "SPOLists")]
    public class GetSPOLists : Cmdlet
    {
        private Web web;

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        { get { return web; } set { web = value; } }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext context = Web.Context;
            ListCollection lists = Web.Lists;
            context.Load(lists);
            context.ExecuteQuery();

            // Passing the collection without enumeration sends it downstream as one object, not
            // list by list.
            WriteObject(lists);
        }
    }
}
