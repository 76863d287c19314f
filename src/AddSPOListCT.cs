/*
 * Adds existing site content types, named in a semicolon-separated string, to a list found by
 * title, and turns on content-type support for that list. The web's lists and available content
 * types are loaded first so that names can be matched in memory. The list is then loaded, and all
 * additions plus the flag change are sent in one final query before the list is written to the
 * pipeline.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPOListCT")]
    public class AddSPOListCT : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Title { get; set; }

        [Parameter(Mandatory = true)]
        public string ContentType { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = Web.Context;
            var lists = Web.Lists;
            var cts = Web.AvailableContentTypes;
            ctx.Load(lists);
            ctx.Load(cts);
            ctx.ExecuteQuery();
            var list = lists.GetByTitle(Title);
            if (list == null)
            {
                throw new Exception("No list with the name of " + Title + " was found!");
            }
            ctx.Load(list);
            ctx.ExecuteQuery();
            // For example, "Document;Item" becomes two names, and each is looked up on its own.
            var cTypes = ContentType.Split(';');
            list.ContentTypesEnabled = true;
            foreach (var ctype in cTypes)
            {
                // A name that matches no available content type is skipped silently, while
                // SingleOrDefault throws if two available types share that name.
                var ct = cts.SingleOrDefault(x => x.Name == ctype);
                if (ct != null)
                {
                    list.ContentTypes.AddExistingContentType(ct);
                }
            }
            list.Update();
            ctx.ExecuteQuery();
            WriteObject(list);
        }
    }
}
