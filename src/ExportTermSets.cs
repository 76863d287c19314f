/*
 * Exports every term set in the default keywords term store to CSV files, one file per set, in a
 * folder per term group under the given directory. ProcessRecord walks groups, then term sets,
 * then top-level terms, and hands each child term to the recursive ExportTerm. ExportTerm extends
 * the comma-joined path of ancestor names as it goes down. Each collection is loaded with its own
 * ExecuteQuery round trip before it is enumerated. IsInsideDirectory checks each target path
 * before anything is written.
 */
using System;
using Microsoft.SharePoint.Client.Taxonomy;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using System.IO;

namespace SharePointOnlineCmdlets
{
    [Cmdlet(VerbsData.Export, "SPOTermSets")]
    public class ExportTermSets : Cmdlet
    {
        private Site site;

        [Parameter(Mandatory = true, ValueFromPipeline = true)]
        public Site Site
        { get { return site; } set { site = value; } }

        private String directory;

        [Parameter(Mandatory = true)]
        public String Directory
        { get { return directory; } set { directory = value; } }

        protected override void ProcessRecord()
        {
            // Written once at the top of every term set's file; rows below follow these twelve
            // columns.
            string header = "Term Set Name,Term Set Description,LCID,Available for Tagging,Term Description,Level 1 Term,Level 2 Term,Level 3 Term,Level 4 Term,Level 5 Term,Level 6 Term,Level 7 Term";
            ClientContext ctx = (ClientContext)Site.Context;
            TaxonomySession session = TaxonomySession.GetTaxonomySession(ctx);
            TermStore termStore = session.GetDefaultKeywordsTermStore();
            TermGroupCollection groups = termStore.Groups;
            ctx.Load(termStore);
            ctx.Load(groups);
            // The groups must be loaded before they can be enumerated, so this round trip comes
            // before the loop.
            ctx.ExecuteQuery();

            foreach (TermGroup group in groups)
            {
                ctx.Load(group.TermSets);
                ctx.ExecuteQuery();


                foreach (TermSet termSet in group.TermSets)
                {
                    // Each term set starts a fresh CSV string, so every file holds only its own
                    // set.
                    string csv = header + "\n";
                    // Only the top-level terms; ExportTerm writes the levels below each one.
                    TermCollection terms = termSet.Terms;
                    ctx.Load(terms);
                    ctx.ExecuteQuery();


                    foreach (Term term in terms)
                    {
                        // A top-level term gets a row with the set name, set description, an
                        // empty LCID, tagging flag, term description, and its name under Level 1.
                        // A value holding a comma, quote or line break is quoted.
                        csv += String.Format("{0},{1},,{2},{3},{4},,,,,,,",
                                                    SPHelpers.CsvValue(termSet.Name),
                                                    SPHelpers.CsvValue(termSet.Description),
                                                    termSet.IsAvailableForTagging,
                                                    SPHelpers.CsvValue(term.Description),
                                                    SPHelpers.CsvValue(term.Name)) + "\n";

                        // Child terms are loaded per term, costing one server round trip for each
                        // term in the tree.
                        ctx.Load(term.Terms);
                        ctx.ExecuteQuery();

                        foreach (Term subTerm in term.Terms)
                        {
                            ExportTerm(ref csv, subTerm, SPHelpers.CsvValue(term.Name), ref ctx);
                        }
                    }

                    // Group and set names come from the term store, so a name such as "..\x" could
                    // point outside Directory.
                    string groupDirectory = Directory + "/" + group.Name;
                    string filePath = groupDirectory + "/" + termSet.Name + ".csv";
                    if (!IsInsideDirectory(Directory, groupDirectory) || !IsInsideDirectory(Directory, filePath))
                    {
                        WriteWarning(String.Format("Skipping term set '{0}' in group '{1}': its path leaves the export directory.", termSet.Name, group.Name));
                        continue;
                    }

                    if (!System.IO.Directory.Exists(groupDirectory))
                        System.IO.Directory.CreateDirectory(groupDirectory);
                    System.IO.File.WriteAllText(filePath, csv);
                }
            }
            
            // Runs only after every group has been exported for this piped Site.
            base.ProcessRecord();
        }

        /// <summary>
        /// Both paths are made absolute and end with one separator before comparing, so "C:\out"
        /// does not count "C:\output\a" as inside: "C:\output\" does not start with "C:\out\". The
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(baseDirectory + "/").TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Appends one row for subTerm and recurses into its children depth-first, so each term's
        /// descendants follow it directly in the file. The row leaves the set name, set description
        /// and LCID empty, then holds tagging flag, description and the full ancestor path.
        /// </summary>
        public void ExportTerm(ref string data, Term subTerm, string heritage, ref ClientContext ctx)
        {
            // heritage already holds the CSV-escaped ancestor names; with Level 1 "A" and this
            // term "B" it becomes "A,B", filling the Level 1 and Level 2 columns.
            heritage = heritage + ","+SPHelpers.CsvValue(subTerm.Name);
            data += String.Format(",,,{0},{1},{2}",
                                                subTerm.IsAvailableForTagging,
                                                SPHelpers.CsvValue(subTerm.Description),
                                                heritage) + "\n";
                        
            ctx.Load(subTerm.Terms);
            ctx.ExecuteQuery();

            foreach (Term crt in subTerm.Terms)
            {
                ExportTerm(ref data, crt, heritage, ref ctx);
            }
        }


    }
}
