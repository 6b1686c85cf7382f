/*
 * Wraps a GO term and an evidence code as an annotation whose text, namespace and ID are read from
 * the term. Equality and hashing are based on the GO ID.
 */
using ProteomicsTools.TransferObjects;
using System;
using ProteomicsTools.TransferObjects.GOManager;
using ProteomicsTools.TransferObjects.Defines;
using ProteomicsTools.TransferObjects.Interfaces;

namespace ProteomicsTools.GOManager
{
    public class OntologyBasedAnnotation : IGeneAnnotation
    {
        #region Member

        private byte evidence;
        private GOTerm term;

        public OntologyBasedAnnotation(GOEvidence evidence, GOTerm term)
        {
            this.term = term;

            // Evidence is stored as a byte and cast back to GOEvidence when read.
            this.evidence = (byte)evidence;
        }

        #endregion Member

        #region Properties

        public string Annotation { get { return this.term.Name; } }

        #endregion

        #region Methods

        /// <summary>
        /// Hashing on the term ID makes annotations for the same GO term collide in hash sets,
        /// matching Equals when both sides have an ID.
        /// </summary>
        public override int GetHashCode()
        {
            return this.OntologyID.GetHashCode();
        }

        /// <summary>
        /// Compares against any IGeneAnnotation: by OntologyID when the other side has one,
        /// otherwise by annotation text.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is IGeneAnnotation)
            {
                IGeneAnnotation anno = (IGeneAnnotation)obj;

                if (anno.OntologyID != null)
                {
                    return this.OntologyID.Equals(anno.OntologyID);
                }
                else
                {
                    // This fallback compares the term name with the other annotation's text.
                    return this.Annotation.Equals(anno.Annotation);
                }

            }
            return false;
        }
        #endregion Methods

        public GOEvidence Evidence { get { return (GOEvidence)this.evidence; } }
        public GOTerm getGOTerm() { return this.term; }
        public GONamespace Namespace { get { return this.term.NameSpace; } }
        public string OntologyID { get { return this.term.Id; } }

    }
}
