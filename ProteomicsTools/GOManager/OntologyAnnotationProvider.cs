/*
 * Presents several annotation files as one provider, combined with an optional ontology. GO ID
 * lookups are unioned across files. getAnnotation turns each entry whose ID resolves in the
 * ontology into a term-based annotation, once per ID, and keeps some unresolved entries as they
 * are. Namespace filtering is applied first in the files and again on the resolved terms.
 */
using System;
using System.Collections.Generic;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects.Interfaces;
using ProteomicsTools.TransferObjects;

namespace ProteomicsTools.GOManager
{
    public class OntologyAnnotationProvider : IGeneAnnotationProvider
    {
        #region Member

        private GeneOntology ontology;
        private ManagedGeneAnnotationFile[] annotations;

        #endregion Member

        /// <summary>
        /// Stores the array itself; the second constructor wraps a single file in a one-element
        /// array.
        /// </summary>
        public OntologyAnnotationProvider(GeneOntology ontology, ManagedGeneAnnotationFile[] annotation)
        {
            this.ontology = ontology;
            this.annotations = annotation;
        }

        #region Properties

        public GeneOntology SelectedOntology { get { return this.ontology; } set { ontology = value; } }
        public ManagedGeneAnnotationFile[] AnnotationFiles { get { return this.annotations; } set { annotations = value; } }

        #endregion Properties

        #region CTOR

        public OntologyAnnotationProvider(GeneOntology ontology, ManagedGeneAnnotationFile annotation)
        {
            this.ontology = ontology;
            this.annotations = new ManagedGeneAnnotationFile[] { annotation };
        }

        #endregion CTOR

        #region Methods

        /// <summary>
        /// Union of the GO IDs from every file, so an ID listed in several files appears once.
        /// </summary>
        public HashSet<String> getAllGOIDs(string proteinID)
        {
            HashSet<String> res = new HashSet<string>();
            foreach (ManagedGeneAnnotationFile managedFile in annotations)
            {
                res.UnionWith(managedFile.getAllGOIDs(proteinID));
            }
            return res;
        }

        private List<IGeneAnnotation> getAllEntries(String proteinID, HashSet<GONamespace> filter = null)
        {
            List<IGeneAnnotation> list = new List<IGeneAnnotation>();

            HashSet<GONamespace> myfilter = null;

            // Copies the filter so the caller's set is not changed, and adds GONamespace.none so
            // that entries with no namespace in the file still come through and can be checked
            // against the term's own namespace later.
            if (filter != null)
            {
                myfilter = new HashSet<GONamespace>();
                myfilter.UnionWith(filter);
                myfilter.Add(GONamespace.none);
            }

            foreach (ManagedGeneAnnotationFile managedFile in annotations)
            {
                list.AddRange(managedFile.getAnnotation(proteinID, myfilter));
            }
            return list;
        }

        /// <summary>
        /// A resolved ID inside the filter becomes an OntologyBasedAnnotation, once per ID. Later
        /// entries for the same ID are kept only if NeedsGeneOntology is false. Unresolved entries
        /// are kept only when they have annotation text and a filter is given that contains their
        /// namespace.
        /// </summary>
        public List<IGeneAnnotation> getAnnotation(string proteinID, HashSet<GONamespace> filter = null)
        {
            List<IGeneAnnotation> list = getAllEntries(proteinID, filter);
            List<IGeneAnnotation> returnList = new List<IGeneAnnotation>();
            HashSet<String> ids = new HashSet<string>();

            // The foreach casts each entry to GeneAnnotationEntry, so any other IGeneAnnotation
            // type in the list throws InvalidCastException.
            foreach (ManagedGeneAnnotationFile.GeneAnnotationEntry entry in list)
            {
                GOTerm term = null;

                // With no ontology, term stays null and only the unresolved-entry branch below can
                // add the entry.
                if (ontology != null && (ontology.tryGetTermById(entry.OntologyID, out term)))
                {
                    if (!ids.Contains(entry.OntologyID))
                    {
                        if (filter == null || filter.Contains(term.NameSpace))
                        {
                            returnList.Add(new OntologyBasedAnnotation(entry.Evidence, term));

                            ids.Add(entry.OntologyID);
                            continue;
                        }
                    }
                }

                // With a null filter this branch never matches, so unresolved entries are dropped
                // when no filter is given.
                if (term == null && !string.IsNullOrEmpty(entry.Annotation) &&
                    (filter != null && filter.Contains(entry.Namespace))) // add only namespaces that are selected
                {
                    returnList.Add(entry);
                }
                else if (term != null && (filter == null || filter.Contains(term.NameSpace)))
                {
                    if (!entry.NeedsGeneOntology())
                    {
                        returnList.Add(entry);
                    }
                }

            }
            return returnList;
        }

        public void Flush()
        {
            foreach (ManagedGeneAnnotationFile managedFile in this.annotations)
            {
                managedFile.Flush();
            }
        }

        public GeneOntology getGeneOntology()
        {
            return ontology;
        }

        #endregion Methods
    }
}
