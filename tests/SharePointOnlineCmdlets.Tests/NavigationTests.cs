/*
 * Tests reading and editing the root web's navigation: top bar, quick launch and search nodes.
 * Also covers adding nodes, clearing them, removing them by name at any depth, and the inheritance
 * switches for a child web. Results are compared as Title=Url pairs built by the Titles template,
 * or read from the Navigation section of Site(0).
 */
using System.Linq;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class NavigationTests : CmdletTest
    {
        /// <summary>
        /// {0} takes the switch (empty, -Current or -Search). The doubled braces keep the script
        /// block's braces through string.Format.
        /// </summary>
        const string Titles = "$n = $ctx.Web | Get-SPONavigation{0}; ($n | % {{ $_.Title + '=' + $_.Url }}) -join ','";

        [Fact]
        public void GetSPONavigationWritesTopBarQuickLaunchOrSearch()
        {
            Assert.Equal("Home=/,Projects=/projects", Run(string.Format(Titles, "")));
            Assert.Equal("Documents=/Shared Documents,Recent=/recent", Run(string.Format(Titles, " -Current")));
            Assert.Equal("Everything=/search/Pages/results.aspx,People=/search/Pages/peopleresults.aspx", Run(string.Format(Titles, " -Search")));
        }

        [Fact]
        public void AddSPONavigationItemAppendsTheNode()
        {
            // Add-SPONavigationItem writes the whole node collection, with the new node last.
            Assert.Equal("Documents,Recent,Wiki", Run("$r = $ctx.Web | Get-SPONavigation -Current | Add-SPONavigationItem -Title Wiki -Url /wiki -External; ($r | % { $_.Title }) -join ','"));
            Assert.Equal("Documents=/Shared Documents,Recent=/recent,Wiki=/wiki", Run(string.Format(Titles, " -Current")));
            // -External is stored as IsExternal on the third quick launch node.
            Assert.True((bool)Site(0)["RootWeb"]["Navigation"]["QuickLaunch"][2]["IsExternal"]);
        }

        [Fact]
        public void ClearSPONavigationDeletesEveryNode()
        {
            // Clear-SPONavigation writes the emptied collection, so its Count prints 0.
            Assert.Equal("0", Run("($ctx.Web | Get-SPONavigation | Clear-SPONavigation).Count"));
            // With no top bar nodes left, the join yields an empty string.
            Assert.Equal("", Run(string.Format(Titles, "")));
        }

        [Fact]
        public void RemoveSPONavigationNodesByNameDeletesMatchesAtAnyDepth()
        {
            // Documents, the first node, is matched last, after the final load.
            Run("$ctx.Web | Get-SPONavigation | Remove-SPONavigationNodesByName -Name Archive; $ctx.Web | Get-SPONavigation -Current | Remove-SPONavigationNodesByName -Name Documents");
            var nav = Site(0)["RootWeb"]["Navigation"];
            // Home and Projects stay, each with no children left.
            Assert.Equal("Home:,Projects:", string.Join(",", nav["TopNavigationBar"].AsArray().Select(n => n["Title"] + ":" + string.Join("", n["Children"].AsArray().Select(c => c["Title"])))));
            Assert.Equal("Recent", string.Join(",", nav["QuickLaunch"].AsArray().Select(n => n["Title"])));
        }

        [Fact]
        public void SetSPONavigationInheritsUsesTheParentsTopBar()
        {
            // Set-SPONavigationInherits writes the web. Its Navigation has to be loaded again
            // before UseShared can be read.
            Assert.Equal("Projects True", Run("$w = $ctx.Web | Get-SPOWeb -WebUrl projects | Set-SPONavigationInherits; $ctx.Load($w.Navigation); $ctx.ExecuteQuery(); $w.Title + ' ' + $w.Navigation.UseShared"));
        }

        [Fact]
        public void SetSPOStandardNavigationInheritsOneNavigation()
        {
            // Appended to each script: reads both navigation sources for $w and prints them
            // separated by a space.
            const string load = "; $s = New-Object Microsoft.SharePoint.Client.Publishing.Navigation.WebNavigationSettings($ctx, $w); $ctx.Load($s.GlobalNavigation); $ctx.Load($s.CurrentNavigation); $ctx.ExecuteQuery(); \"$($s.GlobalNavigation.Source) $($s.CurrentNavigation.Source)\"";
            // -Current makes only the current navigation inherit. The global one keeps
            // PortalProvider.
            Assert.Equal("PortalProvider InheritFromParentWeb", Run("$w = $ctx.Web | Get-SPOWeb -WebUrl projects; Set-SPOStandardNavigation -Web $w -Current" + load));
            // Without -Current both navigations inherit from the parent web.
            Assert.Equal("InheritFromParentWeb InheritFromParentWeb", Run("$w = $ctx.Web | Get-SPOWeb -WebUrl projects; Set-SPOStandardNavigation -Web $w" + load));
        }
    }
}
