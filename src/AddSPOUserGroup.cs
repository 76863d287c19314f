/*
 * Adds a user, resolved by login name, to an existing site group of the piped-in web, then writes
 * the web back to the pipeline. The user and the site groups are fetched before the add, and the
 * add is sent in a last round trip.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPOUserToGroup")]
    public class AddSPOUserGroup : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string UserName { get; set; }

        [Parameter(Mandatory = true)]
        public string GroupName { get; set; }

        protected override void ProcessRecord()
        {
            User user = Web.EnsureUser(UserName);

            Web.Context.Load(Web.SiteGroups);
            Web.Context.ExecuteQuery();

            // Titles are compared case-insensitively, and if several groups match, the first one
            // wins.
            Group group = Web.SiteGroups.FirstOrDefault(g => g.Title.ToLowerInvariant() == GroupName.ToLowerInvariant());
            if (group == null)
            {
                throw new Exception("No site group with the name of " + GroupName + " was found!");
            }

            Web.Context.Load(user);
            Web.Context.ExecuteQuery();

            group.Users.AddUser(user);
            Web.Context.ExecuteQuery();

            WriteObject(Web);
        }
    }
}
