/*
 * Registers these cmdlets as a PowerShell snap-in; RunInstaller lets the installer tool register
 * it, and Name is the name Add-PSSnapin uses to load it.
 */
using System.ComponentModel;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Security.Cryptography.X509Certificates;
using System.Security;

namespace SharePointOnlineCmdlets
{
    [RunInstaller(true)]
    public class SPOCmdlets : PSSnapIn
    {
        public override string Name
        {
            get { return "SPOCmdlets"; }
        }

        public override string Vendor
        {
            get { return "Northwind Tools"; }
        }

        public override string Description
        {
            get { return "Cmdlets for automating common tasks in SharePoint online"; }
        }
    }
}
