/*
 * Imports a search configuration file from disk into SharePoint search at the level named by
 * Scope. The scope string is checked first. A portability object and an owner for that level are
 * then built on the piped-in context. The import is queued and sent in one ExecuteQuery.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Search.Administration;
using Microsoft.SharePoint.Client.Search.Portability;
using System;
using System.IO;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Import, "SPOSearchConfig")]
    public class ImportSPOSearchConfig : PSCmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public ClientContext Context { get; set; }

        [Parameter(Mandatory = true)]
        public string Path { get; set; }

        [Parameter(Mandatory = true)]
        public string Scope { get; set; }
        
        protected override void ProcessRecord()
        {
            // This starting value never takes effect, because TryParse overwrites it whether or
            // not it succeeds.
            SearchObjectLevel level = SearchObjectLevel.SPSiteSubscription;
            // Scope is matched case-insensitively to a SearchObjectLevel name. A scope that matches
            // none stops the import, so nothing is imported at another level.
            if (!Enum.TryParse(Scope, true, out level))
            {
                throw new Exception("Scope must be one of " + String.Join(", ", Enum.GetNames(typeof(SearchObjectLevel))) + ".");
            }

            SearchConfigurationPortability portability = new SearchConfigurationPortability(Context);
            SearchObjectOwner owner = new SearchObjectOwner(Context, level);

            // The whole file is read as text, and the import call below only queues it until
            // ExecuteQuery runs.
            string configuration = System.IO.File.ReadAllText(Path);
            portability.ImportSearchConfiguration(owner, configuration);
            Context.ExecuteQuery();
        }
    }
}
