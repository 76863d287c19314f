using Microsoft.SharePoint.Client;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsData.Publish, "SPOFiles")]
	public class PublishSPOFiles : Cmdlet
	{
		/// <summary>
		/// Same parameters as Publish-SPOFile: a piped Web and a server-relative file path.
		/// </summary>
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Web Web { get; set; }

		[Parameter(Mandatory = true)]
		public string FilePath { get; set; }
	}
}
