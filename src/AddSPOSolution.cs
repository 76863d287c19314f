/*
 * Uploads a local file into the site's solution gallery, replacing any file of the same name, then
 * reloads the site and passes it down the pipeline.
 */
using Microsoft.SharePoint.Client;
using System.IO;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsCommon.Add, "SPOSolution")]
	public class AddSPOSolution : Cmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Site Site { get; set; }

		[Parameter(Mandatory = true)]
		public string FilePath { get; set; }

		protected override void ProcessRecord()
		{
			var ctx = (ClientContext)Site.Context;

			// Only the local file name is kept: site "/sites/a/" with "C:\pkg\x.wsp" gives
			// "/sites/a/_catalogs/solutions/x.wsp".
			var serverurl = Site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/solutions/" + Path.GetFileName(FilePath);

			using (var fs = new FileStream(FilePath, FileMode.Open))
			{
				Microsoft.SharePoint.Client.File.SaveBinaryDirect(ctx, serverurl, fs, true);
			}

			ctx.Load(Site);
			ctx.ExecuteQuery();

			WriteObject(Site);
		}
	}
}
