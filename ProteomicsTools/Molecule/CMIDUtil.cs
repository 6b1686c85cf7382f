/*
 * Rewrites peptide sequence strings: it cuts N- or C-terminal fragments, derives rearranged
 * variants, and strips or edits residues. Mutate, Scramble and Invert split the CMID with
 * CanonicalLinearPolyPeptide.identifyParts. Each keeps the first part and the last two parts in
 * place, reorders only the parts in between, and joins everything back into one string. Mutate and
 * Scramble rebuild from a fresh split on each attempt and retry until the result differs from the
 * input, throwing InvalidOperationException after six identical results. Invert throws at once if
 * reversal changes nothing. SubstituteLastAA and getNewAA work on single characters instead of
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELVOTROEnums;
using FragLib.TransferObjects;
using EnvironmentVariables;
using ProteomicsUtil;

namespace ProteomicsTools.Molecule
{
    public class CMIDUtil
    {
        /// <summary>
        /// Chance that RandomAAReplace performs a substitution at all, tested as NextDouble() &lt;=
        /// 0.5.
        /// </summary>
        private static readonly double REPLACEMENT_PROBABILITY = 0.5;
        private static char[] AAs = new char[] { 'A', 'R', 'N', 'D', 'C', 'E', 'Q', 'G', 'H', 'K', 'M', 'F', 'P', 'S', 'T', 'W', 'Y', 'V', 'I', 'L' };

        /// <summary>
        /// Keeps nr residues, from the start for a, b and c ions and from the end for all others.
        /// Null or empty input gives an empty string, and nr at or above the length returns the
        /// input unchanged.
        /// </summary>
        public static string FragmentSequence(string strippedSequence, IonTypes type, int nr)
        {
            if (string.IsNullOrEmpty(strippedSequence))
            {
                return "";
            }
            char[] result = new char[nr];
            if (nr < strippedSequence.Length)
            {
                char[] dummy = strippedSequence.ToCharArray();
                if (type == IonTypes.a || type == IonTypes.b || type == IonTypes.c)
                {
                    // BlockCopy counts bytes and a char takes two, so offsets and lengths are
                    // doubled. For "PEPTIDE" with nr 3, the copy takes the first 6 bytes, giving
                    // "PEP"; C-terminal ions start at byte 8 and give "IDE".
                    System.Buffer.BlockCopy(dummy, 0, result, 0, 2 * nr);
                }
                else
                {
                    System.Buffer.BlockCopy(dummy, 2 * (dummy.Length - nr), result, 0, 2 * nr);
                }
                return new string(result);
            }
            else
            {
                return strippedSequence;
            }
        }

        /// <summary>
        /// Swaps random pairs of the middle parts, at least two swaps per attempt. Without a given
        /// Random, the generator is seeded from CMID.GetHashCode(). All attempts of one call then
        /// share one stream of draws, and repeated calls with the same CMID in one process draw the
        /// same numbers.
        /// </summary>
        public static string Mutate(string CMID, System.Random rand = null)
        {
            string result = "";
            int safetyCounter = 0;
            Random nRand = rand ?? new Random(CMID.GetHashCode());
            do
            {
                result = "";
                // The split is redone on every attempt because the previous attempt swapped
                // entries of the list in place.
                List<string> parts = CanonicalLinearPolyPeptide.identifyParts(CMID);
                result += parts[0]; // N-terminal
                parts.RemoveAt(0);
                string cterm = parts[parts.Count - 2] + parts[parts.Count - 1];
                parts.RemoveAt(parts.Count - 1); // remove cterm OH
                parts.RemoveAt(parts.Count - 1); // remove cterm O
                // maxMut is half the middle count, rounded down. Next(maxMut) + 1 gives 1 to
                // maxMut, which is then raised to at least 2. With 9 middle parts, maxMut is 4 and
                // 2 to 4 swaps happen; with 1 middle part, Next(0) returns 0 and the count is 2.
                int maxMut = parts.Count / 2;
                int specImax = System.Math.Max(2, nRand.Next(maxMut) + 1);
                for (int i = 0; i < specImax; i++)
                {
                    int safetyCnt = 0;
                    int first = 0;
                    int second = 0;
                    // Up to five random index pairs are drawn, looking for two positions holding
                    // different strings. If none is found, the last pair drawn is swapped anyway,
                    // which may leave the list unchanged.
                    do
                    {
                        first = nRand.Next(parts.Count);
                        second = nRand.Next(parts.Count);
                        safetyCnt++;
                        //Only allow mutation of different entries
                        if (first != second && !parts[first].Equals(parts[second]))
                            break;
                    }
                    while (safetyCnt < 5);
                    swapEntries(parts, first, second);
                }
                for (int i = 0; i < parts.Count; i++)
                {
                    result += parts[i];
                }
                result += cterm;
                safetyCounter++;
                // Checked after building, so a sixth result equal to the input throws; any
                // differing result ends the loop.
                if (safetyCounter > 5) throw new System.InvalidOperationException("Selected Sequence \"" + CMID + "\" can not be mutated");
            } while (CMID.Equals(result));
            return result;
        }

        /// <summary>
        /// With probability REPLACEMENT_PROBABILITY, picks a part of length one and replaces it
        /// with BLOSUM62.getRandomSubstitution of its character. If six draws all hit longer parts,
        /// it returns without change.
        /// </summary>
        private static void RandomAAReplace(List<string> parts, Random rand)
        {
            if (rand.NextDouble() <= REPLACEMENT_PROBABILITY)
            {
                int safety = 0;
                int subIndex;
                do
                {
                    if (safety > 5)
                    {
                        return;
                    }
                    subIndex = rand.Next(parts.Count);
                    safety++;
                }
                while (parts[subIndex].Length > 1);
                parts[subIndex] = BLOSUM62.getRandomSubstitution(parts[subIndex][0], rand).ToString();
            }
        }

        private static void swapEntries(List<string> parts, int a, int b)
        {
            string save = parts[a];
            parts[a] = parts[b];
            parts[b] = save;
        }

        /// <summary>
        /// Same split, retry and rebuild as Mutate, but the middle parts are put in random order by
        /// the Shuffle extension with the given Random.
        /// </summary>
        public static string Scramble(string CMID, Random rand = null)
        {
            string result = "";
            int safetyCounter = 0;
            do
            {
                result = "";
                List<string> parts = CanonicalLinearPolyPeptide.identifyParts(CMID);
                result += parts[0]; // N-terminal
                parts.RemoveAt(0);
                string cterm = parts[parts.Count - 2] + parts[parts.Count - 1];
                parts.RemoveAt(parts.Count - 1); // remove cterm OH
                parts.RemoveAt(parts.Count - 1); // remove cterm O
                parts.Shuffle(rand);
                for (int i = 0; i < parts.Count; i++)
                {
                    result += parts[i];
                }
                result += cterm;
                safetyCounter++;
                if (safetyCounter > 5)
                {
                    throw new System.InvalidOperationException("Selected Sequence \"" + CMID + "\" can not be shuffled");
                }
            } while (CMID.Equals(result));
            return result;
        }

        /// <summary>
        /// Joins the first character of each part and skips parts that begin with '_'. A
        /// multi-character part therefore contributes only its leading character.
        /// </summary>
        public static string ToStrippedSequence(string CMID)
        {
            List<string> parts = CanonicalLinearPolyPeptide.identifyParts(CMID);
            string s = "";
            for (int i = 0; i < parts.Count; i++)
            {
                if (parts[i][0] != '_') s += parts[i][0].ToString();
            }
            return s;
        }

        /// <summary>
        /// Reverses the middle parts: the loop walks from index Count-3 down to 1, passing over
        /// part 0 and the last two. A sequence whose middle reads the same backwards gives the
        /// input again and throws.
        /// </summary>
        public static string Invert(string CMID)
        {
            string result = "";
            List<string> parts = CanonicalLinearPolyPeptide.identifyParts(CMID);
            result += parts[0]; // N-terminal
            for (int i = parts.Count - 3; i > 0; i--)
            {
                result += parts[i];
            }
            result += parts[parts.Count - 2]; // cterm OH
            result += parts[parts.Count - 1]; // cterm O
            if (result.Equals(CMID))
                throw new System.InvalidOperationException("Selected Sequence \"" + CMID + "\" can not be inverted");
            return result;
        }

        /// <summary>
        /// Substitutes the last aminoacid of a CMID.
        /// </summary>
        /// <param name="sequence">Unmodified sequence as string.</param>
        public static string SubstituteLastAA(string sequence, Random rand)
        {
            // Scans backwards: a ']' starts a skipped span and the next '[' ends it, so letters
            // inside brackets are passed over. For "GAK[Xy]", the scan skips y and X, stops at K
            // and returns "GAR[Xy]". Only uppercase A to Z can stop the scan; a string with none
            // comes back unchanged.
            int charPos = sequence.Length;
            bool isModifiedAA = false;
            bool stop = false;
            while (!stop)
            {
                charPos--;
                if (charPos < 0)
                {
                    return sequence;
                }
                if (sequence[charPos] == ']')
                {
                    isModifiedAA = true;
                }
                else if (sequence[charPos] == '[')
                {
                    isModifiedAA = false;
                }
                else if (sequence[charPos] >= 'A' && sequence[charPos] <= 'Z' && !isModifiedAA)
                {
                    stop = true;
                }
            }
            char[] data = sequence.ToArray();
            data[charPos] = getNewAA(data[charPos], rand);
            return new string(data);
        }

        /// <summary>
        /// Looks at the second-to-last character. If it is ']', walks back to the nearest '[' and
        /// removes that bracketed block, keeping the final character: "AK[Mod]X" becomes "AKX" and
        /// modificationPresent is set. Expects at least two characters and a '[' before such a ']'.
        /// </summary>
        public static string DoModificationCheckOnLastAA(string sequence, out bool modificationPresent)
        {
            modificationPresent = false;
            int pos = sequence.Length - 2;
            if (sequence[pos] == ']') // Last is modified --> throw away modification
            {
                modificationPresent = true;
                bool found = false;
                while (!found)
                {
                    pos--;
                    if (sequence[pos] == '[') found = true;
                }
                sequence = sequence.Substring(0, pos) + sequence.Last().ToString();
            }
            return sequence;
        }

        private static char getNewAA(char current, Random rand)
        {
            char newAA = current;
            if (current == 'K') { newAA = 'R'; }
            else if (current == 'R') { newAA = 'K'; }
            else
            {
                newAA = current;
                //Can not substitute I and L against each other
                int maxBound = current.Equals('I') || current.Equals('L') ? AAs.Length - 2 : AAs.Length;
                do
                {
                    int idx = rand.Next(maxBound);
                    newAA = AAs[idx];
                } while (newAA.Equals(current));
                
            }
            return newAA;
        }

    }

}
