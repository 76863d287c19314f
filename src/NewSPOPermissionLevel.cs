/*
 * Creates a permission level, a role definition, on the piped-in web from a name, an optional
 * description and a list of permission names. Each listed name is parsed into a PermissionKind and
 * set on one BasePermissions mask. That mask is added with the new definition, which one
 * ExecuteQuery then sends.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.New, "SPOPermissionLevel")]
    public class NewSPOPermissionLevel : PSCmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Name { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter]
        public string Permissions { get; set; }
        
        protected override void ProcessRecord()
        {
            BasePermissions permissions = new BasePermissions();
            // Permissions is a semicolon-separated list of PermissionKind names, e.g.
            // "ViewListItems;OpenItems", and case is significant. Without it the level has none.
            string[] parts = Permissions?.Split(new Char[] { ';' }) ?? new string[0];
            foreach (string part in parts)
            {
                PermissionKind kind = PermissionKind.EmptyMask;
                // A part that matches no name, such as the empty part after a trailing ';', does
                // not throw; it leaves kind at the enum's zero value.
                Enum.TryParse(part, out kind);
                permissions.Set(kind);
            }

            Web.RoleDefinitions.Add(new RoleDefinitionCreationInformation 
            {
                BasePermissions = permissions,
                Name = Name,
                Description = Description
            });
            Web.Context.ExecuteQuery();
        }
    }
}
