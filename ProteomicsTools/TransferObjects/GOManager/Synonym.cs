/*
 * Stores a synonym's text, its scope and an optional custom type that defaults to null; the
 * constructor fixes all three, because the property setters are private.
 */
using System;

namespace ProteomicsTools.TransferObjects.GOManager
{
    public class Synonym
    {
        private String name;
        private GOSynonymScope scope;
        private String customType;

        public Synonym(String name, GOSynonymScope scope, String customType = null)
        {
            this.name = name;
            this.scope = scope;
            this.customType = customType;
        }

        public String Name
        {
            get { return name; }
            private set { name = value; }
        }

        public GOSynonymScope Scope
        {
            get { return scope; }
            private set { scope = value; }
        }

        public String CustomType
        {
            get { return customType; }
            private set { customType = value; }
        }
    }
}
