/*
 * Installs a design package from a file already in the site's solution gallery, applies it to the
 * site, and writes the package info to the pipeline.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsLifecycle.Install, "SPODesignPackage")]
	public class InstallSPODesignPackage : Cmdlet
	{
		[Parameter(Mandatory = true, ValueFromPipeline = true)]
		public Site Site { get; set; }

		[Parameter(Mandatory = true)]
		public string FileName { get; set; }

		[Parameter(Mandatory = true)]
		public string PackageName { get; set; }

		protected override void ProcessRecord()
		{
			var serverurl = Site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/solutions/" + FileName;

			var info = new DesignPackageInfo();
			info.PackageName = PackageName;

			DesignPackage.Install(Site.Context, Site, info, serverurl);
			Site.Context.ExecuteQuery();

			// Apply is queued only after the install request has run, so the two steps reach the
			// server in that order.
			DesignPackage.Apply(Site.Context, Site, info);
			Site.Context.ExecuteQuery();

			WriteObject(info);
		}
	}
}
