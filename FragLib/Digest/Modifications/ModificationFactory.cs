/*
 * Builds preset amino acid modifications: carbamidomethyl cysteine as fixed, and oxidized
 * methionine as variable with the default limit of one per peptide; an unlisted value yields null.
 */
namespace FragLib.Digest.Modifications
{
    public class ModificationFactory
    {
        public enum CommonModification { CARBAMIDOMETHYL_CYS, OXYDIZEDMETHIONINE_MET }

        public static AbstractModification getModification(CommonModification modification)
        {
            switch (modification)
            {
                case CommonModification.CARBAMIDOMETHYL_CYS:
                    // DigestOptions.registerModifications assigns ModificationCharacter, replacing
                    // the blank given here.
                    return new AminoAcidModification('C', "[+C2+H3+N+O]", ' ', true);
                case CommonModification.OXYDIZEDMETHIONINE_MET:
                    return new AminoAcidModification('M', "[+O]", ' ', false);
            }
            return null;
        }
    }
}
