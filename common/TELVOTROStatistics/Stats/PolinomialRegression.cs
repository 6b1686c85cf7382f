/*
 * Evaluates a polynomial whose coefficients run from the highest power down and writes it as
 * legend text; without stored points, getXValues and getYValues return null.
 */
using System.Collections.Generic;

namespace TELVOTROStatistics.Stats
{
    /// <summary>
    /// A polynomial given by its coefficients, highest power first and the intercept last:
    /// { 2, 0, 1 } is y = 2 * x^2 + 1.
    /// </summary>
    public class PolinomialRegression : ARegression
    {
        private readonly double[] coefficients;

        public PolinomialRegression(double[] coefficients)
        {
            this.coefficients = coefficients;
        }

        public override double predict(double x)
        {
            // Horner's scheme.
            double y = 0;
            foreach (double c in coefficients)
            {
                // Multiplies by x, then adds the next coefficient: { 2, 0, 1 } at x = 3 gives 2,
                // 6, 19.
                y = y * x + c;
            }
            return y;
        }

        public override string ToString()
        {
            List<string> terms = new List<string>();
            for (int i = 0; i < coefficients.Length; i++)
            {
                int power = coefficients.Length - 1 - i;
                // Zero coefficients stay in the text: { 2, 0, 1 } reads y = 2 * x^2 + 0 * x + 1.
                terms.Add(coefficients[i] + (power == 0 ? "" : power == 1 ? " * x" : " * x^" + power));
            }
            return "y = " + string.Join(" + ", terms);
        }
    }
}
