/*
 * Holds a 26 by 26 table of substitution weights between amino-acid letters and uses it in two
 * ways: to look up the weight for turning one residue into another, and to draw a random
 * replacement residue in proportion to those weights. All state is static and is built once by the
 * static constructor. It first fills the weight table letter by letter, then derives a running-sum
 * row for each source letter with the self-substitution weight removed. getMutationProbability
 * reads the table directly, while getRandomSubstitution samples from the running-sum rows. Both
 * map a letter to an array slot by subtracting the code of 'A', so only uppercase 'A' to 'Z' are
 * valid inputs.
 */
using System;

namespace ProteomicsTools.Molecule
{
    /// <summary>
    /// Every member is static, so the type works as one shared lookup and an instance carries no
    /// state of its own.
    /// </summary>
    public class BLOSUM62
    {
        /// <summary>
        /// Weight table indexed [from][to] through getIndex. Rows and columns for letters never
        /// assigned below, such as 'B', 'J', 'O', 'U', 'X' and 'Z', keep the default 0. The values
        /// are relative weights, not normalized probabilities: rows do not sum to 1, and a diagonal
        /// entry can exceed 1.
        /// </summary>
        private static double[][] matrix;
        /// <summary>
        /// One non-decreasing running sum per source letter, taken over that letter's matrix row
        /// with the diagonal set to 0. Entry j is the total weight of columns 0..j, and the last
        /// entry is the row total that scales the random draw.
        /// </summary>
        private static double[][] cumulativeProbabilities;

        /// <summary>
        /// Returns the raw table weight for aaFrom becoming aaTo, with aaFrom choosing the row; for
        /// example, ('A','S') reads matrix[0][18] and gives 0.020. Any letter outside 'A'..'Z',
        /// lowercase included ('a' maps to 32), indexes past the 26-slot arrays and throws
        /// IndexOutOfRangeException, while a valid letter with no entries returns 0.
        /// </summary>
        public static double getMutationProbability(char aaFrom, char aaTo)
        {
            return matrix[getIndex(aaFrom)][getIndex(aaTo)];
        }

        /// <summary>
        /// Draws a replacement for aaFrom by roulette-wheel selection over its running-sum row: it
        /// places a uniform point in [0, row total) and returns the first column whose running sum
        /// exceeds that point. A zero-weight column, including aaFrom's own zeroed column, can
        /// never be chosen by the scan, because its running sum equals the previous one and cannot
        /// be strictly greater than the point.
        /// </summary>
        public static char getRandomSubstitution(char aaFrom, Random rand = null)
        {
            // With no generator supplied, a new Random is seeded from the current clock ticks
            // truncated to int. Passing one shared Random keeps successive draws on a single
            // sequence instead of reseeding on every call.
            rand = rand == null ? new Random((int)DateTime.Now.Ticks) : rand;
            // Same index rule as getMutationProbability: a character outside 'A'..'Z' throws here,
            // before any drawing.
            double[] cum = cumulativeProbabilities[getIndex(aaFrom)];
            // Row total, the sum of every off-diagonal weight for aaFrom.
            double maxCum = cum[cum.Length - 1];
            // NextDouble is in [0, 1), so target lies in [0, maxCum). For 'A' the row total is
            // 0.07375, and a draw of 0.5 gives a target of 0.036875.
            double target = rand.NextDouble()*maxCum;
            // Linear scan from 'A' to 'Z'. Continuing the example, the running sums for row 'A'
            // reach 0.035 at 'O' and 0.04 at 'P', so 0.036875 selects 'P'. 'S' carries 0.020 of
            // the 0.07375 total, so it is chosen for about 27% of draws.
            for (int i = 0; i < cum.Length; i++)
            {
                // The strict less-than matters here: with <= a target equal to a run of repeated
                // sums, such as the leading zeros, would return a zero-weight letter.
                if (target < cum[i])
                {
                    return fromIndex(i);
                }
            }
            // Reached when no running sum exceeds the target. That happens for a row whose total
            // is 0, such as 'B': the target is then 0, no entry is greater than 0, and every such
            // letter yields 'A'.
            return 'A';
        }

        /// <summary>
        /// Maps 'A'..'Z' to 0..25 by character code. There is no range check, so callers get the
        /// array exception for any other input.
        /// </summary>
        private static int getIndex(char aa)
        {
            return aa - 65;
        }

        /// <summary>
        /// Inverse of getIndex, mapping 0..25 back to 'A'..'Z'; it is only called with loop indices
        /// below 26.
        /// </summary>
        private static char fromIndex(int index)
        {
            return (char) (index + 65);
        }

        /// <summary>
        /// Runs once before the first use of any static member, so both tables are ready by the
        /// time either public method is called. The weight table must be filled completely before
        /// the running sums are taken, because each running-sum row reads its whole matrix row.
        /// </summary>
        static BLOSUM62()
        {
            //Blosum 62 matrix, in probability format (shifted and scaled)
            matrix = new double[26][];
            // Each row gets its own array of 26 zeros, and letters without explicit entries keep
            // those zeros.
            for(int d = 0; d < matrix.Length; d++) //26 letters in alphabet A-Z
            {
                matrix[d] = new double[26];
            }
            // Within each block, assignments run in the order A R N D C Q E G H I L K M F P S T W
            // Y V rather than alphabetically. Only the getIndex slot matters, so reordering them
            // changes nothing. Explicit 0.000 entries, such as 'A' to 'T', behave exactly like
            // unassigned ones: they give zero weight in a lookup and are never drawn as a
            // substitute.
            matrix[getIndex('A')][getIndex('A')] = 0.160;
            matrix[getIndex('A')][getIndex('R')] = 0.005;
            matrix[getIndex('A')][getIndex('N')] = 0.0025;
            matrix[getIndex('A')][getIndex('D')] = 0.0025; 
            matrix[getIndex('A')][getIndex('C')] = 0.000;
            matrix[getIndex('A')][getIndex('Q')] = 0.005;
            matrix[getIndex('A')][getIndex('E')] = 0.005;
            matrix[getIndex('A')][getIndex('G')] = 0.000;
            matrix[getIndex('A')][getIndex('H')] = 0.0025;
            matrix[getIndex('A')][getIndex('I')] = 0.005;
            matrix[getIndex('A')][getIndex('L')] = 0.005;
            matrix[getIndex('A')][getIndex('K')] = 0.005;
            matrix[getIndex('A')][getIndex('M')] = 0.005;
            matrix[getIndex('A')][getIndex('F')] = 0.0025;
            matrix[getIndex('A')][getIndex('P')] = 0.005;
            matrix[getIndex('A')][getIndex('S')] = 0.020;
            matrix[getIndex('A')][getIndex('T')] = 0.000;
            matrix[getIndex('A')][getIndex('W')] = 0.00125;
            matrix[getIndex('A')][getIndex('Y')] = 0.0025;
            matrix[getIndex('A')][getIndex('V')] = 0.000;

            // Row 'R': its largest off-diagonal weight is 0.04 toward 'K', which is about 40.5% of
            // the 0.09875 row total, so 'K' takes the largest share of random substitutions for
            // 'R'.
            matrix[getIndex('R')][getIndex('A')] = 0.005;
            matrix[getIndex('R')][getIndex('R')] = 0.320;
            matrix[getIndex('R')][getIndex('N')] = 0.000;
            matrix[getIndex('R')][getIndex('D')] = 0.0025; 
            matrix[getIndex('R')][getIndex('C')] = 0.00125;
            matrix[getIndex('R')][getIndex('Q')] = 0.020;
            matrix[getIndex('R')][getIndex('E')] = 0.000;
            matrix[getIndex('R')][getIndex('G')] = 0.0025;
            matrix[getIndex('R')][getIndex('H')] = 0.000;
            matrix[getIndex('R')][getIndex('I')] = 0.00125;
            matrix[getIndex('R')][getIndex('L')] = 0.0025;
            matrix[getIndex('R')][getIndex('K')] = 0.04;
            matrix[getIndex('R')][getIndex('M')] = 0.005;
            matrix[getIndex('R')][getIndex('F')] = 0.00125;
            matrix[getIndex('R')][getIndex('P')] = 0.0025;
            matrix[getIndex('R')][getIndex('S')] = 0.005;
            matrix[getIndex('R')][getIndex('T')] = 0.005;
            matrix[getIndex('R')][getIndex('W')] = 0.00125;
            matrix[getIndex('R')][getIndex('Y')] = 0.0025;
            matrix[getIndex('R')][getIndex('V')] = 0.00125;

            matrix[getIndex('N')][getIndex('A')] = 0.0025;
            matrix[getIndex('N')][getIndex('R')] = 0.000;
            matrix[getIndex('N')][getIndex('N')] = 0.640;
            matrix[getIndex('N')][getIndex('D')] = 0.020; 
            matrix[getIndex('N')][getIndex('C')] = 0.00125;
            matrix[getIndex('N')][getIndex('Q')] = 0.000;
            matrix[getIndex('N')][getIndex('E')] = 0.000;
            matrix[getIndex('N')][getIndex('G')] = 0.000;
            matrix[getIndex('N')][getIndex('H')] = 0.020;
            matrix[getIndex('N')][getIndex('I')] = 0.00125;
            matrix[getIndex('N')][getIndex('L')] = 0.00125;
            matrix[getIndex('N')][getIndex('K')] = 0.000;
            matrix[getIndex('N')][getIndex('M')] = 0.0025;
            matrix[getIndex('N')][getIndex('F')] = 0.00125;
            matrix[getIndex('N')][getIndex('P')] = 0.0025;
            matrix[getIndex('N')][getIndex('S')] = 0.020;
            matrix[getIndex('N')][getIndex('T')] = 0.000;
            matrix[getIndex('N')][getIndex('W')] = 0.00062;
            matrix[getIndex('N')][getIndex('Y')] = 0.0025;
            matrix[getIndex('N')][getIndex('V')] = 0.00125;

            matrix[getIndex('D')][getIndex('A')] = 0.0025;
            matrix[getIndex('D')][getIndex('R')] = 0.0025;
            matrix[getIndex('D')][getIndex('N')] = 0.020;
            matrix[getIndex('D')][getIndex('D')] = 0.640;
            matrix[getIndex('D')][getIndex('C')] = 0.00125;
            matrix[getIndex('D')][getIndex('Q')] = 0.000;
            matrix[getIndex('D')][getIndex('E')] = 0.04;
            matrix[getIndex('D')][getIndex('G')] = 0.005;
            matrix[getIndex('D')][getIndex('H')] = 0.005;
            matrix[getIndex('D')][getIndex('I')] = 0.00125;
            matrix[getIndex('D')][getIndex('L')] = 0.00062;
            matrix[getIndex('D')][getIndex('K')] = 0.005;
            matrix[getIndex('D')][getIndex('M')] = 0.00125;
            matrix[getIndex('D')][getIndex('F')] = 0.00125;
            matrix[getIndex('D')][getIndex('P')] = 0.005;
            matrix[getIndex('D')][getIndex('S')] = 0.000;
            matrix[getIndex('D')][getIndex('T')] = 0.005;
            matrix[getIndex('D')][getIndex('W')] = 0.00062;
            matrix[getIndex('D')][getIndex('Y')] = 0.00125;
            matrix[getIndex('D')][getIndex('V')] = 0.00125;

            matrix[getIndex('C')][getIndex('A')] = 0.000;
            matrix[getIndex('C')][getIndex('R')] = 0.00125;
            matrix[getIndex('C')][getIndex('N')] = 0.00125;
            matrix[getIndex('C')][getIndex('D')] = 0.00125; 
            // Diagonal weights differ widely between letters: 0.160 for 'A', 5.120 here for 'C'
            // and 20.48 for 'W'. They affect getMutationProbability only, because the running sums
            // drop the diagonal.
            matrix[getIndex('C')][getIndex('C')] = 5.120;
            matrix[getIndex('C')][getIndex('Q')] = 0.00125;
            matrix[getIndex('C')][getIndex('E')] = 0.00062;
            matrix[getIndex('C')][getIndex('G')] = 0.00125;
            matrix[getIndex('C')][getIndex('H')] = 0.00125;
            matrix[getIndex('C')][getIndex('I')] = 0.005;
            matrix[getIndex('C')][getIndex('L')] = 0.005;
            matrix[getIndex('C')][getIndex('K')] = 0.00125;
            matrix[getIndex('C')][getIndex('M')] = 0.005;
            matrix[getIndex('C')][getIndex('F')] = 0.0025;
            matrix[getIndex('C')][getIndex('P')] = 0.00125;
            matrix[getIndex('C')][getIndex('S')] = 0.005;
            matrix[getIndex('C')][getIndex('T')] = 0.005;
            matrix[getIndex('C')][getIndex('W')] = 0.0025;
            matrix[getIndex('C')][getIndex('Y')] = 0.0025;
            matrix[getIndex('C')][getIndex('V')] = 0.005;

            matrix[getIndex('Q')][getIndex('A')] = 0.005;
            matrix[getIndex('Q')][getIndex('R')] = 0.020;
            matrix[getIndex('Q')][getIndex('N')] = 0.000;
            matrix[getIndex('Q')][getIndex('D')] = 0.000;
            matrix[getIndex('Q')][getIndex('C')] = 0.00125;
            matrix[getIndex('Q')][getIndex('Q')] = 0.320;
            matrix[getIndex('Q')][getIndex('E')] = 0.040;
            matrix[getIndex('Q')][getIndex('G')] = 0.0025;
            matrix[getIndex('Q')][getIndex('H')] = 0.000;
            matrix[getIndex('Q')][getIndex('I')] = 0.001250;
            matrix[getIndex('Q')][getIndex('L')] = 0.0025;
            matrix[getIndex('Q')][getIndex('K')] = 0.020;
            matrix[getIndex('Q')][getIndex('M')] = 0.000;
            matrix[getIndex('Q')][getIndex('F')] = 0.00125;
            matrix[getIndex('Q')][getIndex('P')] = 0.005;
            matrix[getIndex('Q')][getIndex('S')] = 0.000;
            matrix[getIndex('Q')][getIndex('T')] = 0.005;
            matrix[getIndex('Q')][getIndex('W')] = 0.0025;
            matrix[getIndex('Q')][getIndex('Y')] = 0.005;
            matrix[getIndex('Q')][getIndex('V')] = 0.0025;

            matrix[getIndex('E')][getIndex('A')] = 0.005;
            matrix[getIndex('E')][getIndex('R')] = 0.000;
            matrix[getIndex('E')][getIndex('N')] = 0.000;
            matrix[getIndex('E')][getIndex('D')] = 0.040;
            matrix[getIndex('E')][getIndex('C')] = 0.00062;
            matrix[getIndex('E')][getIndex('Q')] = 0.040;
            matrix[getIndex('E')][getIndex('E')] = 0.320;
            matrix[getIndex('E')][getIndex('G')] = 0.0025;
            matrix[getIndex('E')][getIndex('H')] = 0.000;
            matrix[getIndex('E')][getIndex('I')] = 0.001250;
            matrix[getIndex('E')][getIndex('L')] = 0.00125;
            matrix[getIndex('E')][getIndex('K')] = 0.020;
            matrix[getIndex('E')][getIndex('M')] = 0.0025;
            matrix[getIndex('E')][getIndex('F')] = 0.00125;
            matrix[getIndex('E')][getIndex('P')] = 0.005;
            matrix[getIndex('E')][getIndex('S')] = 0.000;
            matrix[getIndex('E')][getIndex('T')] = 0.005;
            matrix[getIndex('E')][getIndex('W')] = 0.00125;
            matrix[getIndex('E')][getIndex('Y')] = 0.0025;
            matrix[getIndex('E')][getIndex('V')] = 0.0025;

            matrix[getIndex('G')][getIndex('A')] = 0.000;
            matrix[getIndex('G')][getIndex('R')] = 0.0025;
            matrix[getIndex('G')][getIndex('N')] = 0.000;
            matrix[getIndex('G')][getIndex('D')] = 0.005; 
            matrix[getIndex('G')][getIndex('C')] = 0.00125;
            matrix[getIndex('G')][getIndex('Q')] = 0.0025;
            matrix[getIndex('G')][getIndex('E')] = 0.0025;
            matrix[getIndex('G')][getIndex('G')] = 0.640;
            matrix[getIndex('G')][getIndex('H')] = 0.0025;
            matrix[getIndex('G')][getIndex('I')] = 0.00062;
            matrix[getIndex('G')][getIndex('L')] = 0.00062;
            matrix[getIndex('G')][getIndex('K')] = 0.0025;
            matrix[getIndex('G')][getIndex('M')] = 0.00125;
            matrix[getIndex('G')][getIndex('F')] = 0.00125;
            matrix[getIndex('G')][getIndex('P')] = 0.0025;
            matrix[getIndex('G')][getIndex('S')] = 0.000;
            matrix[getIndex('G')][getIndex('T')] = 0.0025;
            matrix[getIndex('G')][getIndex('W')] = 0.0025;
            matrix[getIndex('G')][getIndex('Y')] = 0.00125;
            matrix[getIndex('G')][getIndex('V')] = 0.00125;

            matrix[getIndex('H')][getIndex('A')] = 0.0025;
            matrix[getIndex('H')][getIndex('R')] = 0.000;
            matrix[getIndex('H')][getIndex('N')] = 0.020;
            matrix[getIndex('H')][getIndex('D')] = 0.005;
            matrix[getIndex('H')][getIndex('C')] = 0.00125;
            matrix[getIndex('H')][getIndex('Q')] = 0.000;
            matrix[getIndex('H')][getIndex('E')] = 0.000;
            matrix[getIndex('H')][getIndex('G')] = 0.00250;
            matrix[getIndex('H')][getIndex('H')] = 2.560;
            matrix[getIndex('H')][getIndex('I')] = 0.00125;
            matrix[getIndex('H')][getIndex('L')] = 0.00125;
            matrix[getIndex('H')][getIndex('K')] = 0.005;
            matrix[getIndex('H')][getIndex('M')] = 0.0025;
            matrix[getIndex('H')][getIndex('F')] = 0.005;
            matrix[getIndex('H')][getIndex('P')] = 0.00250;
            matrix[getIndex('H')][getIndex('S')] = 0.005;
            matrix[getIndex('H')][getIndex('T')] = 0.00250;
            matrix[getIndex('H')][getIndex('W')] = 0.00250;
            matrix[getIndex('H')][getIndex('Y')] = 0.040;
            matrix[getIndex('H')][getIndex('V')] = 0.00125;

            // Row 'I': the weights 0.040 toward 'L', 0.020 toward 'M' and 0.080 toward 'V' make up
            // 0.14 of the 0.17437 row total, so about 80% of random substitutions for 'I' land on
            // one of these three.
            matrix[getIndex('I')][getIndex('A')] = 0.005;
            matrix[getIndex('I')][getIndex('R')] = 0.00125;
            matrix[getIndex('I')][getIndex('N')] = 0.001250;
            matrix[getIndex('I')][getIndex('D')] = 0.00125;
            matrix[getIndex('I')][getIndex('C')] = 0.005;
            matrix[getIndex('I')][getIndex('Q')] = 0.001250;
            matrix[getIndex('I')][getIndex('E')] = 0.00125;
            matrix[getIndex('I')][getIndex('G')] = 0.00062;
            matrix[getIndex('I')][getIndex('H')] = 0.00125;
            matrix[getIndex('I')][getIndex('I')] = 0.160;
            matrix[getIndex('I')][getIndex('L')] = 0.040;
            matrix[getIndex('I')][getIndex('K')] = 0.00125;
            matrix[getIndex('I')][getIndex('M')] = 0.020;
            matrix[getIndex('I')][getIndex('F')] = 0.000;
            matrix[getIndex('I')][getIndex('P')] = 0.00125;
            matrix[getIndex('I')][getIndex('S')] = 0.0025;
            matrix[getIndex('I')][getIndex('T')] = 0.005;
            matrix[getIndex('I')][getIndex('W')] = 0.00125;
            matrix[getIndex('I')][getIndex('Y')] = 0.005;
            matrix[getIndex('I')][getIndex('V')] = 0.080;

            matrix[getIndex('L')][getIndex('A')] = 0.005;
            matrix[getIndex('L')][getIndex('R')] = 0.0025;
            matrix[getIndex('L')][getIndex('N')] = 0.00125;
            matrix[getIndex('L')][getIndex('D')] = 0.00062;
            matrix[getIndex('L')][getIndex('C')] = 0.005;
            matrix[getIndex('L')][getIndex('Q')] = 0.00250;
            matrix[getIndex('L')][getIndex('E')] = 0.00125;
            matrix[getIndex('L')][getIndex('G')] = 0.00062;
            matrix[getIndex('L')][getIndex('H')] = 0.00125;
            matrix[getIndex('L')][getIndex('I')] = 0.040;
            matrix[getIndex('L')][getIndex('L')] = 0.160;
            matrix[getIndex('L')][getIndex('K')] = 0.00250;
            matrix[getIndex('L')][getIndex('M')] = 0.040;
            matrix[getIndex('L')][getIndex('F')] = 0.000;
            matrix[getIndex('L')][getIndex('P')] = 0.00125;
            matrix[getIndex('L')][getIndex('S')] = 0.00250;
            matrix[getIndex('L')][getIndex('T')] = 0.005;
            matrix[getIndex('L')][getIndex('W')] = 0.00250;
            matrix[getIndex('L')][getIndex('Y')] = 0.005;
            matrix[getIndex('L')][getIndex('V')] = 0.020;

            matrix[getIndex('K')][getIndex('A')] = 0.005;
            matrix[getIndex('K')][getIndex('R')] = 0.040;
            matrix[getIndex('K')][getIndex('N')] = 0.000;
            matrix[getIndex('K')][getIndex('D')] = 0.005;
            matrix[getIndex('K')][getIndex('C')] = 0.00125;
            matrix[getIndex('K')][getIndex('Q')] = 0.02;
            matrix[getIndex('K')][getIndex('E')] = 0.020;
            matrix[getIndex('K')][getIndex('G')] = 0.00250;
            matrix[getIndex('K')][getIndex('H')] = 0.005;
            matrix[getIndex('K')][getIndex('I')] = 0.00125;
            matrix[getIndex('K')][getIndex('L')] = 0.00250;
            matrix[getIndex('K')][getIndex('K')] = 0.320;
            matrix[getIndex('K')][getIndex('M')] = 0.005;
            matrix[getIndex('K')][getIndex('F')] = 0.00125;
            matrix[getIndex('K')][getIndex('P')] = 0.005;
            matrix[getIndex('K')][getIndex('S')] = 0.000;
            matrix[getIndex('K')][getIndex('T')] = 0.005;
            matrix[getIndex('K')][getIndex('W')] = 0.00125;
            matrix[getIndex('K')][getIndex('Y')] = 0.00250;
            matrix[getIndex('K')][getIndex('V')] = 0.00250;

            matrix[getIndex('M')][getIndex('A')] = 0.005;
            matrix[getIndex('M')][getIndex('R')] = 0.005;
            matrix[getIndex('M')][getIndex('N')] = 0.00250;
            matrix[getIndex('M')][getIndex('D')] = 0.00125;
            matrix[getIndex('M')][getIndex('C')] = 0.005;
            matrix[getIndex('M')][getIndex('Q')] = 0.000;
            matrix[getIndex('M')][getIndex('E')] = 0.0025;
            matrix[getIndex('M')][getIndex('G')] = 0.00125;
            matrix[getIndex('M')][getIndex('H')] = 0.0025;
            matrix[getIndex('M')][getIndex('I')] = 0.020;
            matrix[getIndex('M')][getIndex('L')] = 0.040;
            matrix[getIndex('M')][getIndex('K')] = 0.005;
            matrix[getIndex('M')][getIndex('M')] = 0.320;
            matrix[getIndex('M')][getIndex('F')] = 0.000;
            matrix[getIndex('M')][getIndex('P')] = 0.0025;
            matrix[getIndex('M')][getIndex('S')] = 0.005;
            matrix[getIndex('M')][getIndex('T')] = 0.005;
            matrix[getIndex('M')][getIndex('W')] = 0.005;
            matrix[getIndex('M')][getIndex('Y')] = 0.005;
            matrix[getIndex('M')][getIndex('V')] = 0.020;
            matrix[getIndex('F')][getIndex('A')] = 0.0025;
            matrix[getIndex('F')][getIndex('R')] = 0.00125;
            matrix[getIndex('F')][getIndex('N')] = 0.00125;
            matrix[getIndex('F')][getIndex('D')] = 0.00125; 
            matrix[getIndex('F')][getIndex('C')] = 0.00250;
            matrix[getIndex('F')][getIndex('Q')] = 0.00125;
            matrix[getIndex('F')][getIndex('E')] = 0.00125;
            matrix[getIndex('F')][getIndex('G')] = 0.00125;
            matrix[getIndex('F')][getIndex('H')] = 0.005;
            matrix[getIndex('F')][getIndex('I')] = 0.000;
            matrix[getIndex('F')][getIndex('L')] = 0.000;
            matrix[getIndex('F')][getIndex('K')] = 0.00125;
            matrix[getIndex('F')][getIndex('M')] = 0.000;
            matrix[getIndex('F')][getIndex('F')] = 0.640;
            matrix[getIndex('F')][getIndex('P')] = 0.00062;
            matrix[getIndex('F')][getIndex('S')] = 0.00250;
            matrix[getIndex('F')][getIndex('T')] = 0.00250;
            matrix[getIndex('F')][getIndex('W')] = 0.020;
            matrix[getIndex('F')][getIndex('Y')] = 0.080;
            matrix[getIndex('F')][getIndex('V')] = 0.005;

            matrix[getIndex('P')][getIndex('A')] = 0.005;
            matrix[getIndex('P')][getIndex('R')] = 0.00250;
            matrix[getIndex('P')][getIndex('N')] = 0.00250;
            matrix[getIndex('P')][getIndex('D')] = 0.005; 
            matrix[getIndex('P')][getIndex('C')] = 0.001250;
            matrix[getIndex('P')][getIndex('Q')] = 0.005;
            matrix[getIndex('P')][getIndex('E')] = 0.005;
            matrix[getIndex('P')][getIndex('G')] = 0.00250;
            matrix[getIndex('P')][getIndex('H')] = 0.00250;
            matrix[getIndex('P')][getIndex('I')] = 0.001250;
            matrix[getIndex('P')][getIndex('L')] = 0.001250;
            matrix[getIndex('P')][getIndex('K')] = 0.005;
            matrix[getIndex('P')][getIndex('M')] = 0.00250;
            matrix[getIndex('P')][getIndex('F')] = 0.00062;
            matrix[getIndex('P')][getIndex('P')] = 1.280;
            matrix[getIndex('P')][getIndex('S')] = 0.005;
            matrix[getIndex('P')][getIndex('T')] = 0.005;
            matrix[getIndex('P')][getIndex('W')] = 0.00062;
            matrix[getIndex('P')][getIndex('Y')] = 0.001250;
            matrix[getIndex('P')][getIndex('V')] = 0.00250;

            matrix[getIndex('S')][getIndex('A')] = 0.020;
            matrix[getIndex('S')][getIndex('R')] = 0.005;
            matrix[getIndex('S')][getIndex('N')] = 0.020;
            matrix[getIndex('S')][getIndex('D')] = 0.000;
            matrix[getIndex('S')][getIndex('C')] = 0.005;
            matrix[getIndex('S')][getIndex('Q')] = 0.000;
            matrix[getIndex('S')][getIndex('E')] = 0.000;
            matrix[getIndex('S')][getIndex('G')] = 0.000;
            matrix[getIndex('S')][getIndex('H')] = 0.005;
            matrix[getIndex('S')][getIndex('I')] = 0.00250;
            matrix[getIndex('S')][getIndex('L')] = 0.00250;
            matrix[getIndex('S')][getIndex('K')] = 0.000;
            matrix[getIndex('S')][getIndex('M')] = 0.005;
            matrix[getIndex('S')][getIndex('F')] = 0.00250;
            matrix[getIndex('S')][getIndex('P')] = 0.005;
            matrix[getIndex('S')][getIndex('S')] = 0.160;
            matrix[getIndex('S')][getIndex('T')] = 0.020;
            matrix[getIndex('S')][getIndex('W')] = 0.00125;
            matrix[getIndex('S')][getIndex('Y')] = 0.0025;
            matrix[getIndex('S')][getIndex('V')] = 0.00250;

            matrix[getIndex('T')][getIndex('A')] = 0.000;
            matrix[getIndex('T')][getIndex('R')] = 0.005;
            matrix[getIndex('T')][getIndex('N')] = 0.000;
            matrix[getIndex('T')][getIndex('D')] = 0.005; 
            matrix[getIndex('T')][getIndex('C')] = 0.005;
            matrix[getIndex('T')][getIndex('Q')] = 0.005;
            matrix[getIndex('T')][getIndex('E')] = 0.005;
            matrix[getIndex('T')][getIndex('G')] = 0.00250;
            matrix[getIndex('T')][getIndex('H')] = 0.00250;
            matrix[getIndex('T')][getIndex('I')] = 0.005;
            matrix[getIndex('T')][getIndex('L')] = 0.005;
            matrix[getIndex('T')][getIndex('K')] = 0.005;
            matrix[getIndex('T')][getIndex('M')] = 0.005;
            matrix[getIndex('T')][getIndex('F')] = 0.00250;
            matrix[getIndex('T')][getIndex('P')] = 0.005;
            matrix[getIndex('T')][getIndex('S')] = 0.020;
            matrix[getIndex('T')][getIndex('T')] = 0.320;
            matrix[getIndex('T')][getIndex('W')] = 0.00250;
            matrix[getIndex('T')][getIndex('Y')] = 0.00250;
            matrix[getIndex('T')][getIndex('V')] = 0.000;

            matrix[getIndex('W')][getIndex('A')] = 0.00125;
            matrix[getIndex('W')][getIndex('R')] = 0.00125;
            matrix[getIndex('W')][getIndex('N')] = 0.00062;
            matrix[getIndex('W')][getIndex('D')] = 0.00062; 
            matrix[getIndex('W')][getIndex('C')] = 0.00250;
            matrix[getIndex('W')][getIndex('Q')] = 0.00250;
            matrix[getIndex('W')][getIndex('E')] = 0.00125;
            matrix[getIndex('W')][getIndex('G')] = 0.00250;
            matrix[getIndex('W')][getIndex('H')] = 0.00250;
            matrix[getIndex('W')][getIndex('I')] = 0.00125;
            matrix[getIndex('W')][getIndex('L')] = 0.00250;
            matrix[getIndex('W')][getIndex('K')] = 0.00125;
            matrix[getIndex('W')][getIndex('M')] = 0.005;
            matrix[getIndex('W')][getIndex('F')] = 0.020;
            matrix[getIndex('W')][getIndex('P')] = 0.00062;
            matrix[getIndex('W')][getIndex('S')] = 0.00125;
            matrix[getIndex('W')][getIndex('T')] = 0.00250;
            // This is the largest diagonal in the table, so a lookup of ('W','W') returns 20.48,
            // far above any off-diagonal entry.
            matrix[getIndex('W')][getIndex('W')] = 20.48;
            matrix[getIndex('W')][getIndex('Y')] = 0.040;
            matrix[getIndex('W')][getIndex('V')] = 0.00125;

            matrix[getIndex('Y')][getIndex('A')] = 0.0025;
            matrix[getIndex('Y')][getIndex('R')] = 0.0025;
            matrix[getIndex('Y')][getIndex('N')] = 0.0025;
            matrix[getIndex('Y')][getIndex('D')] = 0.00125;
            matrix[getIndex('Y')][getIndex('C')] = 0.00250;
            matrix[getIndex('Y')][getIndex('Q')] = 0.005;
            matrix[getIndex('Y')][getIndex('E')] = 0.0025;
            matrix[getIndex('Y')][getIndex('G')] = 0.00125;
            matrix[getIndex('Y')][getIndex('H')] = 0.040;
            matrix[getIndex('Y')][getIndex('I')] = 0.005;
            matrix[getIndex('Y')][getIndex('L')] = 0.005;
            matrix[getIndex('Y')][getIndex('K')] = 0.00250;
            matrix[getIndex('Y')][getIndex('M')] = 0.005;
            matrix[getIndex('Y')][getIndex('F')] = 0.080;
            matrix[getIndex('Y')][getIndex('P')] = 0.00125;
            matrix[getIndex('Y')][getIndex('S')] = 0.00250;
            matrix[getIndex('Y')][getIndex('T')] = 0.00250;
            matrix[getIndex('Y')][getIndex('W')] = 0.040;
            matrix[getIndex('Y')][getIndex('Y')] = 1.280;
            matrix[getIndex('Y')][getIndex('V')] = 0.005;

            // Row 'V' is the last one assigned. It holds 0.000 toward both 'A' and 'T', so neither
            // is ever drawn as a substitute for 'V'.
            matrix[getIndex('V')][getIndex('A')] = 0.000;
            matrix[getIndex('V')][getIndex('R')] = 0.00125;
            matrix[getIndex('V')][getIndex('N')] = 0.00125;
            matrix[getIndex('V')][getIndex('D')] = 0.00125; 
            matrix[getIndex('V')][getIndex('C')] = 0.005;
            matrix[getIndex('V')][getIndex('Q')] = 0.0025;
            matrix[getIndex('V')][getIndex('E')] = 0.0025;
            matrix[getIndex('V')][getIndex('G')] = 0.00125;
            matrix[getIndex('V')][getIndex('H')] = 0.00125;
            matrix[getIndex('V')][getIndex('I')] = 0.080;
            matrix[getIndex('V')][getIndex('L')] = 0.020;
            matrix[getIndex('V')][getIndex('K')] = 0.0025;
            matrix[getIndex('V')][getIndex('M')] = 0.020;
            matrix[getIndex('V')][getIndex('F')] = 0.005;
            matrix[getIndex('V')][getIndex('P')] = 0.0025;
            matrix[getIndex('V')][getIndex('S')] = 0.0025;
            matrix[getIndex('V')][getIndex('T')] = 0.000;
            matrix[getIndex('V')][getIndex('W')] = 0.00125;
            matrix[getIndex('V')][getIndex('Y')] = 0.005;
            matrix[getIndex('V')][getIndex('V')] = 0.160;

            // Built only after all the assignments above, with one running-sum row per matrix row,
            // 26 in all.
            cumulativeProbabilities = new double[matrix.Length][];
            for(int i = 0; i < cumulativeProbabilities.Length; i++)
            {
                // Same length as the matrix row, so index j lines up with the letter fromIndex(j)
                // returns in getRandomSubstitution.
                cumulativeProbabilities[i] = new double[matrix[i].Length];
                for(int j = 0; j < cumulativeProbabilities[i].Length; j++)
                {
                    // Zeroing the diagonal gives the letter's own slot zero width. The running sum
                    // does not rise there, so the scan cannot stop on it, while the matrix keeps
                    // its diagonal for lookups.
                    double val = i == j ? 0 : matrix[i][j]; //don't allow a into a
                    // The first column has no predecessor, so it starts the sum; reading j - 1
                    // here would index -1.
                    if(j == 0)
                    {
                        cumulativeProbabilities[i][j] = val;
                    }
                    else
                    {
                        // Adds this column's weight to the previous total. Since no weight is
                        // negative, the row stays non-decreasing; for row 'A' it runs 0, 0, 0,
                        // then 0.0025 at 'D' and 0.0075 at 'E', ending at 0.07375.
                        cumulativeProbabilities[i][j] = val + cumulativeProbabilities[i][j - 1];
                    }
                }
            }
        }
    }
}
