/*
 * Installs and applies a solution file from the parent web's solutions gallery as a design package
 * on the site collection, then writes the package info to the pipeline. ProcessRecord finds the
 * file by name among the gallery's files, passes its server-relative URL to Install, and reuses
 * the same package info for Apply.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPDesignPackage")]
    public class AddSPDesignPackage : Cmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 0)]
        public Web Parent { get; set; }
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 1)]
        public String FileName { get; set; }
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 2)]
        public String PackageName { get; set; }

        protected override void ProcessRecord()
        {

            ClientRuntimeContext Context = Parent.Context;
            // The cast throws InvalidCastException unless the web was loaded through a
            // ClientContext.
            ClientContext ctx = (ClientContext)Context;
            Site mSite = ctx.Site;

            Folder mLib = Parent.GetFolderByServerRelativeUrl("_catalogs/solutions");

            // Only the folder's Files collection is fetched, and the name lookup below runs in
            // memory over it.
            ctx.Load(mLib, x => x.Files);
            ctx.ExecuteQuery();

            FileCollection mFiles = mLib.Files;

            // The match uses string equality, so it is case-sensitive. SingleOrDefault gives null
            // when nothing matches and throws if more than one file matches.
            File mFile = mFiles.Where(x => x.Name == FileName).SingleOrDefault();
            if (mFile == null)
            {
                throw new Exception("No solution with the name of " + FileName + " was found!");
            }
            ctx.Load(mFile);
            ctx.ExecuteQuery();

            String mFilePath = mFile.ServerRelativeUrl;

            DesignPackageInfo info = new DesignPackageInfo();

            info.PackageName = PackageName;

            Console.WriteLine("Installing Design Package...");
            DesignPackage.Install(Context, mSite, info, mFilePath);
            // Install is sent in its own round trip before Apply is queued, so the package is on
            // the server before it is applied.
            Context.ExecuteQuery();
            Console.WriteLine("Applying Design Package...");
            DesignPackage.Apply(Context, mSite, info);
            Context.ExecuteQuery();
            Console.WriteLine("Design Package Installed!");
            this.WriteObject(info);

            base.ProcessRecord();
        }
    }
}
