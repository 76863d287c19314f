/*
 * Publishes one file, named by its server-relative URL, as a major version, checking it out first
 * when it is not already checked out.
 */
using Microsoft.SharePoint.Client;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsData.Publish, "SPOFile")]
	public class PublishSPOFile : Cmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Web Web { get; set; }

		[Parameter(Mandatory = true)]
		public string FilePath { get; set; }

		protected override void ProcessRecord()
		{
			var ctx = (ClientContext)Web.Context;
			var file = ctx.Web.GetFileByServerRelativeUrl(FilePath);
			ctx.Load(file);
			ctx.ExecuteQuery();

			// Files whose name contains ".aspx" or ".master" are left unchanged, though the final
			// query still runs.
			if (!file.Name.Contains(".aspx") && !file.Name.Contains(".master"))
			{
				if (file.CheckOutType == CheckOutType.None)
				{
					file.CheckOut();
				}
				file.CheckIn("Published", CheckinType.MajorCheckIn);
				file.Publish("Published");
			}

			ctx.ExecuteQuery();
		}
	}
}
