/*
 * Asks the server for the web templates available to each piped-in web and writes the returned
 * collection to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOWebTemplates")]
    public class GetSPOWebTemplates : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get; set;
        }

        protected override void ProcessRecord()
        {
            // The call only queues a query; the collection stays empty until it is loaded and
            // executed.
            var availableTemplates = Web.GetAvailableWebTemplates(
                1033, //The Language Id to use when returning metadata
                true   //Whether to return language‐neutral web templates
            );

            Web.Context.Load(availableTemplates);

            Web.Context.ExecuteQuery();

            WriteObject(availableTemplates);
        }
    }
}
