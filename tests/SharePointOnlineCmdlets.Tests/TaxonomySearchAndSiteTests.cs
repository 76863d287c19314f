/*
 * Covers exporting term sets to CSV files, binding a managed metadata column to a term set,
 * importing search configuration, and creating and removing site collections with an admin
 * context. Departments is the exact text expected for one exported term set. Output goes to a
 * temporary folder created for each test.
 */
using System.IO;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class TaxonomySearchAndSiteTests : CmdletTest
    {
        /// <summary>
        /// Twelve columns: the term set, its description, LCID, the tagging flag, the term
        /// description and seven level columns.
        /// </summary>
        const string Header = "Term Set Name,Term Set Description,LCID,Available for Tagging,Term Description,Level 1 Term,Level 2 Term,Level 3 Term,Level 4 Term,Level 5 Term,Level 6 Term,Level 7 Term\n";
        /// <summary>
        /// Top-level terms (Sales, HR) repeat the set name and description and pad all seven
        /// levels. Child rows leave those empty and stop after their deepest level. A description
        /// containing a comma is quoted.
        /// </summary>
        const string Departments = Header
            + "Departments,Company departments,,True,\"Sales teams, all regions\",Sales,,,,,,,\n,,,True,Northern region,Sales,North\n,,,False,,Sales,North,Nordics\n"
            + "Departments,Company departments,,True,Human resources,HR,,,,,,,\n";
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void ExportSPOTermSetsWritesACsvPerSetAndSkipsEscapingNames()
        {
            // -WarningVariable captures the warning while 3>$null hides the warning stream. The
            // set named with ../ would land outside the folder and is skipped.
            Assert.Contains("Skipping term set '../../Escaped'", Run("$ctx.Site | Export-SPOTermSets -Directory '" + folder + "/out' -WarningVariable w 3>$null; $w"));
            Assert.Equal(Departments, File.ReadAllText(folder + "/out/Corporate/Departments.csv"));
            Assert.Equal(Header + "Regions,World regions,,False,,Europe,,,,,,,\n", File.ReadAllText(folder + "/out/Geography/Regions.csv"));
            // Nothing is written where the skipped name would have led.
            Assert.False(File.Exists(folder + "/Escaped.csv"));
        }

        [Fact]
        public void ExportSPOMMSExportsThroughTheContext()
        {
            Run("Export-SPOMMS -Context $ctx -Directory '" + folder + "/out'");
            // Exporting through -Context produces the same file as piping the site.
            Assert.Equal(Departments, File.ReadAllText(folder + "/out/Corporate/Departments.csv"));
        }

        [Fact]
        public void SetSPOMMSFieldBindsTheColumnToTheTermSetAndAnchor()
        {
            // Loads the North term's Id so it can be compared with the AnchorId stored on the
            // field.
            var north = Run("$s = [Microsoft.SharePoint.Client.Taxonomy.TaxonomySession]::GetTaxonomySession($ctx); $t = $s.GetDefaultKeywordsTermStore().Groups.GetByName('Corporate').TermSets.GetByName('Departments').Terms.GetByName('Sales').Terms.GetByName('North'); "
                + "$ctx.Load($t); $ctx.ExecuteQuery(); $ctx.Site | Set-SPOMMSField -Field Department -Group Corporate -TermSet Departments -Anchor 'Sales;North'; $t.Id");
            // Both the site column and the Announcements list's copy of it must be bound.
            foreach (var field in new[] { Site(0)["RootWeb"]["Fields"][1], Site(0)["RootWeb"]["Lists"][1]["Fields"][1] })
            {
                // SspId and TermSetId must equal the seeded values, and AnchorId must equal the Id
                // read above.
                Assert.Equal("0e8f395e-ff58-4d45-9ff7-e331ab728beb 8ed8c9ea-7052-4c1d-a4d7-b9c10bffea6f " + north, field["SspId"] + " " + field["TermSetId"] + " " + field["AnchorId"]);
            }
            Assert.Contains("'Nope' cannot be found", Fails("$ctx.Site | Set-SPOMMSField -Field Department -Group Corporate -TermSet Nope"));
            // Each level of -Anchor is looked up in turn; the missing level is quoted in the
            // error.
            Assert.Contains("'South' cannot be found", Fails("$ctx.Site | Set-SPOMMSField -Field Department -Group Corporate -TermSet Departments -Anchor 'Sales;South'"));
        }

        [Fact]
        public void ImportSPOSearchConfigKeepsTheXmlForTheScope()
        {
            File.WriteAllText(folder + "/s.xml", "<SearchConfigurationSettings />");
            File.WriteAllText(folder + "/bad.xml", "not xml");
            // The scope spsite matches regardless of case, and the XML is stored under SPSite.
            Run("$ctx | Import-SPOSearchConfig -Path '" + folder + "/s.xml' -Scope spsite");
            Assert.Equal("<SearchConfigurationSettings />", (string)State()["SearchConfiguration"]["SPSite"]);
            // Content that is not XML fails the import.
            Assert.Contains("could not be imported", Fails("$ctx | Import-SPOSearchConfig -Path '" + folder + "/bad.xml' -Scope SPWeb"));
            Assert.Contains("Scope must be one of", Fails("$ctx | Import-SPOSearchConfig -Path '" + folder + "/s.xml' -Scope SPSit"));
            // Neither failed import stored anything for SPWeb.
            Assert.Null(State()["SearchConfiguration"]["SPWeb"]);
        }

        [Fact]
        public void NewSPOSiteCreatesASiteCollection()
        {
            // New-SPOSite writes Done. The new site then accepts its owner's sign-in and reports
            // its title and owner.
            Assert.Equal("Done\nNew Site dana@contoso.onmicrosoft.com", Run("New-SPOSite -AdminContext $ctx -Url \"$url/sites/new\" -Template 'STS#0' -Title 'New Site' -Owner dana@contoso.onmicrosoft.com; "
                + "$n = Get-SPOContext \"$url/sites/new\" dana@contoso.onmicrosoft.com pass@word2; $n.Web.Title + ' ' + $n.Site.Owner.LoginName"));
            Assert.Contains("already exists", Fails("New-SPOSite -AdminContext $ctx -Url \"$url/sites/new\" -Template 'STS#0' -Title X -Owner dana@contoso.onmicrosoft.com"));
            // An owner account that does not exist fails the creation.
            Assert.Contains("could not be found", Fails("New-SPOSite -AdminContext $ctx -Url \"$url/sites/n2\" -Template 'STS#0' -Title X -Owner nobody@contoso.onmicrosoft.com"));
        }

        [Fact]
        public void RemoveSPOSiteRemovesAndPurgesTheSiteCollection()
        {
            Assert.Equal("Completed Removal", Run("Remove-SPOSite -AdminContext $ctx -Url \"$url/sites/dev\""));
            // The removed site is also purged, so nothing remains among DeletedSites.
            Assert.Empty(State()["DeletedSites"].AsArray());
            // Connecting to the removed site afterwards gives HTTP 404.
            Assert.Contains("404", Fails("Get-SPOContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2"));
        }
    }
}
