using System;
using System.Collections.Generic;
using System.Linq;
using ProteomicsUtil;
using ProteomicsTools.Molecule;
using ProteomicsTools.MSAlgorithms.Interfaces;
using System.Threading.Tasks;
using MassRecalibrationLibrary;
using MathNet.Numerics;
using BGSMSEnums;
using FragLib.TransferObjects;

namespace ProteomicsTools.MSAlgorithms
{
    /// <summary>
    /// This implementation of the Andromeda Score taken from the original paper.
    /// 
    /// The score is related to the binomial distribution (the probability to observe at least k successes in n trails, having a probability p for a success),
    /// where n is the number of available peaks in the spectrum and k is the number of observed peaks that are representing expected fragments of a peptide.
    /// The lower the probability, the better (with increasing scores), because it is easier to observe supporting peaks with a given chance rather than the other way around, 
    /// which is considered to be just coincidence. The Binomial distribution (probability of observing k events/successes) gives us then the probability of observing k and more successes, 
    /// which is the cumulative sum of all binomial observation of events with at least k successes. The probability of success is initialized with 1% = 0.01. The nature of the probability,
    /// alters how good or bad a hit is, as can be seen in the table below (n=50)
    /// k  2      3     4    5     6    7     8     9    10    11    12    13    14    15    16     17     18
    /// p1 2.5  29.4   209  1312   7326   37442 171231 715476 2750900 9817080 32783224 103785286 309329424 870551401 2317050109 5872191067 13881092156
    /// p2 8.82   327  4182  34061 226926  1318453  6861345 32777208 143729274 584661386 2204047206 7725040785 25350900043 76856011147 219387580086 597719937863 1561064775375
    /// Obviously, k=2 is a pretty bad score, in case the total number of events is just 50. Note, that since we search for the highest score with by raising rank, it can 
    /// be interpreted as don't count the peaks at ranks that add just a few supporting peaks. We only count matching peaks up to the highest rank that obtains the perfect result
    /// for the utilized rank and its number of observed fragments.
    /// </summary>
    public class AndromedaScore
    {
        private IFragmentCalculator frg_calc;       
        private LossType[] losstypes;

        /// <summary>
        /// Only feature ranks below this count as matches. It also sets the first dimension of
        /// PRECOMPUTEDSCORES.
        /// </summary>
        private readonly int TOP_N_FILTER = 20; //only top20 peaks are considered valid rank matches
        private double[][] binomialMatrix;

        /// <summary>
        /// quick accessor for all possible mean probabilities that a given size of peaks represent real fragment positions
        /// top distinction limit in this list is lets say an w/q solved protein, HeLa, lets say opposite it can be a synthetic peptide or a phosphorylation/acetylation,
        /// great sequencing hit. 
        /// </summary>
        private double[][][] PRECOMPUTEDSCORES;

        /// <summary>
        /// Default recalibration used when the constructor or the setter is given null.
        /// </summary>
        MassRecalibrationLibrary.AMassRecalibration massCalibration = MassRecalibrationLibrary.AMassRecalibration.getDefaultCalibrationObject(MassAnalyzerType.Any, VendorType.ABSciex);

        public AndromedaScore(IFragmentCalculator frgCalculator, MassRecalibrationLibrary.AMassRecalibration massCalibration = null)
        {
            this.frg_calc = frgCalculator;    
            this.losstypes = CommonFragmentLossTypesFactory.getInstance().getCommonLossTypes(true); //loss types to check, in addition arbitrary combinations possible
            if (massCalibration != null)
                this.massCalibration = massCalibration;
                        
            //factorial pre-computes:
            buildBinomialMatrix(400);
            // Needs binomialMatrix already built, because computeScore reads it through Binomial.
            initScores();
        }


        public AMassRecalibration MassCalibration
        {
            set { 
                // A null value is ignored so the current calibration is kept.
                if(value != null) massCalibration = value;
            }
        }

        private void buildBinomialMatrix(int size)
        {                        
            binomialMatrix = new double[size][];
            // Each iteration writes only its own row, so the parallel fill needs no locking.
            Parallel.For(0, size, n =>
            {
                binomialMatrix[n] = new double[size];
                for (int k = 0; k < binomialMatrix[n].Length; k++)
                {
                    binomialMatrix[n][k] = MathNet.Numerics.SpecialFunctions.Binomial(n, k);
                }
            });            
        }

        public double Binomial(int n, int k)
        {
            // Both n and k are checked against the row count, which is valid because the matrix is
            // square.
            if (n >= binomialMatrix.Length || k >= binomialMatrix.Length)
            {
                return MathNet.Numerics.SpecialFunctions.Binomial(n, k); //revert to direct computation, overflow may occur!
            }
            else return binomialMatrix[n][k];
        }

        /// <summary>
        /// Computes binomial scores for a given feature ensemble and saves matching fragments in the given peptideIons list
        /// </summary>        
        /// <param name="ranked_consensus">masspectrum data to investigate</param>
        /// <param name="peptideIons">the set of all fragments possible for the given peptide</param>
        /// <returns>a binomial based score</returns>
        public double score(Dictionary<int, List<Scoring.RankedMSFeature>> ranked_consensus, double rt, string strippedSequence, List<FragmentIon> peptideIons)
        {            
            // Starts at double.Epsilon rather than 0, so an empty spectrum or one with no matches
            // still yields a tiny positive score.
            double score = double.Epsilon;
            int count = 0;
            foreach (var key in ranked_consensus)
            {
                count += key.Value.Count; 
            }
            List<FragmentIon> allIons = peptideIons;
            
            int comps = allIons.Count;
            //matchedIonsFirstPass are all ions having matching partners in observed data (disregards loss types and advanced filtering in this Func!)
            List<FragmentIon> matchedIonsFirstPass = new List<FragmentIon>(allIons.Count);
            if (count > 0)
            {
                int[] rankMatches = getRankMatches(ranked_consensus, allIons, massCalibration, rt, matchedIonsFirstPass);
                // First pass uses only the plain ions, with comps set to their count.
                double maxScore = getMaxScore(rankMatches, count, comps);

                score = maxScore;

                if (losstypes.Length > 0 && matchedIonsFirstPass.Count > 0)//this check the first pass, generates more candidates by applying loss types on those ions
                {
                    // Loss variants are built only from ions that already matched, which keeps the
                    // second candidate list small.
                    List<FragmentIon> additionalLossTypes = generateSecondPassLossTypeFragmentIons(matchedIonsFirstPass, strippedSequence);

                    // The number of trials grows by the added loss ions, so the second-pass score
                    // reflects the larger search space.
                    comps = additionalLossTypes.Count + allIons.Count;
                    //attention: allIonsCopy must in front because otherwise the unmatched plain eligible ions would lead to wrong matches if comps get too small,
                    //add loss type ions
                    additionalLossTypes.AddRange(matchedIonsFirstPass);

                    List<FragmentIon> matchedIonsSecondPass = new List<FragmentIon>(additionalLossTypes.Count);
                    rankMatches = getRankMatches(ranked_consensus, additionalLossTypes, massCalibration, rt, matchedIonsSecondPass);
                    double score2hits = getMaxScore(rankMatches, count, comps);
                    // The loss-aware result replaces the first pass only when it scores strictly
                    // higher.
                    if (score2hits > maxScore)
                    {
                        score = score2hits;
                        matchedIonsFirstPass = matchedIonsSecondPass;
                    }
                }
            }

            // An underflowed tail sum gives log10(0), which maps to infinity and is turned into
            // the epsilon floor here.
            if (double.IsInfinity(score)) return double.Epsilon;
            return score;
        }

        /// <summary>
        /// Generates a set of potential FragmentIons by applying available LossTypes to the given FragmentIon objects
        /// </summary>
        /// <param name="firstPassMatchingIons">all given ions are first time matching partners</param>
        /// <returns>all possible combinations of given FragmentIons and all available LossTypes</returns>
        private List<FragmentIon> generateSecondPassLossTypeFragmentIons(List<FragmentIon> firstPassMatchingIons, string strippedSequence)
        {
            List<FragmentIon> secondPassFragmentIons = new List<FragmentIon>(firstPassMatchingIons.Count * losstypes.Length);
            foreach (var p in firstPassMatchingIons)
            {
                for (int i = 0; i < losstypes.Length; i++)
                {                    
                    LossType loss = losstypes[i];
                    if (loss == null) continue;
                    // Plain losses add nothing. Existing non-None losses on an ion are merged with
                    // the new one into a combined loss type.
                    if (loss.CommonLossType == CommonLossTypes.None) continue; //combine loss types other than none only
                    if (CommonFragmentLossTypesFactory.getInstance().allowLoss(loss, strippedSequence, p, -1, null))
                    {
                        LossType newLoss;
                        if (p.LossType.CommonLossType == CommonLossTypes.None)
                        {
                            newLoss = loss;
                        }
                        else
                        {
                            newLoss = CommonFragmentLossTypesFactory.getInstance().getNewLossType(new List<LossType>() { p.LossType, loss });
                        }
                                                
                        double mzNew = frg_calc.getLosstypeMzFromIon(p.Mass, p.Type, p.Charge, newLoss);
                        FragmentIon n = new FragmentIon(p.Type, p.Position, mzNew, p.Charge, newLoss);
                        secondPassFragmentIons.Add(n);
                    }
                }
            }
            return secondPassFragmentIons;
        }


        /// <summary>
        /// counts the matching peaks of ranked_consensus per rank for the given ions, correcting the expected
        /// m/z for the known variation in location based on raw-file, intensity, and m/z.
        /// </summary>
        /// <param name="ranked_consensus">investigated mass spectrum</param>
        private int[] getRankMatches(Dictionary<int, List<Scoring.RankedMSFeature>> ranked_consensus, List<FragmentIon> ions, AMassRecalibration massCalibration, double rt, List<FragmentIon> allMatchedIons)
        {
            // Count of matched ions per feature rank, for ranks below TOP_N_FILTER.
            int[] curRank = new int[TOP_N_FILTER];
            int maxRank = 0;
            foreach (var fragment in ions)
            {
                double fragmentMass = MSUtil.getMass(fragment.Mz, fragment.Charge);
                // Hash neighbours mz-1 to mz+1 are searched so a fragment near a bucket border
                // still finds its peak.
                int mz = FeatureDetectionUtil.MassToHash(fragmentMass);
                double smallest = double.MaxValue;
                Scoring.RankedMSFeature mostCloselyRankedPeak = null;
                
                for (int i = mz - 1; i <= mz + 1; i++)
                {
                    List<Scoring.RankedMSFeature> next = null;
                    if (ranked_consensus.TryGetValue(i, out next))
                    {
                        foreach (var feature in next)
                        {
                            //apply the proper charge to the mass and adjust it for a learned global mass shift and write to AdjustedMasses array
                            //in some cases the machine is consistently off - this method compensates by learning what expeimental data looks like                            
                            double featureMz = feature.MZ;
                            // The expected m/z is rebuilt at the feature's own charge, so a
                            // fragment can match a peak of any charge.
                            double theoreticalMz = MSUtil.applyCharge(fragmentMass, feature.Charge);
                            double adjustedMass = massCalibration.getRecalibratedMass(theoreticalMz, rt);
                            double tolerance = massCalibration.getTolerance(adjustedMass, rt);
                            double delta = Math.Abs(featureMz - adjustedMass);

                            //choose closest one experimental feature to the expected adjusted mass/charge
                            //if the feature is outside the tolerance range quit
                            if (delta < smallest && delta < tolerance)
                            {
                                mostCloselyRankedPeak = feature;
                                smallest = delta;
                            }                            
                        }
                    }
                }

                //total of 20 peaks possible..
                if (mostCloselyRankedPeak != null && mostCloselyRankedPeak.Rank < curRank.Length)
                {
                    FragmentIon matchingIon = fragment.copy();
                    // The stored copy takes the charge and m/z of the matched peak, not those of
                    // the predicted ion.
                    matchingIon.Charge = mostCloselyRankedPeak.Charge;
                    matchingIon.Mz = MSUtil.applyCharge(fragmentMass, mostCloselyRankedPeak.Charge);
                    matchingIon.MeasuredIntensity = mostCloselyRankedPeak.Feature.MonoIsotopic.Intensity;
                    matchingIon.MeasuredMz = (float)mostCloselyRankedPeak.MZ;
                    allMatchedIons.Add(matchingIon);
                    
                    curRank[mostCloselyRankedPeak.Rank]++;
                    maxRank = Math.Max(maxRank, mostCloselyRankedPeak.Rank);
                }
            }
            // The result is trimmed to the highest matched rank. Ranks beyond it add no matches,
            // so they cannot raise the score.
            int[] copy = new int[maxRank + 1];
            Buffer.BlockCopy(curRank, 0, copy, 0, copy.Length * sizeof(int));
            return copy;
        }
        
        /// <summary>
        /// Based on an underlying binomial distribution, this Function calculates the rank dependent scores,
        /// while progressing in the process by raising the rank one directly cumulative adds up the rank matches,
        /// which represent an observed peak as representative fragment.
        /// </summary>
        /// <param name="qMatches">array of rank matches, besides the actual value lying at a given position it is currently held for all following positions by a limit of q</param>
        /// <param name="N">total real number of peaks in spectrum</param>
        /// <param name="totalNrOfIons">number of peptide fragment ions considered</param>
        /// <returns>propability that we can assume the matching fragment observations to be the fragments of the species of interest</returns>
        private double getMaxScore(int[] qMatches, int N, int totalNrOfIons)
        {
            double score = double.Epsilon;   
            double[] rankScores = new double[qMatches.Length];
            
            // Rank 0 is never scored on its own, but its count still enters the cumulative sum at
            // q = 1.
            for (var q = 1; q < qMatches.Length; q++)//start at 1, because there is no rank 0
            {
                
                // Changes the caller's array in place into running totals, so k is the number of
                // matches at rank q or better.
                qMatches[q] += qMatches[q - 1]; //cumulative sum
                var k = qMatches[q];

                double currentScore = 0.0;
                // Falls back to direct computation outside the table, for example when 400 or more
                // ions are considered or when k >= n.
                if (q < PRECOMPUTEDSCORES.Length && totalNrOfIons < PRECOMPUTEDSCORES[q].Length && k < PRECOMPUTEDSCORES[q][totalNrOfIons].Length)
                {
                    currentScore = PRECOMPUTEDSCORES[q][totalNrOfIons][k];
                }
                else
                {
                    currentScore = computeScore(q, totalNrOfIons, k);
                }

                //always choose maximum score to not privilege smaller cumulative segments near rank 0
                score = Math.Max(score, currentScore);
                
                //maxQ experiments keep track of the score at each rank
                if (q < rankScores.Length) rankScores[q] = currentScore;
            }
            return score;
        }

        /// <summary>
        /// -10·log10 of the binomial tail P(X &gt;= k) for n trials with success probability q/100.
        /// For example q=1, n=50, k=2 gives a tail of about 0.089 and a score of about 10.5.
        /// </summary>
        private double computeScore(int q, int n, int k)
        {
            // number of possible combinations of a rank
            double upperBound = 0.0;

            //high charge can have more naturally occurring ion number, the chance is similar to those in the predicted database
            for (var i = k; i <= n; i++)
            {
                double binomialComb = Binomial(n, i);
                //binomial distribution for this specific union of combinations of peaks and matches
                double layer = binomialComb * Math.Pow(q / 100.0, i) * Math.Pow(1.0 - (q / 100.0), n - i);

                upperBound += layer;
            }
            return Math.Log10(upperBound) * -10.0;
        }

        private void initScores()
        {
            PRECOMPUTEDSCORES = new double[TOP_N_FILTER][][];
            // Row 0 is skipped because rank 0 is never scored. getMaxScore only reads rows from q
            // = 1.
            Parallel.For(1, PRECOMPUTEDSCORES.Length, q =>
            {
                PRECOMPUTEDSCORES[q] = new double[400][];                
                for (int n = 0; n < PRECOMPUTEDSCORES[q].Length; n++)
                {
                    // Row n has length n, so k = n is not cached and goes through computeScore.
                    PRECOMPUTEDSCORES[q][n] = new double[n];
                    for (int k = 0; k < PRECOMPUTEDSCORES[q][n].Length; k++)
                    {
                        PRECOMPUTEDSCORES[q][n][k] = computeScore(q, n, k);                        
                    }
                }
            });            
        }
    }
}
