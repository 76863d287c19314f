/*
 * Builds a client context for a site URL, signed in with a network credential made from the user
 * name and password. It runs one query to reach the server, then writes the context to the
 * pipeline for other cmdlets.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Net;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPContext")]
    public class GetSPContext: Cmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public string SiteUrl { get; set; }

        [Parameter(Mandatory = true, Position = 1)]
        public string UserName { get; set; }

        [Parameter(Mandatory = true, Position = 2)]
        public string Password { get; set; }

        protected override void ProcessRecord()
        {
            // The password is copied character by character into a SecureString because
            // NetworkCredential is given it in that form.
            var pass = Password.ToCharArray();
            SecureString ss = new SecureString();
            foreach (char c in pass)
            {
                ss.AppendChar(c);
            }
            var ctx = new ClientContext(SiteUrl);
            ctx.Credentials = new NetworkCredential(UserName, ss);
            // Nothing is loaded, but the round trip still runs, so a bad URL or rejected
            // credential fails here.
            ctx.ExecuteQuery();
            base.WriteObject(ctx);
        }
    }
}
