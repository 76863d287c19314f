/*
 * Deletes a site collection in two sequential tenant operations, RemoveSite and then
 * RemoveDeletedSite, each polled with the same load, execute and sleep loop until the server
 * reports it complete. Progress goes to the console, and a status string goes to the pipeline.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Threading;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "SPOSite")]
    public class RemoveSPOSite : Cmdlet
    {
        [Parameter(Position = 0)]
        [ValidateNotNullOrEmpty]
        public ClientContext AdminContext { get; set; }

        [Parameter(Position = 1)]
        [ValidateNotNullOrEmpty]
        public string Url { get; set; }

        protected override void ProcessRecord()
        {
            ClientContext ctx = AdminContext;
            Tenant tenant = new Tenant(ctx);

            Site site = tenant.GetSiteByUrl(Url);
            if (null != site)
            {
                // The operation is loaded and executed right away so its IsComplete and
                // PollingInterval can drive the loop below.
                SpoOperation op = tenant.RemoveSite(Url);

                ctx.Load(op);
                ctx.ExecuteQuery();

                Console.Write("Removing site collection " + Url);

                while (!op.IsComplete)
                {
                    Console.Write(" . ");
                    Thread.Sleep(op.PollingInterval);

                    ctx.Load(op);
                    ctx.ExecuteQuery();
                }
                Console.WriteLine("\n Done :)");


                // This second operation is queued only after the first loop ends, and reuses op,
                // so the loop below watches the new operation.
                op = tenant.RemoveDeletedSite(Url);

                ctx.Load(op);
                ctx.ExecuteQuery();

                Console.Write("Destroying site collection " + Url);

                while (!op.IsComplete)
                {
                    Console.Write(" . ");
                    Thread.Sleep(op.PollingInterval);

                    ctx.Load(op);
                    ctx.ExecuteQuery();
                }
                Console.WriteLine("\n Done :)");
            }

            // This string is written whether or not the removal branch ran.
            WriteObject("Completed Removal");
        }
    }
}
