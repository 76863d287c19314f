/*
 * Defines PowerShell cmdlets that work on SharePoint Online through the client object model: one
 * sets a single field on the list item behind a file, and the others add, remove or list features
 * on a web or site collection. Each cmdlet does its work in ProcessRecord, so it runs once for
 * each pipeline input. Changes are queued on the object's ClientContext and reach the server only
 * when ExecuteQuery is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Linq.Expressions;

namespace SharePointOnlineCmdlets
{
    /// <summary>
    /// Writes the new value inside a checkout and check-in, so the change becomes a major version
    /// whose comment records the field, old value, new value and local time.
    /// </summary>
    [Cmdlet(VerbsCommon.Set, "SPOListItemField")]
    public class SetSPOListItemField : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public ClientContext Context
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FieldName
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FieldValue
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string ItemServerRelativeUrl
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            ClientContext ctx = Context;
            // GetFileByServerRelativeUrl resolves the file only when the query runs, so a wrong
            // URL fails at the next ExecuteQuery, before any checkout.
            File f = ctx.Web.GetFileByServerRelativeUrl(ItemServerRelativeUrl);
            ctx.Load(f);
            ctx.ExecuteQuery();
            // Any existing checkout stops the cmdlet, including one held by the current user.
            if (f.CheckOutType != CheckOutType.None)
            {
                throw new Exception("Could not modify fields, list item is checked out by another user");
            }
            // The checkout is sent on its own and sits outside the try block, so a failed checkout
            // is not undone by the catch below.
            f.CheckOut();
            ctx.ExecuteQuery();
            try
            {
                // The item's fields must be loaded before the indexer can read the old value used
                // in the check-in comment.
                ctx.Load(f.ListItemAllFields);
                ctx.ExecuteQuery();
                var oldValue = f.ListItemAllFields[FieldName];
                f.ListItemAllFields[FieldName] = FieldValue;
                f.ListItemAllFields.Update();
                // Formatted with the current culture, so the comment's date text depends on the
                // machine running the cmdlet.
                var time = DateTime.Now.ToString();
            
            
                // The check-in is queued with the field update, so one ExecuteQuery sends both.
                f.CheckIn("updated" + FieldName + " from " + oldValue + " to " + FieldValue + " on " + time, CheckinType.MajorCheckIn);
                ctx.ExecuteQuery();
            }
            catch
            {
                // A misspelled field or a refused value must not leave the file checked out.
                f.UndoCheckOut();
                ctx.ExecuteQuery();
                throw;
            }
            base.ProcessRecord();
        }
    }


    [Cmdlet("Install", "SPOWebFeature")]
    public class InstallSPOWebFeature : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Web Web
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FeatureId
        {
            get;
            set;
        }
        [Parameter]
        public SwitchParameter Internal
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            var ctx = Web.Context;
            // The Internal switch selects the None definition scope; without it the feature is
            // added with the Site scope.
            var defscope = Internal.IsPresent ? FeatureDefinitionScope.None : FeatureDefinitionScope.Site;
            // new Guid throws a FormatException on a malformed id before anything is queued; the
            // false argument leaves force off.
            Web.Features.Add(new Guid(FeatureId), false, defscope);
            // Queued together with the feature add, so both go in the single ExecuteQuery that
            // follows.
            Web.Update();
            ctx.ExecuteQuery();
        }
    }

    [Cmdlet("Uninstall", "SPOWebFeature")]
    public class UnintallSPOFeature : Cmdlet
    {
        [Parameter(Mandatory = true)]
        public Web Web
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FeatureId
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            var ctx = Web.Context;
            // Removes by id with force off; the Web here is not bound from the pipeline, unlike
            // the install cmdlet.
            Web.Features.Remove(new Guid(FeatureId), false);
            Web.Update();
            ctx.ExecuteQuery();
        }
    }

    [Cmdlet("Install", "SPOSiteFeature")]
    public class InstallSPOSiteFeature : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FeatureId
        {
            get;
            set;
        }
        [Parameter]
        public SwitchParameter Internal
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            var ctx = Site.Context;
            var defscope = Internal.IsPresent ? FeatureDefinitionScope.None : FeatureDefinitionScope.Site;
            // Site collections have no Update call here; the add alone is sent by ExecuteQuery.
            Site.Features.Add(new Guid(FeatureId), false, defscope);
            ctx.ExecuteQuery();
                
        }
    }

    [Cmdlet("Uninstall", "SPOSiteFeature")]
    public class UninstallSPOSiteFeature : Cmdlet
    {
        [Parameter(Mandatory = true,ValueFromPipeline=true)]
        public Site Site
        {
            get;
            set;
        }
        [Parameter(Mandatory = true)]
        public string FeatureId
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            var ctx = Site.Context;
            Site.Features.Remove(new Guid(FeatureId), false);
            ctx.ExecuteQuery();

        }
    }

    [Cmdlet("Get", "SPOSiteFeatures")]
    public class GetSPOSiteFeatures : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site
        {
            get;
            set;
        }
        protected override void ProcessRecord()
        {
            var ctx = Site.Context;
            // The feature collection is empty on the client until it is loaded and the query has
            // run.
            ctx.Load(Site.Features);
            ctx.ExecuteQuery();
            // Written as one collection object, not enumerated, so the pipeline receives a single
            // item.
            WriteObject(Site.Features);

        }
    }
}
