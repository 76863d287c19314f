/*
 * Creates a site group on the piped Web and, when a permission level is given, grants that group
 * the named role definition on the same Web.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet("New", "SPOGroup")]
    public class NewSPOGroup : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Name { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter]
        public string PermissionLevel { get; set; }

        protected override void ProcessRecord()
        {

            Web.SiteGroups.Add(new GroupCreationInformation() { Title = Name, Description = Description });
            // The group is created on the server before any permission work, so the GetByName
            // lookup below can find it.
            Web.Context.ExecuteQuery();

            if (!string.IsNullOrEmpty(PermissionLevel))
            {
                var group = Web.SiteGroups.GetByName(Name);
                var roleDefinition = Web.RoleDefinitions.GetByName(PermissionLevel);

                Web.Context.Load(group);
                Web.Context.Load(roleDefinition);
                // The group and the role definition are fetched in one round trip, and the group
                // created above stays in place if this call fails.
                Web.Context.ExecuteQuery();



                // The binding collection holds only the one role definition, so the new role
                // assignment gives the group exactly that permission level.
                var roleDefinitions = new RoleDefinitionBindingCollection(Web.Context);
                roleDefinitions.Add(roleDefinition);

                Web.RoleAssignments.Add(group, roleDefinitions);
                Web.Context.ExecuteQuery();
            }
        }
    }
}
