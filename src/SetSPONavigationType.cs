/*
 * Loads a web's navigation settings, sets one navigation source to inherit from the parent web,
 * and saves them with a taxonomy session. The Current switch selects current navigation; without
 * it, global navigation changes.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing.Navigation;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Set, "SPOStandardNavigation")]
    public class SetSPONavigationType : Cmdlet
    {
        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public Web Web { get; set; }

        [Parameter]
        public SwitchParameter Current { get; set; }

        [Parameter]
        public string Sites { get; set; }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext ctx = Web.Context;

            TaxonomySession session = TaxonomySession.GetTaxonomySession(Web.Context);

            WebNavigationSettings settings = new WebNavigationSettings(Web.Context, Web);
            // This first ExecuteQuery fills the settings so their navigation objects exist before
            // being changed.
            ctx.Load(settings);
            ctx.ExecuteQuery();

            if(Current.IsPresent)
            {
                settings.CurrentNavigation.Source = StandardNavigationSource.InheritFromParentWeb;
            }
            else
            {
                settings.GlobalNavigation.Source = StandardNavigationSource.InheritFromParentWeb;
            }

            // Update takes the taxonomy session obtained earlier, and nothing is saved until the
            // following ExecuteQuery.
            settings.Update(session);
            ctx.ExecuteQuery();
        }
    }
}
