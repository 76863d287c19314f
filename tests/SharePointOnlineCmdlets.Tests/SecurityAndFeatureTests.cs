/*
 * Covers web users, groups, site collection admins, permission levels, and web and site features.
 * Each test runs cmdlets against the web or site of $ctx. It checks the joined script output or
 * the stored Groups, RoleAssignments and RoleDefinitions of Site(0). Mobile and Publishing are
 * feature definition Ids shared by the feature tests.
 */
using System.Linq;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class SecurityAndFeatureTests : CmdletTest
    {
        /// <summary>
        /// Prints each web user as LoginName|Title|IsSiteAdmin, joined by commas. It is reused to
        /// compare users before and after a change.
        /// </summary>
        const string Users = "$u = $ctx.Web | Get-SPOWebUsers; ($u | % { \"$($_.LoginName)|$($_.Title)|$($_.IsSiteAdmin)\" }) -join ','";
        const string Mobile = "87294c72-f260-42f3-a41b-981a2ffce37a";
        const string Publishing = "94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb";

        [Fact]
        public void GetSPOWebUsersWritesTheSiteUsers()
        {
            // The seeded web has exactly one user, a site admin.
            Assert.Equal("admin@contoso.onmicrosoft.com|Alex Admin|True", Run(Users));
        }

        [Fact]
        public void NewSPOGroupCreatesTheGroupWithItsPermissionLevel()
        {
            // The new group is appended after the three seeded groups.
            Assert.Equal("Contoso Owners,Contoso Members,Contoso Visitors,Reviewers", Run("$ctx.Web | New-SPOGroup -Name Reviewers -Description r -PermissionLevel Read; $g = $ctx.Web | Get-SPOGroups; ($g | % { $_.Title }) -join ','"));
            // The assignment's JSON is cut at its "Id" property, so only the Member and
            // RoleDefinitions are compared.
            Assert.Equal("{\"Member\":\"Reviewers\",\"RoleDefinitions\":[\"Read\"]", Site(0)["RootWeb"]["RoleAssignments"][0].ToJsonString().Split(",\"Id\"")[0]);
            // The duplicate check ignores case, so "reviewers" clashes with Reviewers.
            Assert.Contains("already in use", Fails("$ctx.Web | New-SPOGroup -Name reviewers"));
            Assert.Contains("'Nope' cannot be found", Fails("$ctx.Web | New-SPOGroup -Name Others -PermissionLevel Nope"));
            // The group Others still exists, as the fifth group, even though its permission level
            // failed.
            Assert.Equal("Others", (string)Site(0)["Groups"][4]["Title"]);
        }

        [Fact]
        public void AddSPOUserToGroupEnsuresTheUserAndAddsIt()
        {
            // The group name matches regardless of case. The account is also ensured as a web
            // user.
            Assert.Equal("dana@contoso.onmicrosoft.com", Run("$ctx.Web | Add-SPOUserToGroup -UserName dana@contoso.onmicrosoft.com -GroupName 'contoso MEMBERS' | Out-Null; "
                + "$g = $ctx.Web.SiteGroups.GetByName('Contoso Members'); $ctx.Load($g.Users); $ctx.ExecuteQuery(); ($g.Users | % { $_.LoginName }) -join ','"));
            // After being added, the account is listed among web users and is not an admin.
            Assert.Contains("dana@contoso.onmicrosoft.com|Dana Diaz|False", Run(Users));
            Assert.Contains("could not be found", Fails("$ctx.Web | Add-SPOUserToGroup -UserName nobody@contoso.onmicrosoft.com -GroupName 'Contoso Members'"));
        }

        [Fact]
        public void AddSPOSiteCollectionAdminMakesTheUserAnAdmin()
        {
            // The new admin is appended last among web users, with IsSiteAdmin True.
            Assert.EndsWith(",eli@contoso.onmicrosoft.com|Eli Editor|True", Run("$ctx.Site | Add-SPOSiteCollectionAdmin -UserOrGroup eli@contoso.onmicrosoft.com; " + Users));
        }

        [Fact]
        public void NewSPOPermissionLevelHasExactlyThePermissions()
        {
            Run("$ctx.Web | New-SPOPermissionLevel -Name Viewer -Description v -Permissions 'ViewListItems;OpenItems;Bogus'");
            // Bogus matches no permission kind. The stored set is the two known kinds followed by
            // EmptyMask.
            Assert.Equal("Viewer:ViewListItems,OpenItems,EmptyMask", Site(0)["RoleDefinitions"].AsArray().Select(r => r["Name"] + ":" + string.Join(",", r["BasePermissions"].AsArray())).Last());
            Assert.Contains("already in use", Fails("$ctx.Web | New-SPOPermissionLevel -Name Viewer -Permissions Open"));
            // With no -Permissions the new level stores an empty permission set.
            Run("$ctx.Web | New-SPOPermissionLevel -Name Nothing");
            Assert.Empty(Site(0)["RoleDefinitions"].AsArray().Last()["BasePermissions"].AsArray());
        }

        [Fact]
        public void WebFeaturesAreInstalledListedAndUninstalled()
        {
            const string list = "; $f = $ctx.Web | Get-SPOWebFeatures; ($f | % { $_.DefinitionId }) -join ','";
            // Install-SPOFeature with -Parent and Install-SPOWebFeature both activate on the web.
            // The listing follows activation order.
            Assert.Equal(Mobile + "," + Publishing, Run("Install-SPOFeature -Parent $ctx.Web -FeatureId " + Mobile + "; $ctx.Web | Install-SPOWebFeature -FeatureId " + Publishing + " -Internal" + list));
            Assert.Equal(Publishing, Run("Uninstall-SPOWebFeature -Web $ctx.Web -FeatureId " + Mobile + list));
            // Activating a feature that is already active fails.
            Assert.Contains("already activated", Fails("$ctx.Web | Install-SPOWebFeature -FeatureId " + Publishing));
            // Deactivating a feature that is not active fails.
            Assert.Contains("not activated", Fails("Uninstall-SPOWebFeature -Web $ctx.Web -FeatureId " + Mobile));
        }

        [Fact]
        public void SiteFeaturesAreInstalledListedAndUninstalled()
        {
            const string list = "; $f = $ctx.Site | Get-SPOSiteFeatures; ($f | % { $_.DefinitionId }) -join ','";
            Assert.Equal(Mobile, Run("$ctx.Site | Install-SPOSiteFeature -FeatureId " + Mobile + list));
            // After uninstalling, the site lists no features, so the join is empty.
            Assert.Equal("", Run("$ctx.Site | Uninstall-SPOSiteFeature -FeatureId " + Mobile + list));
        }

        [Fact]
        public void FeatureIdsMustBeGuidsOfKnownDefinitions()
        {
            // A value that is not a Guid is rejected before any feature is looked up.
            Assert.Contains("Guid", Fails("Install-SPOFeature -Parent $ctx.Web -FeatureId nope"));
            // A well-formed Guid with no known definition fails, even with -Internal.
            Assert.Contains("not installed in this farm", Fails("$ctx.Site | Install-SPOSiteFeature -FeatureId 11111111-2fa8-4f0b-b16d-06b7250180fa -Internal"));
        }
    }
}
