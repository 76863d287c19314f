/*
 * Activates the feature whose GUID is given as a string on the given web, with site definition
 * scope, then commits the change in one server round trip.
 */
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsLifecycle.Install, "SPOFeature")]
    public class InstallSPOFeature : Cmdlet
    {
        [Parameter(Position = 0)]
        [ValidateNotNullOrEmpty]
        public Web Parent { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter(Position = 1)]
        public string FeatureId { get; set; }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext ctx = Parent.Context;

            const FeatureDefinitionScope definitionScope = FeatureDefinitionScope.Site;
            // new Guid throws FormatException for a non-GUID FeatureId before anything is sent;
            // the false argument is the force flag.
            Parent.Features.Add(new System.Guid(FeatureId), false, definitionScope);
            Parent.Update();
            ctx.ExecuteQuery();
        }
    }
}
