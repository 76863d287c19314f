using Microsoft.SharePoint.Client;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsData.Publish, "SPOFiles")]
	public class PublishSPOFiles : Cmdlet
	{
		/// <summary>
		/// Same parameters as Publish-SPOFile, but FilePath is a server-relative folder: every file in
		/// it is published as Publish-SPOFile does.
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Web Web { get; set; }

		[Parameter(Mandatory = true)]
		public string FilePath { get; set; }

		protected override void ProcessRecord()
		{
			var ctx = (ClientContext)Web.Context;
			var folder = ctx.Web.GetFolderByServerRelativeUrl(FilePath);
			ctx.Load(folder.Files);
			ctx.ExecuteQuery();

			// Each file goes through Publish-SPOFile, so the same .aspx and .master names are skipped.
			foreach (var file in folder.Files)
			{
				new PublishSPOFile { Web = Web, FilePath = file.ServerRelativeUrl }.Invoke<object>().ToList();
			}
		}
	}
}
