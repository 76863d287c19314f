/*
 * Loads one list from the piped Web, looked up either by Id or by Title, and writes that list to
 * the pipeline.
 */
using System;
using System.Management.Automation;
using Microsoft.SharePoint.Client;


namespace SharePointOnlineCmdlets
{
    [Cmdlet("Get", "SPOList")]
    public class GetSPOList : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web { get; set; }

        [Parameter]
        public string Id { get; set; }

        [Parameter]
        public string Title { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = Web.Context;
            // A non-empty Id takes precedence over Title, and Guid.Parse throws a FormatException
            // when Id is not a valid GUID.
            var list = string.IsNullOrEmpty(this.Id) ? Web.Lists.GetByTitle(Title) : Web.Lists.GetById(Guid.Parse(this.Id));
            ctx.Load(list);
            ctx.ExecuteQuery();

            WriteObject(list);
        }
    }
}
