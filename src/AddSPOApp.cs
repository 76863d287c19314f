/*
 * Uploads a local file into the AppCatalog folder of the site at AppCatalogUrl, on the same host
 * as the piped-in context, using that context's credentials. It opens a second ClientContext on
 * that site and loads the folder to learn its server-relative URL. It then streams the file there
 * under its own file name.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Add, "SPOApp")]
    public class AddSPOApp : PSCmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(ValueFromPipeline = true)]
        public ClientContext Context { get; set; }

        [ValidateNotNullOrEmpty]
        [Parameter]
        public string AppCatalogUrl { get; set; }

        [Parameter]
        [ValidateNotNullOrEmpty]
        public string FilePath { get; set; }
        
        protected override void ProcessRecord()
        {
            // Scheme, host and port alone, whichever site or web the context was opened on.
            string hostUrl = new Uri(Context.Url).GetLeftPart(UriPartial.Authority);

            using (ClientContext ctx = new ClientContext(hostUrl + AppCatalogUrl))
            {
                ctx.Credentials = Context.Credentials;
                // The timeout is 3,600,000 ms, which is one hour.
                ctx.RequestTimeout = 3600000;

                Folder subFolder = ctx.Site.RootWeb.GetFolderByServerRelativeUrl("AppCatalog");
                ctx.Load(subFolder);
                // The folder must be loaded and executed before its ServerRelativeUrl can be read
                // below.
                ctx.ExecuteQuery();

                String dest = subFolder.ServerRelativeUrl + "/" + System.IO.Path.GetFileName(FilePath);
                using (System.IO.FileStream fs = new System.IO.FileStream(FilePath, System.IO.FileMode.Open))
                {
                    // The final true overwrites any existing file at dest.
                    File.SaveBinaryDirect(ctx, dest, fs, true);
                }
            }
        }
    }
}
