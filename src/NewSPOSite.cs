/*
 * Creates a site collection through the tenant administration API using the supplied admin
 * context, then polls the returned operation until the server reports it complete. The caller
 * supplies URL, template, title and owner, while time zone, locale and storage quotas are fixed in
 * code. Progress dots go to the console, and only a final string reaches the pipeline.
 */
using System;
using System.Management.Automation;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using System.Threading;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.New, "SPOSite")]
    public class NewSPOSite : Cmdlet
    {
        [Parameter(Position = 0)]
        [ValidateNotNullOrEmpty]
        public ClientContext AdminContext { get; set; }

        [Parameter(Position = 1)]
        [ValidateNotNullOrEmpty]
        public string Url { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Position = 2)]
        public string Template { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Position = 3)]
        public string Title { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Position = 4)]
        public string Owner { get; set; }

        protected override void ProcessRecord()
        {
            ClientContext ctx = AdminContext;
            Tenant tenant = new Tenant(ctx);
            SiteCreationProperties properties = new SiteCreationProperties();
            properties.Url = Url;
            properties.Template = Template;
            properties.Title = Title;
            properties.TimeZoneId = 17;
            properties.Owner = Owner;
            properties.Lcid = 1033;
            properties.StorageMaximumLevel = 1000;
            properties.StorageWarningLevel = 800;
            properties.UserCodeMaximumLevel = 300;
            // CreateSite only queues the request; loading op before ExecuteQuery sends it and
            // makes IsComplete and PollingInterval readable.
            SpoOperation op = tenant.CreateSite(properties);

            ctx.Load(op);
            ctx.ExecuteQuery();

            Console.Write("Creating site collection " + Url);

            while (!op.IsComplete)
            {
                Console.Write(" . ");
                // The client copy of IsComplete changes only after op is reloaded and queried
                // again, so each pass sleeps for the server-suggested interval and then refreshes
                // it.
                Thread.Sleep(op.PollingInterval);

                ctx.Load(op);
                ctx.ExecuteQuery();
            }

            WriteObject("Done");
        }
    }
}
