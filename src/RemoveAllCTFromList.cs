/*
 * Removes content types from a SharePoint list as a cmdlet. It finds the list by Title under the
 * Parent web and requires content types to be enabled on it. It then loads the list's content
 * types and deletes each one named in ContentType. The deletions and the list update go to the
 * server together in the last ExecuteQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsCommon.Remove, "SPOListCTs")]
    public class RemoveAllCTFromList : Cmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 0)]
        public Web Parent { get; set; }
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 1)]
        public String Title { get; set; }
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 2)]
        public String ContentType { get; set; }

        protected override void ProcessRecord()
        {
            ClientRuntimeContext Context = Parent.Context;
            ListCollection mLists = Parent.Lists;
            Context.Load(mLists);
                        
            Context.ExecuteQuery();

            List lst = mLists.GetByTitle(Title);
            if (lst == null)
            {
                throw new Exception("No list with the name of " + Title + " was found!");
            }

            Context.Load(lst);
            Context.ExecuteQuery();
            if (!lst.ContentTypesEnabled)
            {
                throw new Exception("Content Types are not enabled on this list");
            }

            // Names are split on ';' only and are not trimmed, so "Item; Document" looks for "
            // Document" with its leading space. Names are also matched case-sensitively.
            String[] cts = ContentType.Split(';');
            ContentTypeCollection mCTs = lst.ContentTypes;
            Context.Load(mCTs);
            Context.ExecuteQuery();
            ContentType mCT = null;
            foreach (String ct in cts)
            {
                // SingleOrDefault throws when two content types share the name. A name that is not
                // found throws before the last ExecuteQuery, so no deletion queued here is
                // executed by this call.
                mCT = mCTs.Where(x => x.Name == ct).SingleOrDefault();
                if (mCT == null)
                {
                    throw new Exception("No content type with the name of " + ct + " was found on " + Title + "!");
                }
                mCT.DeleteObject();
            }
            lst.Update();
            Context.ExecuteQuery();
            this.WriteObject("Content Types removed from " + Title);

            base.ProcessRecord();
        }
    }
}
