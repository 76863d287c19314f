/*
 * Creates a list on the piped Web from a title, URL, description and template name, linked to a
 * feature when a feature id is given, and writes the new list to the pipeline. The Web's list
 * collection is loaded first, the creation details are built and queued through that collection,
 * and a second round trip creates the list.
 */
using System;
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet("New", "SPOList")]
    public class NewSPOList : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter(Mandatory = true)]
        public string Title { get; set; }

        [Parameter]
        public string Description { get; set; }

        [Parameter(Mandatory = true)]
        public string ListTemplate { get; set; }

        [Parameter(Mandatory = true)]
        public string Url { get; set; }

        [Parameter]
        public string FeatureId { get; set; }

        
        protected override void ProcessRecord()
        {
            var ctx = Web.Context;
            var lists = Web.Lists;
            ctx.Load(lists);
            ctx.ExecuteQuery();
            ListCreationInformation creationInfo;
            // The two branches differ only in TemplateFeatureId, which is set only when FeatureId
            // is non-empty, and Guid.Parse throws a FormatException for a malformed value.
            if (!string.IsNullOrEmpty(FeatureId))
            {
                creationInfo = new ListCreationInformation()
                {
                    Title = Title,
                    Url = Url,
                    Description = Description,
                    TemplateType = SPHelpers.GetListTemplate(this.ListTemplate),
                    TemplateFeatureId = Guid.Parse(this.FeatureId)
                };
            }
            else
            {
                creationInfo  = new ListCreationInformation()
                {
                    Title = Title,
                    Url = Url,
                    Description = Description,
                    TemplateType = SPHelpers.GetListTemplate(this.ListTemplate),
                };
            }


            // Add only queues the creation until ExecuteQuery sends it, and none of the returned
            // list's properties are loaded before it is written out.
            var list = lists.Add(creationInfo);
            ctx.ExecuteQuery();

            WriteObject(list);
        }
    }
}
