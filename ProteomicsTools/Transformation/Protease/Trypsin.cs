/*
 * Cuts after K or R unless the next residue is P.
 */
using System.Text.RegularExpressions;
namespace ProteomicsTools.Transformation.Protease
{
	public class Trypsin : Protease
	{
		public Trypsin()
		{
			base.CutRegex = new Regex("([KR])[^P]", RegexOptions.Compiled);
		}
	}
}
