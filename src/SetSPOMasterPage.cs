/*
 * A PowerShell cmdlet that points a SharePoint web's master page at a file under its site
 * collection. It makes two server round trips: one to read the site's server-relative URL, then
 * one to save the change and reload the web before writing it to the pipeline.
 */
using System;
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Set, "SPOMasterPage")]
    public class SetSPOMasterPage : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Microsoft.SharePoint.Client.Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Url { get; set; }

        [Parameter]
        public SwitchParameter System { get; set; }

        [Parameter]
        public SwitchParameter Both { get; set; }

        protected override void ProcessRecord()
        {
            ClientContext context = (ClientContext)Web.Context;

            context.Load(context.Site, site => site.ServerRelativeUrl);
            context.ExecuteQuery();

            // Trimming both sides gives exactly one slash, e.g. "/sites/a/" plus "/x.master"
            // becomes "/sites/a/x.master".
            string masterPageUrl = context.Site.ServerRelativeUrl.TrimEnd('/') + @"/" + this.Url.TrimStart('/');
            
            // System takes precedence over Both and sets only MasterUrl; otherwise CustomMasterUrl
            // is always set.
            if (this.System.IsPresent)
            {
                this.Web.MasterUrl = masterPageUrl;
            }
            else
            {
                if (this.Both.IsPresent)
                    this.Web.MasterUrl = masterPageUrl;
                this.Web.CustomMasterUrl = masterPageUrl;
            }

            Web.Update();

            // The queued Update is only sent by this ExecuteQuery.
            context.Load(this.Web, w => w.Title, x => x.ServerRelativeUrl);
            context.ExecuteQuery();

            base.WriteObject(Web);
        }
    }
}
