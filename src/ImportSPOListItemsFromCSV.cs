/*
 * Reads a CSV file whose first line names the list fields and adds one list item for each later
 * line. Each item is saved with its own query. Values are split on every comma, with no quote
 * handling.
 */
using System.IO;
using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Import, "SPOListItemsFromCSV")]
    public class ImportSPOListItemsFromCSV : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string List { get; set; }

        [Parameter(Mandatory = true)]
        public string File { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = (ClientContext)Web.Context;
            var list = Web.Lists.GetByTitle(List);
            ctx.Load(list);
            ctx.ExecuteQuery();
            // An empty file makes lines[0] throw, and a file with only a header adds no items.
            var lines = System.IO.File.ReadAllLines(File);
            var fields = lines[0].Split(',');
            for (var i = 1; i < lines.Length; i++)
            {
                var item = list.AddItem(new ListItemCreationInformation());
                // StringSplitOptions.None keeps empty values so that columns stay aligned with the
                // header. A row with fewer values than fields throws at values[fIndex], and extra
                // values are ignored.
                var values = lines[i].Split(new char[] { ',' }, System.StringSplitOptions.None);
                int fIndex = 0;
                foreach (var field in fields)
                {
                    // Semicolons become newlines, so "a;b" is stored as "a" and "b" on two lines.
                    item[field] = values[fIndex].Replace(";", "\n");
                    fIndex++;
                }
                item.Update();
                // Each row is saved in its own round trip, so a failure stops the import with
                // earlier rows already saved.
                ctx.ExecuteQuery();
            }
            base.ProcessRecord();
        }
    }
}
