/*
 * Creates one view on the piped-in list from a title, semicolon-separated field names, a row
 * limit, an optional CAML query and switches, then writes the list back out. Type defaults to
 * "Html" and Query to an empty string before they are used.
 */
using Microsoft.SharePoint.Client;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPOListView")]
    public class AddSPOListView : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public List List { get; set; }

        [Parameter(Mandatory = true)]
        public string Title { get; set; }

        [Parameter(Mandatory = true)]
        public string Fields { get; set; }

        [Parameter(Mandatory = true)]
        public uint RowLimit { get; set; }

        [Parameter]
        public string Type { get; set; }

        [Parameter]
        public string Query { get; set; }

        [Parameter]
        public SwitchParameter Paged { get; set; }

        [Parameter]
        public SwitchParameter Personal { get; set; }

        [Parameter]
        public SwitchParameter Default { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = List.Context;
            Type = Type ?? "Html";
            Query = Query ?? string.Empty;
            // For example, "Title;Modified" gives two view fields, and an empty segment from a
            // trailing semicolon stays in the array.
            var fields = Fields.Split(';').ToArray();
            ViewType viewType;
            // Type must be a ViewType member name, matched case-sensitively, or a numeric value.
            // If it does not parse, no view is created, and the list is still written out
            // unchanged.
            if (System.Enum.TryParse(Type, out viewType))
            {
                List.Views.Add(new ViewCreationInformation()
                {
                    Paged = Paged.IsPresent,
                    PersonalView = Personal.IsPresent,
                    Query = Query,
                    RowLimit = RowLimit,
                    SetAsDefaultView = Default.IsPresent,
                    Title = Title,
                    ViewFields = fields,
                    ViewTypeKind = viewType
                });
                // The view creation and the list update are only queued here and reach the server
                // together at ExecuteQuery.
                List.Update();
                ctx.Load(List);
                ctx.ExecuteQuery();
            }
            WriteObject(List);
        }
    }
}
