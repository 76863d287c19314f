/*
 * Covers web cmdlets on the root web of $ctx: listing and finding child webs, creating and
 * deleting webs, templates, master pages and themes. The seeded root web has one child, Projects,
 * which has its own child, Archive. Checks read the script output or the stored state of Site(0)
 * and Site(1).
 */
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class WebTests : CmdletTest
    {
        [Fact]
        public void GetSPOSubWebsLoadsTheDirectChildren()
        {
            // Only direct children are loaded, so Archive, below Projects, is not listed. The Id
            // is checked only for being set.
            Assert.Equal("Projects " + Url + "/projects /projects True", Run("$w = $ctx.Web | Get-SPOSubWebs; \"$($w.Title) $($w.Url) $($w.ServerRelativeUrl) $($w.Id -ne $null)\""));
        }

        [Fact]
        public void GetSPOWebMatchesTheLastSegmentIgnoringCase()
        {
            // The match ignores case, so PROJECTS finds Projects.
            Assert.Equal("Projects", Run("($ctx.Web | Get-SPOWeb -WebUrl PROJECTS).Title"));
            // Archive is a grandchild, so it is not found from the root. The cmdlet writes $null
            // instead of failing.
            Assert.Equal("True", Run("$null -eq ($ctx.Web | Get-SPOWeb -WebUrl archive)"));
        }

        [Fact]
        public void NewSPOWebCreatesAChildWebOnce()
        {
            // The new web's server-relative URL is -Url under the root, giving /team.
            Assert.Equal("Team /team", Run("$w = $ctx.Web | New-SPOWeb -Title Team -Url team -WebTemplate 'BLOG#0' -Description d; $w.Title + ' ' + $w.ServerRelativeUrl"));
            var web = Site(0)["RootWeb"]["Webs"][1];
            // With no language given, the web is stored with 1033.
            Assert.Equal("BLOG#0 1033", web["WebTemplate"] + " " + web["Language"]);
            Assert.Equal("Projects,Team", Run("($ctx.Web | Get-SPOSubWebs).Title -join ','"));
            // The URL clash check ignores case, so TEAM clashes with team.
            Assert.Contains("already in use", Fails("$ctx.Web | New-SPOWeb -Title Team -Url TEAM -WebTemplate 'STS#0'"));
            // An unknown template name fails creation.
            Assert.Contains("not available", Fails("$ctx.Web | New-SPOWeb -Title X -Url x -WebTemplate 'XX#0'"));
        }

        [Fact]
        public void RemoveSPOWebDeletesOnlyAWebWithoutChildren()
        {
            // A web that still has child webs is refused.
            Assert.Contains("has subsites", Fails("$ctx.Web | Get-SPOWeb -WebUrl projects | Remove-SPOWeb"));
            // Once Archive is removed, Projects has no child webs, so the titles print as empty.
            Assert.Equal("", Run("$p = $ctx.Web | Get-SPOWeb -WebUrl projects; $p | Get-SPOWeb -WebUrl archive | Remove-SPOWeb; ($p | Get-SPOSubWebs).Title"));
        }

        [Fact]
        public void RemoveAllSPOWebsDeletesEveryChildOfTheRootWeb()
        {
            // Projects still has its Archive sub-site, which has to go first.
            Run("$ctx.Web | New-SPOWeb -Title Team -Url team -WebTemplate 'STS#0' | Out-Null; Remove-AllSPOWebs -Context $ctx");
            Assert.Empty(Site(0)["RootWeb"]["Webs"].AsArray());
        }

        [Fact]
        public void GetSPOWebTemplatesListsTheEnglishTemplates()
        {
            // Exactly these three templates are listed, in this order.
            Assert.Equal("STS#0 Team Site,BLOG#0 Blog,BLANKINTERNET#0 Publishing Site", Run("$t = $ctx.Web | Get-SPOWebTemplates; ($t | % { $_.Name + ' ' + $_.Title }) -join ','"));
        }

        [Fact]
        public void SetSPOWebTemplateAppliesTheTemplate()
        {
            // Set-SPOWebTemplate writes the web back, so its title and URL can be read.
            Assert.Equal("Projects /projects", Run("$w = $ctx.Web | Get-SPOWeb -WebUrl projects | Set-SPOWebTemplate -TemplateId 'BLOG#0'; $w.Title + ' ' + $w.ServerRelativeUrl"));
            Assert.Equal("BLOG#0", (string)Site(0)["RootWeb"]["Webs"][0]["WebTemplate"]);
            // An unknown template Id fails.
            Assert.Contains("not available", Fails("$ctx.Web | Set-SPOWebTemplate -TemplateId nope"));
        }

        [Fact]
        public void SetSPOMasterPageSetsTheChosenUrls()
        {
            // Without -System the URL goes to CustomMasterUrl; with -System it goes to MasterUrl.
            // Both a.master and /b.master gain the site's prefix, as in /sites/dev/b.master.
            Assert.Equal("/sites/dev/b.master /sites/dev/a.master", Run("$d = Get-SPOContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2; $d.Web | Set-SPOMasterPage -Url a.master | Out-Null; "
                + "$d.Web | Set-SPOMasterPage -Url /b.master -System | Out-Null; $d.Load($d.Web); $d.ExecuteQuery(); $d.Web.MasterUrl + ' ' + $d.Web.CustomMasterUrl"));
            Run("$ctx.Web | Set-SPOMasterPage -Url c.master -Both | Out-Null");
            // -Both sets both URLs. On the root site the prefix is empty, leaving /c.master.
            Assert.Equal("/c.master /c.master", Site(0)["RootWeb"]["MasterUrl"] + " " + Site(0)["RootWeb"]["CustomMasterUrl"]);
        }

        [Fact]
        public void SetSPOThemeAppliesTheSiteRelativeFiles()
        {
            Run("$ctx.Web | Set-SPOTheme -ColorUrl _catalogs/theme/15/palette001.spcolor -FontUrl /_catalogs/theme/15/fontscheme001.spfont -BackgroundUrl /_catalogs/theme/15/image.jpg | Out-Null");
            var theme = Site(0)["RootWeb"]["Theme"];
            Assert.Equal("/_catalogs/theme/15/palette001.spcolor /_catalogs/theme/15/fontscheme001.spfont /_catalogs/theme/15/image.jpg",
                theme["ColorPaletteUrl"] + " " + theme["FontSchemeUrl"] + " " + theme["BackgroundImageUrl"]);
            // A theme file that does not exist reports File Not Found.
            Assert.Contains("File Not Found", Fails("$ctx.Web | Set-SPOTheme -ColorUrl /_catalogs/theme/15/none.spcolor"));
            // Each piped web of a site below the root gets the same path, not the site's prefix twice.
            Run("$d = Get-SPOContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2; [Microsoft.SharePoint.Client.File]::SaveBinaryDirect($d, '/sites/dev/_catalogs/theme/15/p.spcolor', [IO.MemoryStream]::new([byte[]](1)), $true); "
                + "$d.Web, $d.Web | Set-SPOTheme -ColorUrl _catalogs/theme/15/p.spcolor | Out-Null");
            // The site prefix appears exactly once in the stored path.
            Assert.Equal("/sites/dev/_catalogs/theme/15/p.spcolor", (string)Site(1)["RootWeb"]["Theme"]["ColorPaletteUrl"]);
        }
    }
}
