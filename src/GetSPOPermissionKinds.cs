/*
 * Writes the names of every PermissionKind value as one string array; it takes no parameters and
 * makes no server call.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Get, "SPOPermissionKinds")]
    public class GetSPOPermissionKinds : PSCmdlet
    {

        protected override void ProcessRecord()
        {
            WriteObject(Enum.GetNames(typeof(PermissionKind)));
        }

    }
}
