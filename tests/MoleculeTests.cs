/*
 * Exercises the proteomics molecule model: enum aliases, the isotope table, chemical formulas and
 * their CLPPID strings, modifiable residues, canonical linear polypeptide IDs, loss types and
 * fragment ions, isotope envelopes, CMID helpers, proteins and Trypsin. Most tests build values
 * from strings and compare the results with known masses or with the canonical strings the parsers
 * write back, so a change in term order or formatting fails them just as a wrong mass does. The
 * isotope table and the loss-type factory are reached through getInstance, and one test expects
 * the factory to return the same LossType object whether asked by enum, name, formula or a list.
 * The last test captures the console output of the TestClasses drivers and restores Console.Out in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FragLib.TransferObjects;
using ProteomicsTools.Molecule;
using ProteomicsTools.TestClasses;
using ProteomicsTools.Transformation.Protease;
using Xunit;
using Protein = ProteomicsTools.Molecule.Protein;

namespace Tests
{
    public class MoleculeTests
    {
        [Fact]
        public void AliasedEnumMembersShareValuesAndPrintTheNamesFilesUse()
        {
            // B and B_ION are aliases of b; the asserts pass only while the aliases share one
            // underlying value.
            Assert.Equal(IonTypes.b, IonTypes.B);
            Assert.Equal(IonTypes.b, IonTypes.B_ION);
            Assert.Equal(IonTypes.precursor, IonTypes.PrecursorIon);
            Assert.Equal(CommonLossTypes.NoLoss, CommonLossTypes.None);
            Assert.Equal(CommonLossTypes.H2O, CommonLossTypes.H2o);
            string[] ionNames = { "a", "b", "c", "x", "y", "z", "precursor" };
            foreach (string name in ionNames)
            {
                IonTypes parsed;
                Assert.True(Enum.TryParse(name, out parsed));
                // This pins which of the aliased names each value prints, and requires that each
                // name parses back to the same value.
                Assert.Equal(name, parsed.ToString());
            }
            // Each aliased value prints its canonical name: None prints as NoLoss and H2o as H2O.
            Assert.Equal("NoLoss", CommonLossTypes.None.ToString());
            Assert.Equal("H2O", CommonLossTypes.H2o.ToString());
            // arrays are sized by Enum.GetValues and indexed by the value
            int max = Enum.GetValues(typeof(IonTypes)).Cast<int>().Max();
            // If the distinct values are exactly 0 to n-1, the maximum equals n-1; a gap or a
            // negative value would make this fail.
            Assert.Equal(Enum.GetValues(typeof(IonTypes)).Cast<int>().Distinct().Count() - 1, max);
            Assert.Equal("NoLoss", CommonFragmentLossTypesFactory.getInstance().getNoLossLossType().Label);
            FragmentIon ion = new FragmentIon(IonTypes.B, 3, 300.0, 1, CommonFragmentLossTypesFactory.getInstance().getCommonLossType(CommonLossTypes.H2o));
            // The ID is the lowercase ion type with its index, then the charge with a plus sign,
            // then two spaces and the loss label after a minus sign.
            Assert.Equal("b3, 1+,  -H2O", ion.getFragmentIonID());
        }

        [Fact]
        public void IsotopeTableGivesRealDataAndNullForUnknowns()
        {
            Isotopes iso = Isotopes.getInstance();
            Assert.Equal((short)12, iso.getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol("C"));
            Assert.Equal(13.0033548378, iso.getIsotopicMassByMassNumberAndPrimaryIsotopeAtomicSymbol(13, "C").Value, 9);
            // 13C ranks second among natural carbon isotopes; 14C has no natural rank and gives
            // null.
            Assert.Equal(2, iso.getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(13, "C"));
            Assert.Null(iso.getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(14, "C"));
            // The rank code "x" gives the second most abundant isotope (13C, 18O, 2H) and "y" the
            // third (17O).
            Assert.Equal((short)13, iso.getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol("x", "C"));
            Assert.Equal((short)18, iso.getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol("x", "O"));
            Assert.Equal((short)17, iso.getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol("y", "O"));
            Assert.Equal((short)2, iso.getMassNumberByNaturalIsotopeRankandPrimaryIsotopeAtomicSymbol("x", "H"));
            // D resolves to hydrogen as its primary symbol, and T has mass number 3.
            Assert.Equal("H", iso.getPrimaryIsotopeAtomicSymbolByAtomicSymbol("D"));
            Assert.Equal((short)3, iso.getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol("T"));
            Assert.Equal((short)118, iso.getAtomicNumberByPrimaryIsotopeAtomicSymbol("Uuo"));
            Assert.Equal(new short[] { 1, 2 }, iso.getMassNumbersByPrimaryIsotopeAtomicSymbol("H", true));
            // no natural isotope: the standard mass number stands in
            Assert.Null(iso.getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol("Tc"));
            Assert.Equal((short)98, iso.getStandardMassNumberByPrimaryIsotopeAtomicSymbol("Tc"));
            // With no natural isotope, the mass-number list of Tc holds only its standard mass
            // number, 98.
            Assert.Equal(new short[] { 98 }, iso.getMassNumbersByPrimaryIsotopeAtomicSymbol("Tc", true));
            Assert.Null(iso.getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol("Xx"));
            // D is not a primary symbol, so it has no atomic number of its own.
            Assert.Null(iso.getAtomicNumberByPrimaryIsotopeAtomicSymbol("D"));
            Assert.False(ChemicalFormula.isValid("Xx2"));
            // The formula with a carbon mass number of 200 can be built, but its mass is null
            // because the table has no such isotope.
            Assert.Null(new ChemicalFormula("(200)C").getMonoisotopicMass());
        }

        [Fact]
        public void ChemicalFormulaParsesAddsRemovesAndWritesClppid()
        {
            ChemicalFormula glucose = new ChemicalFormula("C6H12O6");
            // 6 × 12 + 12 × 1.00782503 + 6 × 15.99491462 ≈ 180.063388.
            Assert.Equal(180.0633881178, glucose.getMonoisotopicMass().Value, 6);
            Assert.Equal("+C6+H12+O6", glucose.CLPPIDString);
            // Positive terms come before negative ones and plain C before 13C, and a count of 1 is
            // not written.
            Assert.Equal("+C2+13C-H", new ChemicalFormula("-H+13C+C2").CLPPIDString);
            // String keeps the parenthesised isotope notation of the input.
            Assert.Equal("C5(13)CH12O6", new ChemicalFormula("C5(13)CH12O6").String);
            // A formula carrying a charge has no CLPPID form, so reading the property throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ChemicalFormula("H3O+").CLPPIDString);

            // remove undoes add, charge included
            ChemicalFormula f = new ChemicalFormula("C2");
            ChemicalFormula sulfate = new ChemicalFormula("SO4--");
            f.add(sulfate);
            // SO4-- carries a charge of -2; add takes the charge along, and remove takes it away
            // again.
            Assert.Equal(-2, f.NetChargeCount);
            f.remove(sulfate);
            Assert.Equal(0, f.NetChargeCount);
            Assert.Equal("+C2", f.CLPPIDString);
            f.subtract("C2");
            Assert.Equal("", f.CLPPIDString);
            // 12C is carbon's primary isotope, so +12C6 is written as plain +C6.
            Assert.Equal("+C6+H6", new ChemicalFormula("+12C6+H6").CLPPIDString);
            Assert.True(new ChemicalFormula("+13C6+15N2-C6-N2").isIsotopicLabel());
            // A label swaps isotopes and keeps atom counts: +13C6 -C6 and +15N2 -N2 balance,
            // whereas +13C6 -C5 adds one carbon.
            Assert.False(new ChemicalFormula("+13C6-C5").isIsotopicLabel());
        }

        [Fact]
        public void PolyPeptideElementAddsItsDeltaToTheResidue()
        {
            ModifiablePolyPeptideElement m = new ModifiablePolyPeptideElement(ModifiablePolyPeptideElement.EnumMPPEID.M, "+O");
            Assert.Equal("M[+O]", m.CLPPIDString);
            // The methionine residue is 131.0405; adding O (15.9949) gives about 147.0354.
            Assert.Equal(147.0354, m.getMonoisotopicMass().Value, 4);
            // The C-terminus with no delta is written as a bare underscore.
            Assert.Equal("_", new ModifiablePolyPeptideElement(ModifiablePolyPeptideElement.EnumMPPEID.Cterm, "").CLPPIDString);
            // The glycine residue has only two carbons, so removing three cannot give a chemical
            // formula.
            Assert.False(new ModifiablePolyPeptideElement(ModifiablePolyPeptideElement.EnumMPPEID.G, "-C3").isPossibleChemicalFormula());
            // A delta that cancels out is dropped from the string.
            Assert.Equal("A", new ModifiablePolyPeptideElement(ModifiablePolyPeptideElement.EnumMPPEID.A, "-13C+13C").CLPPIDString);
            // Replacing 13C by C leaves an empty delta, so the residue is written bare.
            Assert.Equal("A", new ModifiablePolyPeptideElement(ModifiablePolyPeptideElement.EnumMPPEID.A, "-C+13C").getPrimaryIsotopeMPPE().CLPPIDString);
            // a new residue formula on each call
            ProteinogenicAminoAcids.getResidueChemicalFormula('G').add("C5");
            // The earlier add changed only the copy it was called on, so a fresh call still gives
            // glycine's C2H3NO.
            Assert.Equal("+C2+H3+N+O", ProteinogenicAminoAcids.getResidueChemicalFormula('G').CLPPIDString);
        }

        [Fact]
        public void CanonicalLinearPolyPeptideFollowsTheDriversCases()
        {
            CanonicalLinearPolyPeptide p = new CanonicalLinearPolyPeptide("_PEPTIDEK_");
            Assert.Equal(927.4549270869, p.getMonoisotopicMass().Value, 6);
            // The glycine residue 57.0215 plus water 18.0106 gives 75.0320, so the two underscores
            // add the terminal H and OH.
            Assert.Equal(75.0320284099, new CanonicalLinearPolyPeptide("_G_").getMonoisotopicMass().Value, 6);
            Assert.Equal("PEPTIDEK", p.getAminoAcidSequence());

            CanonicalLinearPolyPeptide r = new CanonicalLinearPolyPeptide("_ACR_");
            // Positions count from the N-terminal underscore at 0, so position 3 is R in _ACR_.
            r.remove(new ChemicalFormula("C6"), 3);
            r.remove(new ChemicalFormula("N4"), 3);
            r.add(new ChemicalFormula("(13)C6"), 3);
            r.add(new ChemicalFormula("(15)N4"), 3);
            // The delta is written with the additions first and the removals after them, whatever
            // order the calls came in.
            Assert.Equal("_ACR[+13C6+15N4-C6-N4]_", r.CLPPIDString);
            // The primary-isotope ID drops the label because its atom counts balance.
            Assert.Equal("_ACR_", r.getPrimaryIsotopeCanonicalMoleculeID());

            CanonicalLinearPolyPeptide g = new CanonicalLinearPolyPeptide("_G_");
            g.add(new ChemicalFormula("O"), 2);
            // Position 2 of _G_ is the C-terminal underscore, and its delta is written after it.
            Assert.Equal("_G_[+O]", g.getCanonicalMoleculeID());
            Assert.Throws<InvalidOperationException>(() => new CanonicalLinearPolyPeptide("_G_").remove(new ChemicalFormula("O"), 0));
            // _G_ only has positions 0 to 2, so 4 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CanonicalLinearPolyPeptide("_G_").add(new ChemicalFormula("O"), 4));

            Assert.True(CanonicalLinearPolyPeptide.isCanonicalLPPID("_AGGGSGGGGK[+13C6+15N2-C6-N2]_"));
            Assert.True(CanonicalLinearPolyPeptide.isCanonicalLPPID("_[+C2+H2+O]AGGGSGGGGK_"));
            // isCanonicalLPPID requires the delta terms in canonical order: +C2+H2+O passes and
            // +C2+O+H2 fails, although the constructor accepts the latter and reorders it.
            Assert.False(CanonicalLinearPolyPeptide.isCanonicalLPPID("_AGGG[+C2+O+H2]SGGGGK_"));
            Assert.Equal("_AGGG[+C2+H2+O]SGGGGK_", new CanonicalLinearPolyPeptide("_AGGG[+C2+O+H2]SGGGGK_").CLPPIDString);
            Assert.Equal("_A_", new CanonicalLinearPolyPeptide("_A[-C+13C]_").getPrimaryIsotopeCanonicalMoleculeID());
            Assert.Equal("_A[+13C-C]_", new CanonicalLinearPolyPeptide("_A[-C+13C]_").CLPPIDString);
            // Each string breaks the form in one way, from missing or extra underscores and
            // unknown or lowercase residues to malformed deltas or impossible counts.
            string[] invalid = { "_A", "A", "_Z_", "_a_", "_A1_", "_A#_", "_A[N]_", "[]_A_", "^_A_", "_A_A_", "___", "__[+N]_", "_A[+N-1]_", "_A[-100C]_", "_A[+D]_", "_G[-C3]_" };
            foreach (string lppid in invalid)
            {
                // The string itself is the assert message, so a failure names the rejected ID.
                Assert.False(CanonicalLinearPolyPeptide.isValidLPPID(lppid), lppid);
            }
            // Each terminus and residue becomes its own token and keeps its own delta.
            Assert.Equal(new List<string> { "_[+O]", "P", "M[+O]", "K", "_" }, CanonicalLinearPolyPeptide.identifyParts("_[+O]PM[+O]K_"));
        }

        [Fact]
        public void LossTypesComeFromTheFactoryAndAreFoundAgainByDeltaMass()
        {
            CommonFragmentLossTypesFactory factory = CommonFragmentLossTypesFactory.getInstance();
            LossType water = factory.getCommonLossType(CommonLossTypes.H2O);
            Assert.Equal("+H2+O", water.LossChemicalFormulaString);
            Assert.Same(water, factory.getNewLossType("H2O"));
            // The factory hands back the same water object whether it is asked by enum, name or
            // formula.
            Assert.Same(water, factory.getNewLossType("+H2+O"));
            Assert.Equal(0f, factory.getNoLossLossType().DeltaMass);
            // With true, the no-loss type comes first; with false, only the two real losses are
            // returned.
            Assert.Equal(new[] { "NoLoss", "NH3", "H2O" }, factory.getCommonLossTypes(true).Select(x => x.Label).ToArray());
            Assert.Equal(2, factory.getCommonLossTypes(false).Length);

            LossType twoWaters = factory.getNewLossType(new List<LossType> { water, water });
            // Two waters combine into a new type whose label gives the count and the formula.
            Assert.Equal("2(+H2+O)", twoWaters.Label);
            // No-loss adds nothing to a combination, so the plain water type comes back.
            Assert.Same(water, factory.getNewLossType(new List<LossType> { factory.getNoLossLossType(), water }));
            LossType phospho = factory.getNewLossType("+H3+O4+P");
            FragmentIon ion = new FragmentIon(IonTypes.y, 2, 500.0, 1, phospho);
            Assert.Same(phospho, ion.LossType);
            // These ions differ only in m/z, 400 against 500, and still compare equal.
            Assert.True(new FragmentIon(IonTypes.y, 2, 400.0, 1, phospho).Equals(ion));
            // A loss type cannot be built from a formula whose mass is unknown.
            Assert.Throws<ArgumentException>(() => factory.getNewLossType("(200)C"));

            // water needs S, T, E or D and ammonia R, K, N or Q among the covered residues
            FragmentIon b2 = new FragmentIon(IonTypes.b, 2, 0, 1, water);
            FragmentIon y2 = new FragmentIon(IonTypes.y, 2, 0, 1, water);
            // b2 of AGSK covers A and G, so no water can be lost; y2 covers S and K, which allow
            // water and ammonia.
            Assert.False(factory.allowLoss(water, "AGSK", b2, -1, null));
            Assert.True(factory.allowLoss(water, "AGSK", y2, -1, null));
            Assert.True(factory.allowLoss(twoWaters, "AGSK", y2, -1, null));
            Assert.True(factory.allowLoss(factory.getCommonLossType(CommonLossTypes.NH3), "AGSK", y2, -1, null));
            Assert.False(factory.allowLoss(factory.getCommonLossType(CommonLossTypes.NH3), "AGSK", b2, -1, null));
            // A loss in the final set is allowed on b2, even though none of its residues would
            // allow it.
            Assert.True(factory.allowLoss(water, "AGSK", b2, -1, new HashSet<LossType> { water }));

            // the string cache: names, formulas, empty, and a failed parse gives no-loss
            Assert.Same(water, LossTypeFactory.getLossType("H2O"));
            Assert.True(LossTypeFactory.getLossType("").IsNoLoss);
            // An unparsable name gives the no-loss type instead of throwing.
            Assert.True(LossTypeFactory.getLossType("Qq9").IsNoLoss);
        }

        [Fact]
        public void FragmentIonsOrderAndCoverTheirSubSequence()
        {
            LossType noLoss = CommonFragmentLossTypesFactory.getInstance().getNoLossLossType();
            LossType water = CommonFragmentLossTypesFactory.getInstance().getCommonLossType(CommonLossTypes.H2O);
            Assert.Equal("AB[+16]", FragmentIon.getFragmentSubString("AB[+16]C", new FragmentIon(IonTypes.b, 2, 0, 1, noLoss)));
            Assert.Equal("A", FragmentIon.getFragmentSubString("AB[+16]C", new FragmentIon(IonTypes.b, 1, 0, 1, noLoss)));
            Assert.Equal("B[+16]C", FragmentIon.getFragmentSubString("AB[+16]C", new FragmentIon(IonTypes.y, 2, 0, 1, noLoss)));
            // Residues are counted with any bracketed modification kept on its residue; y4 of a
            // three-residue sequence is null.
            Assert.Null(FragmentIon.getFragmentSubString("AB[+16]C", new FragmentIon(IonTypes.y, 4, 0, 1, noLoss)));

            List<FragmentIon> ions = new List<FragmentIon>
            {
                new FragmentIon(IonTypes.b, 2, 200, 1, water),
                new FragmentIon(IonTypes.b, 2, 210, 2, noLoss),
                new FragmentIon(IonTypes.y, 2, 300, 1, water),
                new FragmentIon(IonTypes.b, 2, 220, 1, noLoss)
            };
            ions.Sort(FragmentIon.PriorityComparerer);
            // The sorted order is the y ion at 300, then the charge-1 b ions with no loss (220)
            // and with water (200), then the charge-2 b ion at 210.
            Assert.Equal(new[] { 300.0, 220, 200, 210 }, ions.Select(x => x.Mz).ToArray());
            // Mass is m/z times charge minus the charge's protons: 403 − 2 × 1.007276 ≈ 400.985.
            Assert.Equal(201.5 * 2 - 2 * 1.007276466812, new FragmentIon(IonTypes.b, 2, 201.5, 2, noLoss).Mass, 9);
        }

        [Fact]
        public void IsotopeEnvelopesFineStructureAndHeuristic()
        {
            IsotopicFrequencyCalculator calculator = new IsotopicFrequencyCalculator();
            double[] envelope = calculator.calcIsotopeFrequency("PEPTIDEK");
            Assert.Equal(0.0, envelope[0]);
            Assert.Equal(1.0, envelope.Max(), 6);
            // Entry 0 is expected to be 0, the largest entry to be 1, and entry 2 to lie between
            // 0.3 and 0.6.
            Assert.True(envelope[2] > 0.3 && envelope[2] < 0.6);
            // The COMPOUND ion type gives null.
            Assert.Null(calculator.calcIsotopeFrequency("PEPTIDEK", IonTypes.COMPOUND, 2));

            double[] byRegression = IsotopicFrequencyCalculator.getIsotopicFrequencyByRegression(1000.0);
            // The regression estimate, made from mass alone, sums to 1 instead of peaking at 1.
            Assert.Equal(1.0, byRegression.Sum(), 6);
            Assert.True(byRegression[0] > byRegression[2]);

            IsotopicFineStructureCalculator fine = new IsotopicFineStructureCalculator();
            FineStructureResult result = fine.CalculateFineStructure(new CanonicalLinearPolyPeptide("_PEPTIDEK_").getChemicalFormula(), 1);
            Assert.Equal(927.4549270869, result.Masses[0], 3);
            Assert.Equal(1.0, result.Probabilities.Sum(), 2);
            // a labelled peptide keeps the label's mass
            FineStructureResult labelled = fine.CalculateFineStructure(new CanonicalLinearPolyPeptide("_PEPTIDEK[+13C6-C6]_").getChemicalFormula(), 1);
            // Six 13C add 6 × 1.0033548 ≈ 6.0201 Da to the first mass.
            Assert.Equal(927.4549270869 + 6 * 1.0033548378, labelled.Masses[0], 3);

            double[] heuristic = IsotopicFineStructureCalculator.AverageIsotopicMassesHeuristic(500.0, 0, 2);
            Assert.Equal(6, heuristic.Length);
            // For mass 500 the heuristic returns six entries, the second at about 500.5.
            Assert.Equal(500.5, heuristic[1], 1);
        }

        [Fact]
        public void CmidHelpersMakeDecoysAndFragments()
        {
            // The residues before the final K are reversed (PEPTIDE becomes EDITPEP), and a delta
            // after the closing underscore stays at the end.
            Assert.Equal("_EDITPEPK_", CMIDUtil.Invert("_PEPTIDEK_"));
            Assert.Equal("_EDITPEPK_[+O]", CMIDUtil.Invert("_PEPTIDEK_[+O]"));
            // Ends and deltas are removed, leaving only the residues.
            Assert.Equal("PEPMK", CMIDUtil.ToStrippedSequence("_[+O]PEPM[+O]K_"));
            Assert.Equal("PEP", CMIDUtil.FragmentSequence("PEPTIDE", IonTypes.b, 3));
            // b3 is the first three residues and y3 the last three.
            Assert.Equal("IDE", CMIDUtil.FragmentSequence("PEPTIDE", IonTypes.y, 3));
            string scrambled = CMIDUtil.Scramble("_PEPTIDEK_", new Random(3));
            Assert.NotEqual("_PEPTIDEK_", scrambled);
            // The residues before K are shuffled, so sorting them gives back the same letters; the
            // seed makes the shuffle repeatable.
            Assert.Equal("_DEEIPPTK_", "_" + new string(scrambled.Substring(1, 7).OrderBy(c => c).ToArray()) + "K_");
            // without a Random of its own
            Assert.Contains("M[+O]", CMIDUtil.Scramble("_PEPM[+O]TIDEK_"));
        }

        [Fact]
        public void ProteinPeptideMoleculeAndRegexProtease()
        {
            Protein protein = new Protein("P1", "test", "PEPTIDEK");
            Assert.Equal(927.4549270869, protein.getMass(), 6);
            Assert.Equal("_PEPTIDEK_", protein.getCanonicalID());
            // PEPTIDEK holds 5 + 5 + 5 + 4 + 6 + 4 + 5 + 6 = 40 carbons.
            Assert.Equal(40, protein.getChemicalFormula().getElementCount("C"));
            // An unknown residue gives a NaN mass instead of an exception.
            Assert.True(double.IsNaN(new Protein("P2", "test", "PEPXK").getMass()));

            Assert.Equal(927.4549270869, new IsotopicFrequencyCalculator().getMolecule("PEPTIDEK", 0).getMass(), 3);

            // The cut falls after K or R but not before P, so the R of RP stays inside GRPEK.
            Assert.Equal(new[] { "AK", "GRPEK", "AR" }, new Trypsin().cut("AKGRPEKAR"));
            List<LinearPolyPeptide> peptides = new Trypsin().cut(new Protein("P3", "d", "AKGRPEK", true));
            Assert.Equal(2, peptides.Count);
            // The last constructor argument of the protein carries over to its peptides as the
            // Decoy flag.
            Assert.True(peptides[0].Decoy);
        }

        [Fact]
        public void ConsoleDriversPrintTheirCases()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Output is redirected to a StringWriter so that the drivers' printed lines can be
            // searched afterwards.
            Console.SetOut(output);
            try
            {
                TestCanonicalLinearPolyPeptide.run();
                TestChemicalFormula.run();
                TestChemicalFormula.runFunctionalityTest();
                TestIsotopes.run();
                // TestModifiablePolyPeptideElement is looked up by name through reflection, and
                // its static run is invoked with no arguments.
                typeof(TestChemicalFormula).Assembly.GetType("ProteomicsTools.TestClasses.TestModifiablePolyPeptideElement").GetMethod("run").Invoke(null, null);
            }
            finally
            {
                // Restoring in finally keeps a throwing driver from leaving Console.Out redirected
                // for later tests.
                Console.SetOut(console);
            }
            // The assertions match exact substrings, tabs and padding included.
            string text = output.ToString();
            Assert.Contains("Thermo heavy Arginine\t\t_ACR[+13C6+15N4-C6-N4]_", text);
            Assert.Contains("added:                       _AM[+O]K_", text);
            Assert.Contains("CLPPID delta string: +C5+13C+H12+O6", text);
            Assert.Contains("mass number of C is 12", text);
            Assert.Contains("CLPPID from object:          R[-H-O]", text);
            Assert.Contains("removed: '(13)CC-1'", text);
        }
    }
}
