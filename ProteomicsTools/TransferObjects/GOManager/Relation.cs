/*
 * A typed edge to one term; a child's edge points to its parent, and the parent's edge points back
 * to the child.
 */
namespace ProteomicsTools.TransferObjects.GOManager
{
    public class Relation
    {
        private GOTerm outTerm;
        private string relType;

        public Relation(GOTerm term, string relType)
        {
            outTerm = term;
            this.relType = relType;
        }

        public GOTerm getTerm()
        {
            return outTerm;
        }

        public string getRelationType()
        {
            return relType;
        }
    }
}
