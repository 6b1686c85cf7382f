/*
 * Turns a matched data point into the intensity written into an ion trace. The cutoff variant
 * subtracts the cutoff from intensities above it, and the no-correction variant keeps them
 * unchanged. Both replace a null, unmatched or at-or-below-cutoff point with a small random value
 * when noise imputation is allowed, and with zero otherwise. The Random comes from the caller, so
 * a seeded generator makes imputed values repeatable.
 */
using System;

namespace ProteomicsTools.MSAlgorithms.XICConstruction
{
    public abstract class IntensityCorrection
    {
        protected readonly Random rand;
        protected readonly float cutoff;

        public abstract float getIntensity(MSDataPoint point);

        public IntensityCorrection(Random rand, float cutoff)
        {
            this.rand = rand;
            this.cutoff = cutoff;
        }

        public float Cutoff
        {
            get { return cutoff; }
        }
    }

    public class CutoffIntensityCorrection : IntensityCorrection
    {
        protected bool allowNoiseImpute = true;

        public CutoffIntensityCorrection(Random rand, float cutoff, bool allowNoiseImpute) : base(rand, cutoff) {
            this.allowNoiseImpute = allowNoiseImpute;
        }

        public override float getIntensity(MSDataPoint point)
        {
            float adjustedIntensity = 0;
            // Example with cutoff 2: a matched point of intensity 10 yields 8, while intensity 2
            // is not above the cutoff and falls through to the imputation branch.
            if (point != null && point.match && point.intensity > cutoff)
            {
                adjustedIntensity = point.intensity - cutoff;
            }
            else if (allowNoiseImpute) {
                // Imputed values lie in [0.001, 1.001), so an imputed point is never exactly zero.
                adjustedIntensity = ((float)rand.NextDouble() + 0.001f);
            }
            return adjustedIntensity;
        }
    }

    public class NoIntensityCorrection : CutoffIntensityCorrection
    {
        public NoIntensityCorrection(Random rand, float cutoff, bool allowNoiseImpute) : base(rand, cutoff, allowNoiseImpute) { }
        public override float getIntensity(MSDataPoint point)
        {
            float adjustedIntensity = 0;
            if (point != null && point.match && point.intensity > cutoff)
            {
                adjustedIntensity = point.intensity;
            }
            else if (allowNoiseImpute) {
                adjustedIntensity = ((float)rand.NextDouble() + 0.001f); 
            }
            return adjustedIntensity;
        }
    }
}
