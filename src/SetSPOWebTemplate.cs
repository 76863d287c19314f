/*
 * Applies the template given by TemplateId to each piped-in web and writes the web, with Title and
 * ServerRelativeUrl reloaded, to the pipeline.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Set, "SPOWebTemplate")]
    public class SetSPOWebTemplate : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get; set;
        }

        [Parameter(Mandatory = true)]
        public string TemplateId
        {
            get; set;
        }

        protected override void ProcessRecord()
        {
            try
            {
                // RequestTimeout is in milliseconds, so this allows 100 minutes per request.
                Web.Context.RequestTimeout = 6000000;

                Web.ApplyWebTemplate(TemplateId);
                Web.Update();

                // The apply, update and load reach the server together in the next ExecuteQuery.
                Web.Context.Load(Web, w => w.Title, x => x.ServerRelativeUrl);

                Web.Context.ExecuteQuery();
            }
            catch (ServerException ex)
            {
                // On this message the web is reloaded and still written out; other server errors
                // are rethrown.
                if (ex.Message.Contains("The operation has timed out."))
                {
                    //Do not stop if the timeout error occurs
                    Web.Context.Load(Web, w => w.Title, x => x.ServerRelativeUrl);

                    Web.Context.ExecuteQuery();
                }
                else
                    throw;
            }

            WriteObject(Web);
        }
    }
}
