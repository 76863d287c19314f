using System;
using System.Management.Automation;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SharePointOnlineCmdlets
{
    /// <summary>
    /// This class applies a theme to a SharePoint site or SubWeb
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SPOTheme")]
    public class SetSPOTheme : PSCmdlet
    {
        private Web _webToUpdate;
        private string _ColorUrl;
        private string _FontUrl;
        private string _BackgroundUrl;
        private bool _StoreRoot;

        /// <summary>
        /// Parameter for user to specify web object to apply a theme
        /// </summary>
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get { return _webToUpdate; }
            set { _webToUpdate = value; }
        }

        /// <summary>
        /// Parameter for user to provide a URL that points to a color palette file
        /// </summary>
        [Parameter(Mandatory = true)]
        public string ColorUrl
        {
            get { return _ColorUrl; }
            set { _ColorUrl = value; }
        }

        /// <summary>
        /// Parameter for user to provide a URL that points to a font file
        /// </summary>
        [Parameter]
        public string FontUrl
        {
            get { return _FontUrl; }
            set { _FontUrl = value; }
        }

        /// <summary>
        /// Parameter for user to provide a URL that points to a background image
        /// </summary>
        [Parameter]
        public string BackgroundUrl
        {
            get { return _BackgroundUrl; }
            set { _BackgroundUrl = value; }
        }

        /// <summary>
        /// Parameter for user to specify if changes are being saved to the root web
        /// </summary>
        [Parameter]
        public bool StoreRoot
        {
            get { return _StoreRoot; }
            set { _StoreRoot = value; }
        }

        /// <summary>
        /// This method implements the actions to modify theme file handling
        /// </summary>
        protected override void ProcessRecord()
        {
            // Client Object Model properties are unset until loaded and executed, so the site
            // collection's ServerRelativeUrl is fetched first; every theme path is resolved
            // against it.
            ClientContext ctx = (ClientContext)Web.Context;
            ctx.Load(ctx.Site, site => site.ServerRelativeUrl);
            ctx.ExecuteQuery();

            // TrimStart function remove leading '/' to avoid duplication. The joined paths are kept
            // apart from the parameters, so each piped web starts again from the given paths.
            string colorUrl = ctx.Site.ServerRelativeUrl.TrimEnd('/') + '/' + ColorUrl.TrimStart('/');
            string fontUrl = FontUrl;
            string backgroundUrl = BackgroundUrl;

            // Font and background are optional; null is passed through unchanged so ApplyTheme
            // receives no path for them. An empty string is not null and would become the bare
            // site root plus '/'.
            if (FontUrl != null)
            {
                fontUrl = ctx.Site.ServerRelativeUrl.TrimEnd('/') + '/' + FontUrl.TrimStart('/');
            }

            if (BackgroundUrl != null)
            {
                backgroundUrl = ctx.Site.ServerRelativeUrl.TrimEnd('/') + '/' + BackgroundUrl.TrimStart('/');

            }

            // Paths are joined as root without trailing '/' plus one '/' plus path without leading
            // '/', e.g. "/sites/a/" and "/_catalogs/x.spcolor" give
            // "/sites/a/_catalogs/x.spcolor".
            Web.ApplyTheme(colorUrl, fontUrl, backgroundUrl, StoreRoot);
            // ApplyTheme and Update are only queued; nothing reaches the server until ExecuteQuery
            // runs, and a server failure surfaces there as an exception.
            Web.Update();
            Web.Context.ExecuteQuery();
            WriteObject(Web);
        }
    }
}
