/*
 * Downloads a named file from the site's solution gallery into a local folder, which defaults to
 * the current directory, and passes the site down the pipeline.
 */
using Microsoft.SharePoint.Client;
using System.IO;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsCommon.Get, "SPOSolution")]
	public class GetSPOSolution : Cmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Site Site { get; set; }

		[Parameter(Mandatory = true)]
		public string Solution { get; set; }

		[Parameter]
		public string Path { get; set; }

		protected override void ProcessRecord()
		{
			Path = Path ?? ".";

			// Trailing separators are removed so the joined path has a single slash: "out\\"
			// becomes "out", and the file is written to "out/" plus the solution name.
			while (Path.EndsWith("\\"))
			{
				Path = Path.TrimEnd('\\');
			}

			while (Path.EndsWith("/"))
			{
				Path = Path.TrimEnd('/');
			}

			var ctx = (ClientContext)Site.Context;

			var serverurl = Site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/solutions/" + Solution;

			var file = Microsoft.SharePoint.Client.File.OpenBinaryDirect(ctx, serverurl);
			using (var fs = new FileStream(Path + "/" + Solution, FileMode.Create))
			{
				file.Stream.CopyTo(fs);
			}

			WriteObject(Site);
		}
	}
}
