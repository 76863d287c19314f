/*
 * Deletes one view from the piped-in list, chosen by GUID when Id is given and by title otherwise.
 * It then updates and reloads the list and writes it out.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "SPOListView")]
    public class RemoveSPOListView : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public List List { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string Title { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = List.Context;
            View view;
            // Id takes precedence when both are given, and Guid.Parse throws on text that is not a
            // GUID.
            if (!string.IsNullOrEmpty(Id))
            {
                view = List.Views.GetById(Guid.Parse(Id));
            }
            else
            {
                view = List.Views.GetByTitle(Title);
            }
            // The view is fetched before DeleteObject, so a view that cannot be found fails here
            // and nothing is deleted.
            ctx.Load(view);
            ctx.ExecuteQuery();
            view.DeleteObject();
            List.Update();
            ctx.Load(List);
            ctx.ExecuteQuery();
            WriteObject(List);
        }
    }
}
