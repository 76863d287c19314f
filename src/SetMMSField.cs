/*
 * Turns an existing site column on the Site's root web into a managed metadata field bound to a
 * term set in the default keyword term store, optionally anchored at one term. The field, store,
 * term group and term set are queued to load together, and any anchor term is resolved next. Once
 * these loads have run, their ids are copied onto a TaxonomyField wrapper around the same field,
 * which is then updated and pushed out.
 */
using System;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;

namespace SharePointOnlineCmdlets
{
    [Cmdlet("Set", "SPOMMSField")]
    public class SetMMSField : Cmdlet
    {
        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site { get; set; }

        [Parameter(Mandatory = true)]
        public string Field { get; set; }

        [Parameter(Mandatory = true)]
        public string Group { get; set; }

        [Parameter(Mandatory = true)]
        public string TermSet { get; set; }

        [Parameter]
        public string Anchor { get; set; }

        protected override void ProcessRecord()
        {
            var ctx = Site.Context;
            var session = TaxonomySession.GetTaxonomySession(ctx);
            var store = session.GetDefaultKeywordsTermStore();
            var field = Site.RootWeb.Fields.GetByInternalNameOrTitle(Field);
            var termGroup = store.Groups.GetByName(Group);
            var termSet = termGroup.TermSets.GetByName(TermSet);
            ctx.Load(field);
            ctx.Load(store);
            ctx.Load(termGroup);
            ctx.Load(termSet);

            Term anchorTerm = null;
            if (!string.IsNullOrEmpty(this.Anchor))
            {
                // A semicolon-separated Anchor names a path down the term tree. For example,
                // "A;B;C" finds A in the term set, then B under A, then C under B, and the last
                // term becomes the anchor.
                if (this.Anchor.Contains(";"))
                {
                    var terms = this.Anchor.Split(';');

                    anchorTerm = termSet.Terms.GetByName(terms[0]);
                    ctx.Load(anchorTerm);
                    ctx.ExecuteQuery();

                    foreach( var termName in terms.Skip(1))
                    {
                        anchorTerm = anchorTerm.Terms.GetByName(termName);
                        ctx.Load(anchorTerm);
                        ctx.ExecuteQuery();
                    }
                }
                else
                {
                    anchorTerm = termSet.Terms.GetByName(this.Anchor);
                    ctx.Load(anchorTerm);
                }
            }
            // Runs every query still queued, including the single-name anchor lookup, so the Id
            // values read below are populated.
            ctx.ExecuteQuery();

            // The field's object path lets the same server field be treated as a TaxonomyField, so
            // its taxonomy properties can be set.
            var managedField = new TaxonomyField(ctx, field.Path);
            managedField.SspId = store.Id;
            managedField.TermSetId = termSet.Id;
            managedField.TargetTemplate = string.Empty;
            if (anchorTerm != null)
            {
                managedField.AnchorId = anchorTerm.Id;
            }
            managedField.UpdateAndPushChanges(true);
            ctx.Load(managedField);
            ctx.ExecuteQuery();

            base.ProcessRecord();
        }
    }
}
