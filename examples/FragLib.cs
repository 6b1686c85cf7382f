/*
 * Prints a Trypsin digest of one protein sequence: each peptide in the order it occurs, then its
 * mass and the m/z of its b and y fragments. The digest and fragmentation options are built once
 * and shared by every peptide. For each peptide, all fragments are fetched in one call, then split
 * by ion type and sorted by position for printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FragLib.Digest;
using FragLib.Fragments;
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;

namespace Examples
{
    /// <summary>
    /// Digests a short sequence (or the first argument) with Trypsin and prints each peptide with
    /// its [M+H]+ and its singly charged b and y ions.
    /// </summary>
    public static class FragLib
    {
        public static void Run(string[] args)
        {
            // The argument is upper-cased so that it is printed and digested in the same letter
            // case as the default sequence.
            string sequence = args.Length > 0 ? args[0].ToUpper() : "MKWVTFISLLLLFSSAYSRGVFRRDTHKSEIAHRFKDLGEEHFK";
            DigestOptions options = new DigestOptions(new List<AbstractEnzyme> { new Trypsin() }, null, 0, 6, 25);
            FragmentationOptions fragmentation = new FragmentationOptions(new HashSet<IonTypes> { IonTypes.b, IonTypes.y }, null);

            Console.WriteLine("Trypsin digest of " + sequence);
            // IndexOf gives a peptide's first occurrence, so a peptide that appears twice in the
            // sequence sorts by its first place.
            foreach (Peptide peptide in new Trypsin().digest(sequence, options).OrderBy(p => sequence.IndexOf(p.Sequence)))
            {
                Console.WriteLine();
                Console.WriteLine(string.Format("{0}  [M+H]+ {1:F4}", peptide.Sequence, peptide.Mass));
                // Both ion types come back in one list; the loop below filters it once per type.
                List<FragmentIon> ions = Fragmentation.DefaultInstance.getFragments(peptide.Sequence, 1, fragmentation);
                foreach (IonTypes type in new[] { IonTypes.b, IonTypes.y })
                {
                    Console.WriteLine("  " + type + ": " + string.Join(" ", ions.Where(f => f.Type == type).OrderBy(f => f.Position)
                        .Select(f => string.Format("{0}{1}={2:F4}", type, f.Position, f.Mz))));
                }
            }
        }
    }
}
