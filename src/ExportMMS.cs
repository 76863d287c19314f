/*
 * Exports every term set in the default keywords term store to CSV files, one per term set, inside
 * a folder per group under Directory. ProcessRecord walks groups, term sets and top-level terms,
 * loading each collection with its own ExecuteQuery. ExportTerm then recurses below each top-level
 * term and appends rows to the same string passed by reference. Each row carries the term's path
 * from Level 1 down in the level columns.
 */
using System;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using System.Xml.Serialization;
using HtmlAgilityPack;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Export, "SPOMMS")]
    public class ExportMMS : Cmdlet
    {
        [ValidateNotNullOrEmpty]
        [Parameter(Position = 0)]
        public ClientContext Context { get; set; }
        [Parameter(Position = 1)]
        [ValidateNotNullOrEmpty]
        public string Directory { get; set; }

        protected override void ProcessRecord()
        {
            string mHeader = "Term Set Name,Term Set Description,LCID,Available for Tagging,Term Description,Level 1 Term,Level 2 Term,Level 3 Term,Level 4 Term,Level 5 Term,Level 6 Term,Level 7 Term";
            ClientContext ctx = Context;
            Microsoft.SharePoint.Client.Taxonomy.TaxonomySession session = Microsoft.SharePoint.Client.Taxonomy.TaxonomySession.GetTaxonomySession(ctx);
            Microsoft.SharePoint.Client.Taxonomy.TermStore termStore = session.GetDefaultKeywordsTermStore();          
            Microsoft.SharePoint.Client.Taxonomy.TermGroupCollection groups = termStore.Groups;
            ctx.Load(termStore);
            ctx.Load(groups);
            // The term store and its groups come back in one round trip. Each group, term set and
            // term below then costs one more, so the number of queries grows with the number of
            // terms.
            ctx.ExecuteQuery();
            foreach (Microsoft.SharePoint.Client.Taxonomy.TermGroup group in groups)
            {
                ctx.Load(group.TermSets);
                ctx.ExecuteQuery();
                foreach (Microsoft.SharePoint.Client.Taxonomy.TermSet termSet in group.TermSets)
                {
                    // The text restarts for each term set, so each file holds only that set's
                    // rows.
                    String mStr = mHeader + "\n";
                    // Only the top-level terms; ExportTerm writes the levels below each one.
                    Microsoft.SharePoint.Client.Taxonomy.TermCollection termc = termSet.Terms;
                    ctx.Load(termc);
                    ctx.ExecuteQuery();

                    foreach (Microsoft.SharePoint.Client.Taxonomy.Term term in termc)
                    {
                        // Each term row repeats the set's name, description and tagging flag, then
                        // puts the term name in Level 1 and leaves the other level columns empty. A
                        // value holding a comma, quote or line break is quoted.
                        mStr += string.Format("{0},{1},,{2},{3},{4},,,,,,,", SPHelpers.CsvValue(termSet.Name), SPHelpers.CsvValue(termSet.Description), termSet.IsAvailableForTagging, SPHelpers.CsvValue(term.Description), SPHelpers.CsvValue(term.Name)) + "\n";
                        ctx.Load(term.Terms);
                        ctx.ExecuteQuery();
                        foreach (var subTerm in term.Terms)
                        {
                            // The parent name is passed already escaped, so the path built by
                            // ExportTerm is made only of escaped values.
                            ExportTerm(ref mStr, subTerm, SPHelpers.CsvValue(term.Name), ref ctx);
                        }

                    }



                    if (!System.IO.Directory.Exists(Directory + "/" + group.Name))
                    {
                        // CreateDirectory also creates any missing parent folders of Directory.
                        System.IO.Directory.CreateDirectory(Directory + "/" + group.Name);
                    }

                    // WriteAllText replaces any existing file at this path.
                    System.IO.File.WriteAllText(Directory + "/" + group.Name + "/" + termSet.Name + ".csv", mStr);

                }
            }


            base.ProcessRecord();
        }

        /// <summary>
        /// Because heritage is passed by value, each sibling starts from its parent's path, while
        /// data accumulates across all calls. Subterm rows leave the set name, set description and
        /// LCID columns empty.
        /// </summary>
        public void ExportTerm(ref string data, Microsoft.SharePoint.Client.Taxonomy.Term subTerm, string heritage, ref ClientContext ctx)
        {
            // For example, a top-level term Fruit with child Apple gives a heritage of
            // "Fruit,Apple", so Apple's row is ",,,True,desc,Fruit,Apple".
            heritage = heritage + "," + SPHelpers.CsvValue(subTerm.Name);
            data += string.Format(",,,{0},{1},{2}", subTerm.IsAvailableForTagging, SPHelpers.CsvValue(subTerm.Description), heritage) + "\n";
       
            ctx.Load(subTerm.Terms);
            // Each level is fetched with its own query before recursing, so the recursion depth
            // equals the depth of the term tree.
            ctx.ExecuteQuery();
            foreach (var subsubTerm in subTerm.Terms)
            {
                ExportTerm(ref data, subsubTerm, heritage, ref ctx);
            }
        }
        
    }
}
