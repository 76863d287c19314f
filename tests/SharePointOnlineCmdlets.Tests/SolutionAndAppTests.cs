/*
 * Covers solution packages in the dev site's gallery, design packages, app catalog uploads and
 * installs, and content type publishing from the hub site. Upload writes a small package file into
 * a temporary folder and returns a script prefix that signs in to dev and uploads it. Each test
 * appends the next steps to that prefix. Status reads the first gallery file of Site(1) to follow
 * activation. Site(2) is the hub and Site(3) the app catalog site.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class SolutionAndAppTests : CmdletTest
    {
        /// <summary>
        /// Prefix that opens $d, a context on the dev site under a second account.
        /// </summary>
        const string Dev = "$d = Get-SPOContext \"$url/sites/dev\" dana@contoso.onmicrosoft.com pass@word2; ";
        /// <summary>
        /// Prefix that opens $h, a context on the content type hub site.
        /// </summary>
        const string Hub = "$h = Get-SPOContext \"$url/sites/contenttypehub\" admin@contoso.onmicrosoft.com pass@word1; ";
        const string Client = "c1a0e7b2-3d4f-4a5b-8c6d-7e8f9a0b1c2d";
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory().FullName;

        string Upload(string name)
        {
            // The text "package <name>" lets a downloaded copy be compared against the upload.
            File.WriteAllText(Path.Combine(folder, name), "package " + name);
            // Out-Null leaves the steps chained after the upload as the only output.
            return Dev + "$d.Site | Add-SPOSolution -FilePath '" + Path.Combine(folder, name) + "' | Out-Null; ";
        }

        string Status()
        {
            var file = Site(1)["Files"][0];
            // For example "Activated Activate" right after installing.
            return file["Status"] + " " + file["LastOperation"];
        }

        [Fact]
        public void AddSPOSolutionUploadsIntoTheGallery()
        {
            // Replace swaps Out-Null for a projection, so the ServerRelativeUrl of what
            // Add-SPOSolution writes is printed: /sites/dev.
            Assert.Equal("/sites/dev", Run(Upload("a.wsp").Replace("| Out-Null; ", "| % { $_.ServerRelativeUrl }")));
            var file = Site(1)["Files"][0];
            // The file lands under _catalogs/solutions and gets a list item with a positive Id.
            Assert.Equal("/sites/dev/_catalogs/solutions/a.wsp True", file["ServerRelativeUrl"] + " " + ((int)file["ListItemAllFields"]["Id"] > 0));
        }

        [Fact]
        public void GetSPOSolutionsWritesTheGalleryFiles()
        {
            // Gallery files are written in upload order.
            Assert.Equal("a.wsp,b.wsp", Run(Upload("a.wsp") + Upload("b.wsp") + "$s = $d.Site | Get-SPOSolutions; ($s | % { $_.Name }) -join ','"));
        }

        [Fact]
        public void GetSPOSolutionSavesTheSameBytes()
        {
            Directory.CreateDirectory(folder + "/out");
            // -Path ends with a slash, and the solution's file name is appended to it.
            Run(Upload("a.wsp") + "$d.Site | Get-SPOSolution -Solution a.wsp -Path '" + folder + "/out/' | Out-Null");
            Assert.Equal("package a.wsp", File.ReadAllText(folder + "/out/a.wsp"));
            // A solution missing from the gallery reports File Not Found.
            Assert.Contains("File Not Found", Fails(Dev + "$d.Site | Get-SPOSolution -Solution none.wsp -Path '" + folder + "'"));
        }

        [Fact]
        public void RemoveSPOSolutionDeletesTheFile()
        {
            Run(Upload("a.wsp") + "$d.Site | Remove-SPOSolution -Solution a.wsp | Out-Null");
            Assert.Empty(Site(1)["Files"].AsArray());
            // A second removal of the same file fails.
            Assert.Contains("File Not Found", Fails(Dev + "$d.Site | Remove-SPOSolution -Solution a.wsp"));
        }

        [Fact]
        public void SolutionsAreActivatedUpgradedAndDeactivatedThroughTheirPage()
        {
            Run(Upload("a.wsp") + "$d.Site | Install-SPOSolution -Solution a.wsp | Out-Null");
            Assert.Equal("Activated Activate", Status());
            // Once activated, the solution's page offers no Activate link, so a second install
            // fails.
            Assert.Contains("offers no Activate link", Fails(Dev + "$d.Site | Install-SPOSolution -Solution a.wsp"));
            Run(Dev + "$d.Site | Update-SPOSolution -Solution a.wsp | Out-Null");
            // Upgrading keeps the solution Activated and records Upgrade as the last operation.
            Assert.Equal("Activated Upgrade", Status());
            Run(Dev + "$d.Site | Uninstall-SPOSolution -Solution a.wsp | Out-Null");
            Assert.Equal("Deactivated Deactivate", Status());
        }

        [Fact]
        public void DesignPackagesAreInstalledAndApplied()
        {
            // Installing a design package also applies it to the site.
            Assert.Equal("One", Run(Upload("d.wsp") + "($d.Site | Install-SPODesignPackage -FileName d.wsp -PackageName One).PackageName"));
            Assert.Equal("One", (string)Site(1)["AppliedDesignPackage"]);
            // Adding a second package through the web applies it, replacing One.
            Assert.Equal("Two", Run(Dev + "(Add-SPDesignPackage -Parent $d.Web -FileName d.wsp -PackageName Two).PackageName"));
            // Both packages point at the same gallery file, and Two is the one applied.
            Assert.Equal("One:/sites/dev/_catalogs/solutions/d.wsp,Two:/sites/dev/_catalogs/solutions/d.wsp Two",
                string.Join(",", Site(1)["DesignPackages"].AsArray().Select(p => p["PackageName"] + ":" + p["FileUrl"])) + " " + Site(1)["AppliedDesignPackage"]);
            Assert.Contains("File Not Found", Fails(Dev + "$d.Site | Install-SPODesignPackage -FileName none.wsp -PackageName X"));
        }

        [Fact]
        public void AppsAreAddedToTheCatalogAndInstalled()
        {
            File.WriteAllText(folder + "/t.app", "app");
            Run("$ctx | Add-SPOApp -AppCatalogUrl /sites/apps -FilePath '" + folder + "/t.app'");
            var package = Site(3)["Files"][0];
            // ContentTag is the file's own Id in braces followed by ",1".
            Assert.Equal("/sites/apps/AppCatalog/t.app {" + package["Id"] + "},1", package["ServerRelativeUrl"] + " " + package["ContentTag"]);
            Run("$ctx.Web | Install-SPOApp -AppCatalogUrl /sites/apps -ClientId " + Client + " -AppPackage t.app");
            // The app on the root web records the package's Id as AppId, along with the given
            // client Id.
            Assert.Equal(package["Id"] + " " + Client, Site(0)["RootWeb"]["Apps"][0]["AppId"] + " " + Site(0)["RootWeb"]["Apps"][0]["ClientId"]);
            // A web below a site collection other than the root gets the app on its own page.
            Run("$d = Get-SPOContext \"$url/sites/dev\" admin@contoso.onmicrosoft.com pass@word1; $d.Web | New-SPOWeb -Title Sub -Url sub -WebTemplate 'STS#0' | Out-Null; "
                + "(Get-SPOContext \"$url/sites/dev/sub\" admin@contoso.onmicrosoft.com pass@word1).Web | Install-SPOApp -AppCatalogUrl /sites/apps -ClientId " + Client + " -AppPackage t.app");
            // The app is recorded on the first child web of the dev site's root web.
            Assert.Equal((string)package["Id"], (string)Site(1)["RootWeb"]["Webs"][0]["Apps"][0]["AppId"]);
            // A client Id that does not match the package gives HTTP 400.
            Assert.Contains("400", Fails("$ctx.Web | Install-SPOApp -AppCatalogUrl /sites/apps -ClientId 00000000-3d4f-4a5b-8c6d-7e8f9a0b1c2d -AppPackage t.app"));
            // A package missing from the catalog reports File Not Found.
            Assert.Contains("File Not Found", Fails("$ctx.Web | Install-SPOApp -AppCatalogUrl /sites/apps -ClientId " + Client + " -AppPackage none.app"));
        }

        [Fact]
        public void ContentTypesArePublishedRepublishedAndUnpublished()
        {
            Run(Hub + "$h.Site | Publish-SPOContentType -ContentTypeId 0x0100A1B2C3D4E5F60718293A4B5C6D7E8F90 | Out-Null");
            // Publishing stores the action "publish" and sets Published to true.
            Assert.Equal("publish true", Site(2)["ContentTypes"][0]["PublishAction"] + " " + Site(2)["ContentTypes"][0]["Published"]);
            // Publish-SPOContentType writes the site on, so the unpublish of a second type chains
            // after it.
            Run(Hub + "$h.Site | Publish-SPOContentType -ContentTypeId 0x0100A1B2C3D4E5F60718293A4B5C6D7E8F90 -Republish | Unpublish-SPOContentType -ContentTypeId 0x0100B2C3D4E5F60718293A4B5C6D7E8F90A1 | Out-Null");
            Assert.Equal("republish true,unpublish false", string.Join(",", Site(2)["ContentTypes"].AsArray().Select(t => t["PublishAction"] + " " + t["Published"])));
            // An unknown content type Id gives HTTP 404.
            Assert.Contains("404", Fails(Hub + "$h.Site | Unpublish-SPOContentType -ContentTypeId 0x0199"));
        }
    }
}
