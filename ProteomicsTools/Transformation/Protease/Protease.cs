/*
 * Cuts a protein sequence into peptides at the positions a regular expression finds.
 * getStartIndices collects the cut positions, and cut(string) slices the sequence between each
 * position and the next. The overloads that take Protein objects wrap each piece in a
 * LinearPolyPeptide that carries the protein's Decoy flag. The parameterless constructor leaves
 * CutRegex unset, and subclasses such as Trypsin assign it.
 */
using ProteomicsTools.Molecule;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace ProteomicsTools.Transformation.Protease
{
	public class Protease
	{
		internal Regex CutRegex
		{
			get;
			set;
		}
		public Protease()
		{
		}
		public Protease(string cutRegexString)
		{
			this.CutRegex = new Regex(cutRegexString, RegexOptions.Compiled);
		}
		/// <summary>
		/// Example with Trypsin on "AKRPG": the start indices are [0,2], which gives "AK" and
		/// "RPG". An empty string gives [0] and no pieces.
		/// </summary>
		public string[] cut(string protein)
		{
			int[] startIndices = this.getStartIndices(protein);
			List<string> list = new List<string>();
			for (int i = 0; i < startIndices.Length; i++)
			{
				int num3 = 0;
				// The last piece runs to the end of the sequence.
				if (i == startIndices.Length - 1)
				{
					num3 = Math.Abs(protein.Length - startIndices[i]);
				}
				else
				{
					num3 = Math.Abs(startIndices[i + 1] - startIndices[i]);
				}
				// Pieces of zero length are left out.
				if (num3 > 0)
				{
					list.Add(protein.Substring(startIndices[i], num3));
				}
			}
			return list.ToArray();
		}
		public List<LinearPolyPeptide> cut(Protein protein)
		{
			string[] array = this.cut(protein.getAminoAcidSequence());
			List<LinearPolyPeptide> list = new List<LinearPolyPeptide>();
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string peptide = array2[i];
				list.Add(new LinearPolyPeptide(peptide, protein.Decoy));
			}
			return list;
		}
		public List<LinearPolyPeptide> cut(List<Protein> proteins)
		{
			List<LinearPolyPeptide> list = new List<LinearPolyPeptide>();
			foreach (Protein current in proteins)
			{
				list.AddRange(this.cut(current));
			}
			return list;
		}
		private int[] getStartIndices(string protein)
		{
			List<int> list = new List<int>();
			list.Add(0);
			// Each new search starts one character after the start of the previous match, so
			// overlapping matches are also found.
			for (Match match = this.CutRegex.Match(protein); match.Success; match = this.CutRegex.Match(protein, match.Index + 1))
			{
				int num = 1;
				GroupCollection groupCollection = match.Groups;
				if (groupCollection.Count > 1)
				{
					// When the pattern has a capturing group, the cut falls right after that
					// group; otherwise it falls one character after the start of the match.
					num = groupCollection[1].ToString().Length;
				}
				int item = match.Index + num;
				// Position 0 is already in the list, the end of the sequence is not a cut, and
				// duplicate positions are dropped.
				if (item > 0 && item < protein.Length && !list.Contains(item))
				{
					list.Add(item);
				}
			}
			return list.ToArray();
		}
	}
}
