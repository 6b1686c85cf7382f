/*
 * Holds one ontology term: its id, its descriptive fields and typed edges to parent and child
 * terms. The edges are Relation objects, and getParents and getChildren filter them by an exact
 * match on the type string; the named helpers at the end just fix that string. GeneOntology fills
 * the lists through the add methods and adds each edge at both ends.
 * countNeighboursUpToDistanceK_IsA walks only is_a edges, breadth-first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.TransferObjects.GOManager
{
    public class GOTerm
    {
        private String id;
        /// <summary>
        /// The collections start empty, so a term with no entries returns an empty collection
        /// rather than null.
        /// </summary>
        private List<String> secondaryIds = new List<string>();
        private List<Synonym> synonyms = new List<Synonym>();
        private List<Relation> parents = new List<Relation>();
        private List<Relation> children = new List<Relation>();
        private Dictionary<String, List<String>> dbxRefs = new Dictionary<string, List<string>>();
        private List<String> subsets = new List<string>();
        private Dictionary<String, List<String>> otherAttributes = new Dictionary<string, List<string>>();

        public GOTerm(String id)
        {
            this.id = id;
        }

        public String Id
        {
            get { return id; }   
        }

        public String Name { get; set; }

        public GONamespace NameSpace { get; set; }

        public Definition Def { get; set; }

        public bool IsObsolete { get; set; }

        /// <summary>
        /// Returns the live dictionary, so attributes are added by changing it directly.
        /// </summary>
        public Dictionary<string, List<string>> OtherAttributes
        {
            get { return otherAttributes; }
        }

        /// <summary>
        /// The live list of every child edge of any type; getChildren returns a filtered copy
        /// instead.
        /// </summary>
        public List<Relation> Children
        {
            get { return children; }
        }
        
        public void addParent(Relation rel)
        {
            parents.Add(rel);
        }

        public void addChild(Relation rel)
        {
            children.Add(rel);
        }

        public void addSecondaryId(String id)
        {
            secondaryIds.Add(id);
        }

        public void addSynonym(Synonym synonym)
        {
            synonyms.Add(synonym);
        }

        public void addSubset(String subset)
        {
            subsets.Add(subset);
        }

        /// <summary>
        /// Exact, case-sensitive match on the type string; the result is a new list, so changing it
        /// does not alter the term.
        /// </summary>
        public List<Relation> getParents(string relType)
        {
            return parents.Where<Relation>((rel) => rel.getRelationType() == relType).ToList<Relation>();
        }

        public List<Relation> getChildren(string relType)
        {
            return children.Where<Relation>((rel) => rel.getRelationType() == relType).ToList<Relation>();
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by the caller show up in the term.
        /// </summary>
        public List<String> getSecondaryIds()
        {
            return this.secondaryIds;
        }

        public List<Synonym> getSynonyms()
        {
            return this.synonyms;
        }

        public List<string> getSubsets()
        {
            return this.subsets;
        }

        public Dictionary<String, List<String>> DbxRefs
        {
            get
            {
                return dbxRefs;
            }
            private set
            {
                this.dbxRefs = value;
            }
        }

        /// <summary>
        /// Adds is_a ancestors and is_a descendants within k steps. Example: with one parent, one
        /// grandparent and two children, k = 1 gives 1 + 2 = 3 and k = 2 gives 2 + 2 = 4.
        /// </summary>
        public int countNeighboursUpToDistanceK_IsA(int k)
        {
            return countAncestorsUpToDistanceK_IsA(k, true) + countAncestorsUpToDistanceK_IsA(k, false);
        }

        /// <summary>
        /// Breadth-first search from this term, where each queue entry carries its distance. Terms
        /// at distance k are recorded but not expanded, so nothing farther than k steps is counted.
        /// </summary>
        private int countAncestorsUpToDistanceK_IsA(int k, bool isParents)
        {
            Queue<Pair<GOTerm, int>> Q = new Queue<Pair<GOTerm, int>>();
            HashSet<GOTerm> visited = new HashSet<GOTerm>();
            Q.Enqueue(new Pair<GOTerm, int>(this, 0));
            while (Q.Count > 0)
            {
                Pair<GOTerm, int> nextPair = Q.Dequeue();
                // A term can be queued more than once before it is dequeued, but the set records
                // it only once.
                visited.Add(nextPair.First);
                if (nextPair is Pair<GOTerm, int> && nextPair.Second < k)
                {
                    foreach (Relation rel in isParents ? nextPair.First.getParents_IsA() : nextPair.First.getChildren_IsA())
                    {
                        GOTerm t = rel.getTerm();

                        if (!visited.Contains(t))
                        {
                            Q.Enqueue(new Pair<GOTerm, int>(t, nextPair.Second + 1));
                        }
                    }
                }
            }
            // Subtracts the starting term, which is always in the set; k = 0 therefore yields 0.
            return visited.Count - 1;
        }

        public override string ToString()
        {
            // The name and definition lines appear only when they are set; the namespace line is
            // always written.
            return "id: " + id + "\n"
                + (this.Name != null ? "name: " + Name + "\n" : "")
                + "namespace: " + NameSpace + "\n"
                + (this.Def != null ? "Definition: " + Def.ToString() + "\n" : "");
        }

        public List<Relation> getParents_IsA()
        {
            return getParents("is_a");
        }

        public List<Relation> getChildren_IsA()
        {
            return getChildren("is_a");
        }

        public List<Relation> getParents_PartOf()
        {
            return getParents("part_of");
        }

        public List<Relation> getChildren_PartOf()
        {
            return getChildren("part_of");
        }

        public List<Relation> getParents_HasPart()
        {
            return getParents("has_part");
        }

        public List<Relation> getChildren_HasPart()
        {
            return getChildren("has_part");
        }

        public List<Relation> getParents_Regulates()
        {
            return getParents("regulates");
        }

        public List<Relation> getChildren_Regulates()
        {
            return getChildren("regulates");
        }

        public List<Relation> getParents_PositivelyRegulates()
        {
            return getParents("positively_regulates");
        }

        public List<Relation> getChildren_PositivelyRegulates()
        {
            return getChildren("positively_regulates");
        }

        public List<Relation> getParents_NegativelyRegulates()
        {
            return getParents("negatively_regulates");
        }

        public List<Relation> getChildren_NegativelyRegulates()
        {
            return getChildren("negatively_regulates");
        }
    }
}
