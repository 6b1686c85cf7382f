/*
 * Runs a one-sided binomial enrichment test for every GO term that a subclass puts into
 * EnrichmentResults. It compares how many candidate proteins carry the term with how many the
 * background proteome predicts. TestGOTermsForOverOrUnderrepresentation drives a fixed sequence of
 * steps, and each step fills further fields of the shared GOTermResults objects: counts,
 * background probability, expected count, p-value, Bonferroni and Benjamini-Hochberg adjustments,
 * fold enrichment and direction. Subclasses decide which GO IDs get a result, how candidate counts
 * are taken and how the background probability is computed. The base class does the statistics,
 * working in log space so that large factorials do not overflow.
 */
using ProteomicsTools.TransferObjects;
using ProteomicsTools.TransferObjects.GOManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProteomicsTools.GOEnrichment.Process
{
    abstract class GOEnrichmentCheckerAbstract
    {
        #region Props & Members

        protected int ComparisonNo { get; set; }
        protected string ComparisonName { get; set; }
        public Dictionary<String, GOTerm> GOTerms { get; set; }
        /// <summary>
        /// Maps each GO ID to the set of protein IDs annotated with it; Background has the same
        /// shape for the whole background proteome.
        /// </summary>
        protected Dictionary<string, HashSet<string>> Candidates { get; set; }
        protected Dictionary<string, HashSet<string>> Background { get; set; }
        public Dictionary<string, GOTermResults> EnrichmentResults { get; set; }
        /// <summary>
        /// Distinct proteins across all Background sets, not the sum of set sizes: a protein
        /// annotated with three terms counts once.
        /// </summary>
        protected int TotalNoOfBackgroundProteins { get; set; }
        /// <summary>
        /// Distinct proteins across all Candidates sets; it is the n of every binomial test, so it
        /// must be set before p-values are computed.
        /// </summary>
        private int TotalNoOfCandidateProteins { get; set; }

        private double SignificanceCutoffForPValues { get; set; }
        private double _SignificanceCutoffForQValues;

        internal double SignificanceCutoffForQValues
        {
            get { return _SignificanceCutoffForQValues; }
            set { _SignificanceCutoffForQValues = value; }
        }


        #endregion Props & Members

        #region CTOR

        /// <summary>
        /// The dictionaries are stored as references, so later changes by the caller are seen here;
        /// goGraph must not be null because its terms are read at once.
        /// </summary>
        public GOEnrichmentCheckerAbstract(
            int comparisonNo,
            string comparisonName,
            Dictionary<string, HashSet<string>> candidates,
            Dictionary<string, HashSet<string>> background,
            GeneOntology goGraph)
        {
            ComparisonNo = comparisonNo;
            ComparisonName = comparisonName;
            Candidates = candidates;
            Background = background;
            EnrichmentResults = new Dictionary<string, GOTermResults>();
            SignificanceCutoffForPValues = 0.05;
            SignificanceCutoffForQValues = 0.05;
            GOTerms = goGraph.getAllTerms();
        }


        /// <summary>
        /// Leaves every collection null, so the properties must be assigned before
        /// TestGOTermsForOverOrUnderrepresentation is called.
        /// </summary>
        public GOEnrichmentCheckerAbstract()
        { }

        #endregion CTOR

        #region Methods

        /// <summary>
        /// The order matters: results must exist before counting, and expected counts need the
        /// background probability and both totals. P-values need the expected counts to pick a
        /// tail, and both corrections need every p-value.
        /// </summary>
        public List<GOReportEntry> TestGOTermsForOverOrUnderrepresentation()
        {
            CreateEnrichmentResults();
            CountBackgroundProteinsForEachGOTerm();
            CountCandidateProteinsForEachGOTerm();
            CalculateNoOfExpectedCandidateProteins();
            CalculatePValues_Parallel();

            // Bonferroni and Benjamini-Hochberg only read Pvalue and write separate fields, so
            // they can run in either order.
            AdjustPvalues_BonferroniCorrection();
            CalculateAdjustedPvalues_BenjaminiHochberg();  // Benjamini-Hochberg
            CalculateFoldEnrichment();
            GetOverOrUnderrepresentation();

            //Compile result object
            List<GOReportEntry> reportResult = CreateListWithResults();
            return reportResult;
        }

        abstract protected void CreateEnrichmentResults();

        abstract protected void CountCandidateProteinsForEachGOTerm();

        /// <summary>
        /// Takes the namespace from the term of the first candidate GO ID and uses it for every
        /// result; it throws when Candidates is empty or that ID is missing from GOTerms.
        /// </summary>
        protected GONamespace GetCurrentNameSpace()
        {
            string GOID_firstEntryInSelectedGO = this.Candidates.First().Key;
            GONamespace currentNamespace = GOTerms[GOID_firstEntryInSelectedGO].NameSpace;
            return currentNamespace;
        }

        private void CountBackgroundProteinsForEachGOTerm()
        {
            foreach (String GOID in this.EnrichmentResults.Keys)
            {
                // Indexes Background directly, so every GO ID in EnrichmentResults must also be a
                // Background key, or a KeyNotFoundException is thrown.
                EnrichmentResults[GOID].ProteinCountInBGProteome = Background[GOID].Count();
            }
        }

        private void CountTotalUniqueProteinsFromBackgroundProteome()
        {
            TotalNoOfBackgroundProteins = GetUniqueProteinsFromBackgroundProteome().Count;
        }

        private HashSet<string> GetUniqueProteinsFromBackgroundProteome()
        {
            HashSet<string> UniqueProteins = new HashSet<string>();

            foreach (KeyValuePair<string, HashSet<string>> entry in this.Background)
            {
                string goID = entry.Key;

                HashSet<string> proteinIDsForThisGOID = entry.Value;

                UniqueProteins.UnionWith(proteinIDsForThisGOID);
            }
            return UniqueProteins;
        }

        abstract protected void CalculateProbabilityForGOTermInBG();

        private void CalculateNoOfExpectedCandidateProteins()
        {
            // The background total has to be set first, because the subclass divides by it when it
            // computes the per-term probability.
            CountTotalUniqueProteinsFromBackgroundProteome();
            CalculateProbabilityForGOTermInBG();

            CountTotalUniqueProteinsInCandidates();

            foreach (KeyValuePair<string, GOTermResults> kv in this.EnrichmentResults)
            {
                String GOID = kv.Key;
                GOTermResults goTermResults = kv.Value;
                // Example: a term with background probability 0.025 and 200 distinct candidate
                // proteins gets 0.025 × 200 = 5 expected candidates.
                goTermResults.ProteinCountInCandidatesExpected = goTermResults.ProbabilityInBGProteome * TotalNoOfCandidateProteins;
            }
        }


        private void CountTotalUniqueProteinsInCandidates()
        {
            TotalNoOfCandidateProteins = GetUniqueProteinsFromCandidates().Count;
        }

        private HashSet<string> GetUniqueProteinsFromCandidates()
        {
            HashSet<string> UniqueProteins = new HashSet<string>();

            foreach (KeyValuePair<string, HashSet<string>> entry in this.Candidates)
            {
                string goID = entry.Key;
                HashSet<string> proteinIDsForThisGOID = entry.Value;
                UniqueProteins.UnionWith(proteinIDsForThisGOID);
            }

            return UniqueProteins;
        }

        private void CalculatePValues_Parallel()
        {
            // Each task writes only to its own GOTermResults and only reads the totals, which are
            // fixed by now; ToList takes a snapshot of the values to iterate.
            System.Threading.Tasks.Parallel.ForEach(EnrichmentResults.Values.ToList(),
                  entry => { CalculatePValues_InsideParallelForeach2(entry); }
              );
        }

        private void CalculatePValues_InsideParallelForeach2(GOTermResults goTermResults)
        {
            #region calc sum of Bimomial porbabilites
            int candidateProteinsInGOTerm = goTermResults.ProteinCountInCandidates;
            int candidateProteinTotalNo = this.TotalNoOfCandidateProteins;
            double goTermProbability = goTermResults.ProbabilityInBGProteome;

            int observedCandidateProteinCount = goTermResults.ProteinCountInCandidates;
            double expectedCandidateProteinCount = goTermResults.ProteinCountInCandidatesExpected;
            double sum_binomialProbabilities = 0d;

            // Over-representation uses the upper tail P(X ≥ observed) over k = observed..n.
            // Example: n = 10, p = 0.1 (expected 1), observed 3 gives 1 − 0.9298 ≈ 0.070.
            if (observedCandidateProteinCount > expectedCandidateProteinCount)
            {
                sum_binomialProbabilities =
                    SumProbabilitiesFromLowerToUpperLimit(candidateProteinsInGOTerm, candidateProteinTotalNo, candidateProteinTotalNo, goTermProbability);
            }
            else if (observedCandidateProteinCount < expectedCandidateProteinCount || observedCandidateProteinCount == expectedCandidateProteinCount)
            {
                // Under-representation and the equal case use the lower tail P(X ≤ observed),
                // summed over k = 0..observed.
                sum_binomialProbabilities = SumProbabilitiesFromLowerToUpperLimit(0, candidateProteinsInGOTerm, candidateProteinTotalNo, goTermProbability);

            }

            // The p-value is one-sided in whichever direction the observed count lies; the
            // direction itself is stored later by GetOverOrUnderrepresentation.
            goTermResults.Pvalue = sum_binomialProbabilities;// over or under not determined here
            #endregion calc sum of Bimomial porbabilites
        }

        /// <summary>
        /// Adds the binomial probabilities for every k from lowerLimit to upperLimit inclusive. It
        /// stops with NaN as soon as a term, or the sum accumulated so far, falls outside [0, 1] or
        /// is not finite.
        /// </summary>
        private double SumProbabilitiesFromLowerToUpperLimit(int lowerLimit, int upperLimit, int n, double p)
        {
            double sum = 0;

            for (int k = lowerLimit; k <= upperLimit; k++)
            {

                double partialPValue = CalculatePartialPValue_UsingLogForProbabilitiesAndBinomCoeff(p, n, k);

                if (
                    IsWeirdValueForPValueCalculation(partialPValue)
                    || IsWeirdValueForPValueCalculation(sum))
                {
                    return double.NaN; //NaN values are not included in Benjamini-Hochberg adjustment
                }

                sum += partialPValue;

            }
            return sum;
        }

        private bool IsWeirdValueForPValueCalculation(double pValue)
        {
            return double.IsNaN(pValue)
                || pValue < 0
                || pValue > 1
                || double.IsInfinity(pValue);
        }

        private void SetToNonNullNumberIfTooCloseToZero(double pValue)
        {
            pValue = Math.Max(pValue, Double.Epsilon);
        }


        /// <summary>
        /// Computes the binomial probability C(n,k)·p^k·(1−p)^(n−k) as exp(ln C(n,k) + ln of the
        /// probability part), so the large factorials never appear as plain numbers. A NaN from
        /// either log helper passes through as NaN.
        /// </summary>
        internal double CalculatePartialPValue_UsingLogForProbabilitiesAndBinomCoeff(double p, int n, int k)
        {
            double partialPValue;
            double ln_Prob = CalculateLogProbabilities(p, n, k);
            double ln_BinomialCoeff = GetLogBinomialCoefficient(n, k) + ln_Prob;
            partialPValue = Math.Pow(Math.E, ln_BinomialCoeff);


            // An exp that underflows to 0 is raised to Double.Epsilon, the smallest positive
            // double, so a term that is merely tiny is never lost as exactly zero.
            if (partialPValue == 0)
            {
                partialPValue = Math.Max(partialPValue, Double.Epsilon);
            }


            return partialPValue;
        }

        #region logOperations
        /// <summary>
        /// k·ln p + (n−k)·ln(1−p). When p is 0 or 1 this is always NaN or −∞, and when n is 0 it is
        /// 0. All of these cases end up as NaN here, so such terms get a NaN p-value.
        /// </summary>
        internal static double CalculateLogProbabilities(double p, int n, int k)
        {
            double ln_Prob = k * Math.Log(p) + (n - k) * Math.Log(1 - p);

            if (double.IsNaN(ln_Prob) //short if for hight k 
                || ln_Prob >= 0 // ln of zero does not exist
                || double.IsInfinity(ln_Prob))
            {
                ln_Prob = double.NaN; //Solution to because log celing was sometimes reached (floating point error)
            }

            return ln_Prob;
        }

        /// <summary>
        /// For k = 0 the result is ln 1 = 0 and for k = 1 it is ln n. Larger k goes to the
        /// factorial-based helper, and n = 0 always yields NaN.
        /// </summary>
        public static double GetLogBinomialCoefficient(int n, int k)
        {
            double ln_BinomialCoeff = 0;
            if (k == 0)
            {
                ln_BinomialCoeff = Math.Log(1);
            }
            else if (k == 1)
            {
                ln_BinomialCoeff = Math.Log(n);//x!=0
            }
            else
            {
                ln_BinomialCoeff = CalculateLogBinomialCoefficient_StirlingsApprox(n, k);
            }

            if (n == 0
                || double.IsNaN(ln_BinomialCoeff)
                || double.IsInfinity(ln_BinomialCoeff))
            {
                ln_BinomialCoeff = double.NaN; //Solution to because log celing was sometimes reached (floating point error)
            }

            return ln_BinomialCoeff;
        }

        private static double CalculateLogBinomialCoefficient_StirlingsApprox(int n, int k)
        {
            double ln_BinomialCoeff = 0;
            // Below 100 the factorials are summed exactly; from 100 upward Stirling's
            // approximation is used. Example: ln C(5,2) = ln 120 − (ln 2 + ln 6) = ln 10.
            if (n < 100)
            {
                ln_BinomialCoeff = ln_Factorial(n) - (ln_Factorial(k) + ln_Factorial(n - k));//x!=0
            }
            else
            {
                double ln_Factorial_n = ln_Factorial_StirlingsApprox(n);//x!=0
                double ln_Factorial_k = ln_Factorial_StirlingsApprox(k);//x!=0
                double ln_Factorial_n_minus_k = ln_Factorial_StirlingsApprox(n - k);//x!=0

                if (double.IsNaN(ln_Factorial_n) || double.IsNaN(ln_Factorial_k) //Solution to because log celing was sometimes reached (floating point error)
                    || double.IsNaN(ln_Factorial_n_minus_k))
                {
                    ln_BinomialCoeff = double.NaN;
                }
                else
                {
                    ln_BinomialCoeff = (ln_Factorial_n - (ln_Factorial_k + ln_Factorial_n_minus_k)); //binomialCoeff;
                }


            }

            if (Double.IsNaN(ln_BinomialCoeff) || n == 0 || double.IsInfinity(ln_BinomialCoeff))
            {
                ln_BinomialCoeff = double.NaN;

            }
            return ln_BinomialCoeff;
        }

        /// <summary>
        /// Builds ln x! as the sum of ln i for i = x down to 1, which avoids computing x! itself. x
        /// = 0 returns 0 (ln 1), and so does any negative x because the loop does not run.
        /// </summary>
        internal static double ln_Factorial(int x) //natural Logarithm ln -> base = e
        {
            if (x == 0)
            {
                return 0d;
            }


            double log_x = 0;
            for (int i = x; i > 0; i--)
            {
                log_x = log_x + Math.Log(i); //log(a*b) = log a + log b
            }
            return log_x;
        }

        /// <summary>
        /// Stirling's formula ln x! ≈ ½·ln(2πx) + x·ln x − x; 0 and 1 return exactly 0 because 0! =
        /// 1! = 1.
        /// </summary>
        internal static double ln_Factorial_StirlingsApprox(int x) //natural Logarithm ln -> base = e
        {
            if (x == 0 || x == 1)
            {
                return 0;
            }

            double log_x = 0.5 * Math.Log(2 * Math.PI * x) + x * Math.Log(x) - x;

            return log_x;
        }
        #endregion logOperations
        #endregion Methods

        #region PvalueCorrection

        /// <summary>
        /// Benjamini-Hochberg over the non-NaN p-values only. Each p-value is scaled by m/rank and
        /// then made monotone. Example with m = 3 and p = 0.01, 0.03, 0.032: the raw values 0.03,
        /// 0.045, 0.032 become 0.03, 0.032, 0.032.
        /// </summary>
        internal void CalculateAdjustedPvalues_BenjaminiHochberg()
        {

            List<GOTermResults> pvalues = PreProcessAndTakeOutNaNValues();

            int m = pvalues.Count; //only calculate for those not NaN

            // Sorting ascending makes the list position plus one the rank used in the m/rank
            // factor.
            pvalues.Sort((x, y) => x.Pvalue.CompareTo(y.Pvalue));

            for (int i = 0; i < pvalues.Count; i++)
            {
                GOTermResults goTermResult = pvalues[i];

                int rankOfPvalue = i + 1;

                goTermResult.Pvalue_BenjaminiHochberg = goTermResult.Pvalue * m / rankOfPvalue; //p_adj = p * m/i

            }


            double currentMinimalPval_BenjHoch = double.MaxValue;
            // Walking the ranked order from its end (largest p first) and keeping the running
            // minimum makes the adjusted values monotone; tied p-values keep their ranks. Results
            // are not capped at 1.
            pvalues.Reverse();
            foreach (GOTermResults goTermResult in pvalues)
            {
                if (goTermResult.Pvalue_BenjaminiHochberg > currentMinimalPval_BenjHoch)
                {
                    goTermResult.Pvalue_BenjaminiHochberg = currentMinimalPval_BenjHoch; // currentMinimalPval;
                }
                else if (goTermResult.Pvalue_BenjaminiHochberg < currentMinimalPval_BenjHoch)
                {
                    currentMinimalPval_BenjHoch = goTermResult.Pvalue_BenjaminiHochberg;
                }
            }
        }
        /// <summary>
        /// Removes NaN values from adjusted p value calculation to allow for comparability to https://qvalue.princeton.edu and, milestone09.
        /// </summary>
        /// <returns>list of goTermresults without NaN values</returns>
        private List<GOTermResults> PreProcessAndTakeOutNaNValues()
        {
            // NaN p-values get a NaN adjusted value and are left out, so m counts only valid
            // p-values.
            List<GOTermResults> listWithoutNaN = new List<GOTermResults>();

            foreach (KeyValuePair<string, GOTermResults> kv in this.EnrichmentResults)
            {
                GOTermResults goTermResult = kv.Value;
                if (double.IsNaN(goTermResult.Pvalue))
                {
                    goTermResult.Pvalue_BenjaminiHochberg = double.NaN;
                }
                else
                {
                    listWithoutNaN.Add(goTermResult);
                }

            }

            return listWithoutNaN;
        }

        private void AdjustPvalues_BonferroniCorrection()
        {
            // Unlike Benjamini-Hochberg, the multiplier counts every result, including those with
            // a NaN p-value. Example: 0.002 across 30 terms gives 0.06, and any product above 1 is
            // capped at 1.
            int noOfPvalsChecked = EnrichmentResults.Count;
            foreach (GOTermResults goTermResult in EnrichmentResults.Values)
            {
                if (Double.IsNaN(goTermResult.Pvalue))
                {
                    goTermResult.Pvalue_BonferroniCorrection = double.NaN;
                }
                else
                {
                    goTermResult.Pvalue_BonferroniCorrection = Math.Min(goTermResult.Pvalue * noOfPvalsChecked, 1);

                }
            }// http://www.graphpad.com/guides/prism/6/statistics/index.htm?stat_the_bonferroni_multiple_compariso.htm
        }




        #endregion PvalueCorrection

        private void CalculateFoldEnrichment()
        {
            foreach (GOTermResults goTermResult in EnrichmentResults.Values)
            {
                int observedCandidateProteinCount = goTermResult.ProteinCountInCandidates;
                double expectedCandidateProteinCount = goTermResult.ProteinCountInCandidatesExpected;

                // The int is promoted, so this is floating division: 3 / 1.5 = 2. An expected
                // count of 0 gives +∞ when observed is positive and NaN when observed is 0.
                goTermResult.FoldEnrichment = observedCandidateProteinCount / expectedCandidateProteinCount;
            }
        }

        private void GetOverOrUnderrepresentation()
        {
            foreach (GOTermResults goTermResult in EnrichmentResults.Values)
            {
                int observedCandidateProteinCount = goTermResult.ProteinCountInCandidates;
                double expectedCandidateProteinCount = goTermResult.ProteinCountInCandidatesExpected;
                // NaN, from 0/0, fails every comparison and reaches the last branch; +∞ counts as
                // over-representation.
                double foldEnrichment = observedCandidateProteinCount / expectedCandidateProteinCount;

                if (foldEnrichment > 1)
                {
                    goTermResult.Representation = GOEnrichmentRepresentation.OverRepresentation;
                }
                else if (foldEnrichment < 1)
                {
                    goTermResult.Representation = GOEnrichmentRepresentation.UnderRepresentation;
                }
                else if (foldEnrichment == 1)
                {
                    goTermResult.Representation = GOEnrichmentRepresentation.Same;
                }
                else //Division by zero
                {
                    goTermResult.Representation = GOEnrichmentRepresentation.Undefined;
                }
            }
        }

        /// <summary>
        /// One report entry per result, in the enumeration order of EnrichmentResults.
        /// </summary>
        private List<GOReportEntry> CreateListWithResults()
        {
            List<GOReportEntry> goReportResultList = new List<GOReportEntry>();

            foreach (GOTermResults goTermResult in EnrichmentResults.Values)
            {
                goReportResultList.Add(new GOReportEntry(goTermResult));
            }

            return goReportResultList;
        }



    }
}
