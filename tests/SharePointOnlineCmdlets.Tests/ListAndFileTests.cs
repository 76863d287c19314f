/*
 * Covers cmdlets that change lists, their views and content types, import CSV rows, edit and
 * publish files, and retarget lookup columns. Most tests pipe the Documents or Announcements list
 * of the root web into one cmdlet. They then read Site(0), the stored state of the first site
 * collection, to see what was saved. CSV input is written to temporary files before the script
 * runs.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace SharePointOnlineCmdlets.Tests
{
    public class ListAndFileTests : CmdletTest
    {
        /// <summary>
        /// Script prefix that binds $l to the Documents list. It is joined in front of each view
        /// script.
        /// </summary>
        const string Docs = "$l = $ctx.Web | Get-SPOList -Title Documents; ";

        [Fact]
        public void AddSPOListViewAddsTheViewAndMakesItDefault()
        {
            // Add-SPOListView writes the list it was given, not the new view, so the printed title
            // is the list's.
            Assert.Equal("Documents", Run(Docs + "($l | Add-SPOListView -Title Mine -Fields 'Title;Created' -RowLimit 30 -Query '<Where/>' -Paged -Default).Title"));
            var views = Site(0)["RootWeb"]["Lists"][0]["Views"].AsArray();
            // -Default moves the default flag off the seeded first view and onto the new one.
            Assert.False((bool)views[0]["DefaultView"]);
            var v = views[1];
            // 'Title;Created' is split on the semicolon into two view fields. With no -Type the
            // view is stored as Html, and it is not personal.
            Assert.Equal("Mine Title,Created 30 Html <Where/> True False True",
                $"{v["Title"]} {string.Join(",", v["ViewFields"].AsArray())} {v["RowLimit"]} {v["ViewType"]} {v["ViewQuery"]} {(bool)v["Paged"]} {(bool)v["PersonalView"]} {(bool)v["DefaultView"]}");
        }

        [Fact]
        public void AddSPOListViewWithUnknownTypeAddsNothingButWritesTheList()
        {
            Assert.Equal("Documents", Run(Docs + "($l | Add-SPOListView -Title Mine -Fields Title -RowLimit 5 -Type Nope).Title"));
            // An unknown -Type creates no view, yet raises no error and still writes the list.
            Assert.Single(Site(0)["RootWeb"]["Lists"][0]["Views"].AsArray());
        }

        [Fact]
        public void RemoveSPOListViewDeletesByTitleOrId()
        {
            // Id of the list's only seeded view, so that view can be removed by Id.
            var id = (string)Site(0)["RootWeb"]["Lists"][0]["Views"][0]["Id"];
            Assert.Contains("does not exist", Fails(Docs + "$l | Remove-SPOListView -Title Nope"));
            // Remove-SPOListView passes the list on, so a second removal chains after it. Both the
            // seeded view and Mine are deleted.
            Run(Docs + "$l | Add-SPOListView -Title Mine -Fields Title -RowLimit 5 | Out-Null; $l | Remove-SPOListView -Id " + id + " | Remove-SPOListView -Title Mine | Out-Null");
            Assert.Empty(Site(0)["RootWeb"]["Lists"][0]["Views"].AsArray());
        }

        [Fact]
        public void AddSPOListCTEnablesAndAddsMatchingTypes()
        {
            Run("$ctx.Web | Add-SPOListCT -Title Announcements -ContentType 'Announcement;Item;Nothing' | Out-Null");
            var list = Site(0)["RootWeb"]["Lists"][1];
            Assert.True((bool)list["ContentTypesEnabled"]);
            // 'Nothing' matches no content type and is skipped without error. The list gets
            // content types enabled along the way.
            Assert.Equal("Announcement,Item", string.Join(",", list["ContentTypes"].AsArray().Select(c => (string)c["Name"])));
        }

        [Fact]
        public void RemoveSPOListCTsDeletesOnlyWhereEnabled()
        {
            // On success the cmdlet writes this message, not the list.
            Assert.Equal("Content Types removed from Documents", Run("Remove-SPOListCTs -Parent $ctx.Web -Title Documents -ContentType 'Document;Folder'"));
            Assert.Empty(Site(0)["RootWeb"]["Lists"][0]["ContentTypes"].AsArray());
            // Announcements has content types disabled, so this exact message comes back as the
            // error.
            Assert.Equal("Content Types are not enabled on this list", Fails("Remove-SPOListCTs -Parent $ctx.Web -Title Announcements -ContentType Item"));
        }

        [Fact]
        public void ImportSPOListItemsFromCSVAddsARowEachUntilAShortRow()
        {
            var csv = Path.GetTempFileName();
            // Row "Three" has one field under a two-column header, so reading its Body runs past
            // the row. "a;b" is stored with a newline in place of the semicolon.
            File.WriteAllText(csv, "Title,Body\nOne,a;b\nTwo,c\nThree\nFour,d");
            // The short row's item, never updated, must not be saved by the context's next request.
            Assert.Contains("outside the bounds", Run("try { $ctx.Web | Import-SPOListItemsFromCSV -List Announcements -File '" + csv + "' } catch { $_ }; $ctx.ExecuteQuery()"));
            var items = Site(0)["RootWeb"]["Lists"][1]["Items"].AsArray();
            // Only the two rows before the short row are saved. Row Four, after it, is never
            // reached.
            Assert.Equal("One:a\nb,Two:c", string.Join(",", items.Select(i => i["Title"] + ":" + i["Body"])));
            // A piped subweb's own list takes the rows, though the context is the parent site's.
            File.WriteAllText(csv, "Title\nP1");
            Run("$ctx.Web | Get-SPOWeb -WebUrl projects | Import-SPOListItemsFromCSV -List 'Project Catalog' -File '" + csv + "'");
            // Project Catalog belongs to the projects web, the first child of the root web.
            Assert.Equal("P1", (string)Site(0)["RootWeb"]["Webs"][0]["Lists"][0]["Items"][0]["Title"]);
        }

        [Fact]
        public void SetSPOListItemFieldChecksOutSetsAndChecksIn()
        {
            // The field is set between a check-out and a major check-in. The check-in comment
            // names the old and new value.
            Run("$ctx | Set-SPOListItemField -ItemServerRelativeUrl '/Shared Documents/Report.docx' -FieldName Status -FieldValue Final");
            var file = Site(0)["Files"][0];
            Assert.Equal("None", (string)file["CheckOutType"]);
            Assert.Equal("MajorCheckIn", (string)file["CheckInType"]);
            Assert.StartsWith("updatedStatus from Draft to Final on ", (string)file["CheckInComment"]);
            Assert.Equal("Final", (string)file["ListItemAllFields"]["Status"]);
            Assert.Equal("Could not modify fields, list item is checked out by another user",
                Fails("$ctx | Set-SPOListItemField -ItemServerRelativeUrl '/Shared Documents/Locked.docx' -FieldName Status -FieldValue Final"));
            // The misspelled field name appears in quotes in the error.
            Assert.Contains("'Statu'", Fails("$ctx | Set-SPOListItemField -ItemServerRelativeUrl '/Shared Documents/Report.docx' -FieldName Statu -FieldValue Draft"));
            // The failed attempt does not leave the file checked out.
            Assert.Equal("None", (string)Site(0)["Files"][0]["CheckOutType"]);
        }

        [Fact]
        public void PublishSPOFilePublishesAllButPages()
        {
            Run("$ctx.Web | Publish-SPOFile -FilePath /Pages/Logo.png; $ctx.Web | Publish-SPOFile -FilePath /Pages/Home.aspx");
            var files = Site(0)["Files"];
            // The image file is published with a major check-in and is not checked out afterwards.
            Assert.Equal("Published MajorCheckIn None", files[3]["Level"] + " " + files[3]["CheckInType"] + " " + files[3]["CheckOutType"]);
            // Home.aspx gets no Level at all, so the page is skipped.
            Assert.Null(files[2]["Level"]);
        }

        [Fact]
        public void PublishSPOFilesPublishesEveryFileOfTheFolder()
        {
            Run("$ctx.Web | Publish-SPOFiles -FilePath /Pages");
            // Of the three stored files after the first two, only the middle one ends with a
            // Level.
            Assert.Equal(",Published,", string.Join(",", Site(0)["Files"].AsArray().Skip(2).Take(3).Select(f => (string)f["Level"])));
        }

        [Fact]
        public void SetSPOLookupFieldPointsTheColumnAtTheList()
        {
            // Repoints the Project column at the Project Code column of the list in the /projects
            // web.
            Run("Set-SPOLookupField -Context $ctx -Web /projects -Field Project -List 'Project Catalog' -TargetField 'Project Code'");
            var web = Site(0)["RootWeb"];
            var list = web["Webs"][0]["Lists"][0];
            // Both the root web's site column and the Announcements list's copy of it must be
            // updated.
            foreach (var field in new[] { web["Fields"][0], web["Lists"][1]["Fields"][0] })
            {
                // LookupField is stored as the internal name ProjectCode, with no space.
                // PrimaryFieldId stays empty, as the trailing bar checks.
                Assert.Equal((string)web["Webs"][0]["Id"] + list["Id"] + "ProjectCode|",
                    (string)field["LookupWebId"] + field["LookupList"] + field["LookupField"] + "|" + field["PrimaryFieldId"]);
            }
            // An unknown web path fails with a "no elements" message, since a first-match search
            // finds nothing.
            Assert.Contains("no elements", Fails("Set-SPOLookupField -Context $ctx -Web /nothere -Field Project -List 'Project Catalog' -TargetField Title"));
        }
    }
}
