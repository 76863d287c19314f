/*
 * Exercises sign-in and the root web's list cmdlets by running PowerShell scripts. Run returns a
 * script's text output, and Fails returns the error message, which is matched by substring. Every
 * script can use $ctx, an open context on the root site, and $url, its address. List changes are
 * checked by listing titles again or by reading stored state through State().
 */
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class ConnectAndListTests : CmdletTest
    {
        [Fact]
        public void GetSPOContextLoadsSiteOwnerAndWeb()
        {
            // $ctx is already signed in, so the first check needs no credentials. The second opens
            // a new context on the dev site with another account and password.
            Assert.Equal("Contoso Home admin@contoso.onmicrosoft.com", Run("$ctx.Web.Title + ' ' + $ctx.Site.Owner.LoginName"));
            Assert.Equal("Developer Site Dana Diaz", Run("$c = Get-SPOContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2; $c.Web.Title + ' ' + $c.Site.Owner.Title"));
        }

        [Fact]
        public void GetSPOContextFailsOnWrongPasswordOrMissingSite()
        {
            Assert.Contains("password is not correct", Fails("Get-SPOContext $url admin@contoso.onmicrosoft.com wrong"));
            // A site URL with nothing behind it gives an HTTP 404 in the message, not a sign-in
            // error.
            Assert.Contains("404", Fails("Get-SPOContext \"$url/sites/none\" admin@contoso.onmicrosoft.com pass@word1"));
        }

        [Fact]
        public void GetSPContextSignsInWithNetworkCredentials()
        {
            Assert.Equal(Url + "/sites/dev", Run("(Get-SPContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2).Url"));
            Assert.Contains("Access denied", Fails("Get-SPContext $url dana@contoso.onmicrosoft.com wrong"));
        }

        [Fact]
        public void GetSPOListsWritesTheWebsLists()
        {
            Assert.Equal("Documents,Announcements", Run("($ctx.Web | Get-SPOLists).Title -join ','"));
        }

        [Fact]
        public void GetSPOListFindsByTitleOrId()
        {
            // The lookup by title matches "documents" to Documents, so title lookup ignores case.
            // The Id found there then feeds the -Id lookup.
            Assert.Equal("Documents", Run("$id = ($ctx.Web | Get-SPOList -Title documents).Id; ($ctx.Web | Get-SPOList -Id $id).Title"));
            Assert.Contains("List 'Nope' does not exist", Fails("$ctx.Web | Get-SPOList -Title Nope"));
            // -Id takes a Guid, so the integer 12 fails on conversion before any list is searched.
            Assert.Contains("Guid", Fails("$ctx.Web | Get-SPOList -Id 12"));
        }

        [Fact]
        public void NewSPOListCreatesOnceAndRemoveSPOListDeletes()
        {
            // Out-Null drops the list that New-SPOList writes, so only the joined titles are
            // output. The new list comes last.
            Assert.Equal("Documents,Announcements,Tasks", Run("$ctx.Web | New-SPOList -Title Tasks -ListTemplate Task -Url lists/tasks | Out-Null; ($ctx.Web | Get-SPOLists).Title -join ','"));
            var list = State()["Sites"][0]["RootWeb"]["Lists"][2];
            // The Task template name is stored as template number 107, and its -Url gains a
            // leading slash.
            Assert.Equal(107, (int)list["BaseTemplate"]);
            Assert.Equal("/lists/tasks", (string)list["ServerRelativeUrl"]);
            // Duplicates are found by title alone: the same title with another template and URL
            // still fails.
            Assert.Contains("already exists", Fails("$ctx.Web | New-SPOList -Title Tasks -ListTemplate 100 -Url x"));
            // The list written by Get-SPOList pipes straight into Remove-SPOList.
            Assert.Equal("Documents,Announcements", Run("$ctx.Web | Get-SPOList -Title Tasks | Remove-SPOList; ($ctx.Web | Get-SPOLists).Title -join ','"));
        }

        [Fact]
        public void GetSPOPermissionKindsNamesEveryKind()
        {
            var kinds = Run("(Get-SPOPermissionKinds) -join ','");
            // Only the two ends of the joined names are asserted, so kinds in the middle are not
            // pinned.
            Assert.StartsWith("EmptyMask,ViewListItems,", kinds);
            Assert.EndsWith("EnumeratePermissions,FullMask", kinds);
        }
    }
}
