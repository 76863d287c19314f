/*
 * Creates a SharePoint Online client context from a site URL, user name and password. It loads the
 * site, the site owner and the web in a single query, then writes the context out so later cmdlets
 * get those objects already populated.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Security;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOContext")]
    public class GetSPOContext : Cmdlet
    {
        [Parameter(Mandatory = true, Position = 0)]
        public string SiteUrl { get; set; }

        [Parameter(Mandatory = true, Position = 1)]
        public string UserName { get; set; }

        [Parameter(Mandatory = true, Position = 2)]
        public string Password { get; set; }

        protected override void ProcessRecord()
        {
            // The password is copied into a SecureString because SharePointOnlineCredentials is
            // constructed with that type.
            var pass = Password.ToCharArray();
            SecureString ss = new SecureString();
            foreach (char c in pass)
            {
                ss.AppendChar(c);
            }
            var ctx = new ClientContext(SiteUrl);
            ctx.Credentials = new SharePointOnlineCredentials(UserName, ss);
            // Loading and executing here makes sign-in or URL errors surface in this cmdlet rather
            // than in a later one.
            ctx.Load(ctx.Site);
            ctx.Load(ctx.Site.Owner);
            ctx.Load(ctx.Web);
            ctx.ExecuteQuery();
            base.WriteObject(ctx);
        }
    }
}
