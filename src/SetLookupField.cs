/*
 * Points an existing root-web site column at a list in a subweb, so the column looks up values
 * from one of that list's fields. The web, list and target field are resolved in successive
 * queries, each needing the previous result. The column is then updated and the change is pushed
 * to lists that use it.
 */
using Microsoft.SharePoint.Client;
using System.Linq;
using System.Management.Automation;

namespace SharePointOnlineCmdlets
{
	[Cmdlet(VerbsCommon.Set, "SPOLookupField")]
	public class SetLookupField : Cmdlet
	{
		[Parameter(Mandatory = true)]
		public ClientContext Context { get; set; }

		[Parameter(Mandatory = true)]
		public string Web { get; set; }

		[Parameter(Mandatory = true)]
		public string Field { get; set; }

		[Parameter(Mandatory = true)]
		public string List { get; set; }

		[Parameter(Mandatory = true)]
		public string TargetField { get; set; }

		protected override void ProcessRecord()
		{
			var ctx = Context;

			var lookupfield = ctx.Site.RootWeb.Fields.GetByInternalNameOrTitle(Field);
			var webs = ctx.Site.RootWeb.Webs;

			ctx.Load(webs);
			ctx.ExecuteQuery();

			// The web is matched by exact server-relative URL among the root web's direct subwebs,
			// and First throws if none matches.
			var lookupweb = webs.Where(w => w.ServerRelativeUrl == Web).First();

			ctx.Load(lookupfield);
			ctx.Load(lookupweb);
			ctx.ExecuteQuery();

			var lookuplist = lookupweb.Lists.GetByTitle(List);

			ctx.Load(lookuplist, l => l.ContentTypes, j => j.Id);
			ctx.ExecuteQuery();

			// The target field is looked up by title in the list's first content type.
			var lookuptargetfield = lookuplist.ContentTypes.First().Fields.GetByTitle(TargetField);
			ctx.Load(lookuptargetfield);
			ctx.ExecuteQuery();

			FieldLookup lookup = new FieldLookup(ctx, lookupfield.Path);
			lookup.LookupWebId = lookupweb.Id;
			lookup.LookupList = lookuplist.Id.ToString();
			// The field to show is named by its internal name; TargetField is its title.
			lookup.LookupField = lookuptargetfield.InternalName;
			// Empty, since this column is a primary lookup and not one that depends on another.
			lookup.PrimaryFieldId = "";
			lookup.UpdateAndPushChanges(true);

			ctx.Load(lookup);
			ctx.ExecuteQuery();

			base.ProcessRecord();
		}
	}
}
