using System;
using ProteomicsTools.Molecule;

namespace ProteomicsTools.TestClasses
{
    /// <summary>
    /// Console test driver for CanonicalLinearPolyPeptide. It covers modification, labelling, mass,
    /// canonical-form, validation and constructor cases. Each case catches its own exception, so
    /// one failure does not stop the rest.
    /// </summary>
    public class TestCanonicalLinearPolyPeptide
    {
        /// <summary>
        /// Only the modification and labelling suites run by default.
        /// </summary>
        public static void run()
        {
            Console.WriteLine("\n");
            Console.WriteLine("test CanonicalLinearPolyPeptide");
            Console.WriteLine("\n");
            runModificationTests();
            runLabelingTests();
            Console.WriteLine("\n");
        }
        #region testsuites
        private static void runLabelingTests()
        {
            Console.WriteLine("thermo heavy amino acids");

            // ShortName	FullName	Label
            // A	Alanine	(13)C3¯
            // R	Arginine	(13)C6¯(15)N4¯
            // I	Isoleucine	(13)C6¯(15)N
            // L	Leucine	(13)C6¯(15)N
            // K	Lysine	(13)C6¯(15)N2¯
            // F	Phenylalanine	(13)C9¯(15)N
            // P	Proline	(13)C5¯(15)N
            // V	Valine	(13)C5¯(15)N

            //Alanine (A)	3	1	1
            testLabeling("_ACK_", 3, 1, 1, "Thermo heavy Alanine");
            //Arginine (R)	6	4	3
            testLabeling("_ACR_", 6, 4, 3, "Thermo heavy Arginine");
            //Isoleucine (I)	6	1	2
            testLabeling("_AIK_", 6, 1, 2, "Thermo heavy Isoleucine");
            //Leucine (L)	6	1	2
            testLabeling("_ALK_", 6, 1, 2, "Thermo heavy Leucine");
            //Lysine (K)	6	2	3
            testLabeling("_ACK_", 6, 2, 3, "Thermo heavy Lysine");
            //Phenylalanine (F)	9	1	2
            testLabeling("_AFK_", 9, 1, 2, "Thermo heavy Phenylalanine");
            //Proline (P)	5	1	2
            testLabeling("_APK_", 5, 1, 2, "Thermo heavy Proline");
            //Valine (V)	5	1	2
            testLabeling("_AVK_", 5, 1, 2, "Thermo heavy Valine");
        }

        /// <summary>
        /// p is the sequence, p_2 the carbon count, p_3 the nitrogen count, p_4 the residue
        /// position and text the label. All unlabelled C and N at p_4 are removed first, then the
        /// same numbers of (13)C and (15)N are added. For example, arginine at position 3 loses C6
        /// and N4 and gains (13)C6 and (15)N4, so the element counts stay balanced.
        /// </summary>
        private static void testLabeling(string p, int p_2, int p_3, int p_4, string text)
        {
            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(p);

                // The remove calls come before the add calls. If removal checks the current
                // composition, swapping the order would change what is accepted.
                lppid.remove(new ChemicalFormula("C" + p_2), p_4);
                lppid.remove(new ChemicalFormula("N" + p_3), p_4);

                lppid.add(new ChemicalFormula("(13)C" + p_2), p_4);
                lppid.add(new ChemicalFormula("(15)N" + p_3), p_4);

                Console.WriteLine(text + "\t\t" + lppid.CLPPIDString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Each case applies one formula at one position, with position 0 as the N-terminal marker.
        /// testModify tries both adding and removing the formula on a fresh peptide.
        /// </summary>
        public static void runModificationTests()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runModificationTests()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");

            Console.WriteLine("typical modifications");
            Console.WriteLine("Oxidation");
            testModify("_AMK_", "O", 2);
            Console.WriteLine("Acetylation");
            testModify("_AMK_", "CH3CO", 3);
            Console.WriteLine("Phosphoserine");
            testModify("_ASK_", "HPO3", 2);
            Console.WriteLine("Carbamidomethylation");
            testModify("_ACK_", "C2H3NO", 2);
            Console.WriteLine("N-terminal acetylation");
            testModify("_ACK_", "CH3CO", 0);


            Console.WriteLine("other");
            testModify("_AAAGMAR_", "O", 5);

            // deleting modifications that are not there gives a warning
            testModify("_G_", "O", 0);

            // deleting modifications that are not there gives a warning
            testModify("_G_", "O", 1);

            // deleting modifications that are not there gives a warning
            testModify("_G_", "O", 2);

            // out of bounds
            testModify("_G_", "O", 4);

            testModify("_MGK_", "O2", 1);
            testModify("_MCK_", "C2H3NO", 2);
            testModify("_MCSK_", "HPO3", 3);

            // Position 0 means the N-terminal marker, so this shows how a terminal modification is
            // handled.
            testModify("_MCSK_", "C2OH2", 0);

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }
        /// <summary>
        /// Public but not called from run(). It prints the canonical string, the plain amino-acid
        /// sequence and the primary-isotope id for each input.
        /// </summary>
        public static void runFunctionalityTests()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runFunctionalityTests()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");

            testFunctionality("_G_");
            testFunctionality("_G[-C+13C]_");
            testFunctionality("_A[-C]_");
            testFunctionality("_A[-C+13C]_");
            testFunctionality("_A[-C+13C-H]_");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }
        /// <summary>
        /// Private and never called. The commented masses come from the library's monoisotopic mass
        /// output and are not asserted.
        /// </summary>
        private static void runMassTests()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runMassTests()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");

            // glycine (57.02146 Da)
            testMass("_G_");

            // diglycine (114.04293 Da)
            testMass("_GG_");

            // methionine
            testMass("_M_");

            // oxidized methionine
            testMass("_M[+O]_");

            // alanine
            testMass("_A_");

            // alanine with carbon-13
            testMass("_A[-C+13C]_");

            // all standard amino acids
            testMass("_ACDEFGHIKLMNPQRSTVWY_");

            // all standard amino acids with F instead of Y
            testMass("_ACDEFGHIKLMNPQRSTVWF_");

            // all standard amino acids with "oxidized" Y
            testMass("_ACDEFGHIKLMNPQRSTVWY[-O]_");

            // cysteine (103.00919 Da)
            testMass("_C_");

            // modified (carbamidomethylated) cysteine (160.03065 Da)
            testMass("_C[+C2+H3+N+O]_");

            // sample sequence with carbamidomethylation at position 9
            testMass("_KPVEEYANC[+C2+H3+N+O]HLAR_");

            // sample sequence with carbamidomethylation at position 4 and 11
            testMass("_TPC[+C2+H3+N+O]TVSC[+C2+H3+N+O]NIPVVSGK_");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }
        /// <summary>
        /// Private and never called. For each input it reports whether the string is already
        /// canonical, only valid, or invalid. In the first two cases it prints the canonical
        /// string.
        /// </summary>
        private static void runCanonicalTests()
        {
            Console.WriteLine("runCanonicalTests()");
            //no modifications
            testCanonical("_AGGGSGGGGK_");
            //molecule <> isotope abundance modification
            testCanonical("_AGGG[+C2+O+H2]SGGGGK_");
            // The next few cases mix isotopic and non-isotopic atoms in one bracket, such as +C-C,
            // to see how canonicalisation nets them out or orders them.
            testCanonical("_AGGG[+13C2+C2]SGGGGK_");
            testCanonical("_AGGG[-C+13C]SGGGGK_");
            testCanonical("_AGGG[+12C6+H6]SGGGGK_");
            testCanonical("_AGGG[+C1+H6]SGGGGK_");
            testCanonical("_AGGG[+C-C]SGGGGK_");
            //two modifications in a single position
            testCanonical("_AGGGS[+H+O3+P]GGGGK_");
            //weird C-terminal modification, just gets sorted to the end of the LPPID string
            testCanonical("_AGGGSGGGGK[+13C6+15N2-C6-N2]_");

            //This modification does not really make any sense and should perhaps not be allowed. In the canonical notation, this gets sorted to the C-terminus:
            testCanonical("_[+C2+H2+O]AGGGSGGGGK_");
            //[+C2H2O]_AGGGSGGGGK_ → _AGGGSGGGGK_[+C2H2O] 
            //And in turn, _AGGGSGGGGK_ and _AGGGSGGGGK_[+C2H2O] are the same LPPID. 
            //The rationale behind this is that the modification [+C2H2O] could be attached to any N-terminal-specific molecule species and be a signaling molecule for it.
            testCanonical("_AGGGSGGGGK_[+C2+H2+O]");
            testCanonical("_A[]GGGSGGGGK_[+C2+H2+O]");


            // Cases with a missing or surplus terminal marker ('_'). These should be rejected or
            // normalised.
            testCanonical("_A");
            // two terminal amino acid residue markers and empty modification place holder
            testCanonical("_A_");
            testCanonical("A");
            // amino acids outside the alphabet
            testCanonical("_Z_");
            testCanonical("_a_");
            testCanonical("_A1_");
            testCanonical("_A#_");
            // non-parsable 
            testCanonical("_A[N]_");

            // delta masses
            testCanonical("_A[+N+N]_");
            testCanonical("_A[+N+N-N+N-N-N2+13C]_");
            testCanonical("_A[+N+N-N+N-N-N2+100C]_");

            // delta masses too small or big
            testCanonical("_A[-100C]_");
            testCanonical("_A[-19C]_");
            testCanonical("_A[+18C2+N]_");
            testCanonical("_A[+23C]_");

            // deuterium and tritium
            testCanonical("_A[+H]_");
            testCanonical("_A[+D]_");
            testCanonical("_A[+T]_");
            testCanonical("_A[+H1]_");
            testCanonical("_A[+D1]_");
            testCanonical("_A[+T1]_");
            testCanonical("_A[+H2]_");
            testCanonical("_A[+D2]_");
            testCanonical("_A[+T2]_");

            // empty modification place holder
            testCanonical("_A[+C+H3][]_");

            // also the modifications need to be enclosed in the modification terminator
            testCanonical("[]_A_");
            testCanonical("_A_[]");
            // disallow characters in the sequential region
            testCanonical("^_A_");
            testCanonical("*_A_");

            // more than 1 modification is currently not allowed
            testCanonical("_A_A_");
            // empty
            testCanonical("___");
            // nothing inside the delta mass
            testCanonical("__[+N]_");

            // malformed delta mass
            testCanonical("_A[+N-1]_");

            // no such atom
            testCanonical("_A[+Fe]_");
            testCanonical("_A[+Si+H3]_");

            Console.WriteLine("\n");
        }

        /// <summary>
        /// The same inputs as the canonical suite but only isValidLPPID is called. Comparing the
        /// two suites shows which inputs are valid but not canonical.
        /// </summary>
        public static void runValidationTests()
        {
            Console.WriteLine("runValidationTests()");
            //no modifications
            testValidation("_AGGGSGGGGK_");
            //two modifications in a single position
            testValidation("_AGGGS[+H+O3+P]GGGGK_");
            //weird C-terminal modification, just gets sorted to the end of the LPPID string
            testValidation("_AGGGSGGGGK[+13C6+15N2-C6-N2]_");

            //This modification does not really make any sense and should perhaps not be allowed. In the canonical notation, this gets sorted to the C-terminus:
            testValidation("_[+C2+H2+O]AGGGSGGGGK_");
            //[+C2H2O]_AGGGSGGGGK_ → _AGGGSGGGGK_[+C2H2O] 
            //And in turn, _AGGGSGGGGK_ and _AGGGSGGGGK_[+C2H2O] are the same LPPID. 
            //The rationale behind this is that the modification [+C2H2O] could be attached to any N-terminal-specific molecule species and be a signaling molecule for it.
            testValidation("_AGGGSGGGGK_[+C2+H2+O]");
            testValidation("_A[]GGGSGGGGK_[+C2+H2+O]");

            testValidation("_A");
            // two terminal amino acid residue markers and empty modification place holder
            testValidation("_A_");
            testValidation("A");
            // amino acids outside the alphabet
            testValidation("_Z_");
            testValidation("_a_");
            testValidation("_A1_");
            testValidation("_A#_");
            // non-parsable 
            testValidation("_A[N]_");

            // delta masses
            testValidation("_A[+N+N]_");
            testValidation("_A[+N+N-N+N-N-N2+13C]_");
            testValidation("_A[+N+N-N+N-N-N2+100C]_");

            // empty modification place holder
            testValidation("_A[+C+H3][]_");

            // also the modifications need to be enclosed in the modification terminator
            testValidation("[]_A_");
            testValidation("_A_[]");
            // disallow characters in the sequential region
            testValidation("^_A_");
            testValidation("*_A_");

            // more than 1 modification is currently not allowed
            testValidation("_A_A_");
            // empty
            testValidation("___");
            // nothing inside the delta mass
            testValidation("__[+N]_");

            // malformed delta mass
            testValidation("_A[+N-1]_");

            Console.WriteLine("\n");
        }

        /// <summary>
        /// These inputs bypass validation and go straight to the constructor. An invalid string
        /// appears only as an exception message.
        /// </summary>
        public static void runConstructorTests()
        {
            Console.WriteLine("runConstructorTests()");
            //no modifications
            testConstructor("_AGGGSGGGGK_");
            //two modifications in a single position
            testConstructor("_AGGGS[+H+O3+P]GGGGK_");
            //weird C-terminal modification, just gets sorted to the end of the LPPID string
            testConstructor("_AGGGSGGGGK[+13C6+15N2-C6-N2]_");

            //This modification does not really make any sense and should perhaps not be allowed. In the canonical notation, this gets sorted to the C-terminus:
            testConstructor("_[+C2+H2+O]AGGGSGGGGK_");
            //[+C2H2O]_AGGGSGGGGK_ → _AGGGSGGGGK_[+C2H2O] 
            //And in turn, _AGGGSGGGGK_ and _AGGGSGGGGK_[+C2H2O] are the same LPPID. 
            //The rationale behind this is that the modification [+C2H2O] could be attached to any N-terminal-specific molecule species and be a signaling molecule for it.
            testConstructor("_AGGGSGGGGK_[+C2+H2+O]");
            testConstructor("_A[]GGGSGGGGK_[+C2+H2+O]");

            testConstructor("_A");
            // two terminal amino acid residue markers and empty modification place holder
            testConstructor("_A_");
            testConstructor("A");
            // amino acids outside the alphabet
            testConstructor("_Z_");
            testConstructor("_a_");
            testConstructor("_A1_");
            testConstructor("_A#_");
            // non-parsable 
            testConstructor("_A[N]_");

            // delta masses
            testConstructor("_A[+N+N]_");
            testConstructor("_A[+N+N-N+N-N-N2+13C]_");
            testConstructor("_A[+N+N-N+N-N-N2+100C]_");

            // empty modification place holder
            testConstructor("_A[+C+H3][]_");

            // also the modifications need to be enclosed in the modification terminator
            testConstructor("[]_A_");
            testConstructor("_A_[]");
            // disallow characters in the sequential region
            testConstructor("^_A_");
            testConstructor("*_A_");

            // more than 1 modification is currently not allowed
            testConstructor("_A_A_");
            // empty
            testConstructor("___");
            // nothing inside the delta mass
            testConstructor("__[+N]_");

            // malformed delta mass
            testConstructor("_A[+N-1]_");

            Console.WriteLine("\n");
        }
        #endregion
        #region test cases

        /// <summary>
        /// Two independent trials, each on a freshly constructed peptide. This keeps an exception
        /// from add from affecting the remove trial.
        /// </summary>
        private static void testModify(string s, string mod, int pos)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("modify");
            Console.WriteLine("LPPID:                       " + s);
            Console.WriteLine("mod:                         " + mod);
            Console.WriteLine("pos:                         " + pos);
            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(s);
                lppid.add(new ChemicalFormula(mod), pos);
                Console.WriteLine("added:                       " + lppid.CLPPIDString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(s);
                lppid.remove(new ChemicalFormula(mod), pos);
                Console.WriteLine("removed:                      " + lppid.CLPPIDString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        private static void testFunctionality(string LPPIDString)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("functionality");
            Console.WriteLine("LPPID:                       " + LPPIDString);

            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(LPPIDString);
                Console.WriteLine("CLPPID:                      " + lppid.CLPPIDString);
                Console.WriteLine("AA sequence:                 " + lppid.getAminoAcidSequence());
                Console.WriteLine("Elution group id:            " + lppid.getPrimaryIsotopeCanonicalMoleculeID());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        private static void testMass(string LPPIDString)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine(LPPIDString);

            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(LPPIDString);
                Console.WriteLine("mass: " + lppid.getMonoisotopicMass());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        /// <summary>
        /// isCanonicalLPPID is checked first. A canonical string also passes isValidLPPID, so in
        /// the other order the "canonical" branch would never be reached.
        /// </summary>
        private static void testCanonical(string LPPIDString)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine(LPPIDString);

            try
            {
                if (CanonicalLinearPolyPeptide.isCanonicalLPPID(LPPIDString))
                {
                    Console.WriteLine("canonical");
                    Console.WriteLine(new CanonicalLinearPolyPeptide(LPPIDString).CLPPIDString);
                }
                else if (CanonicalLinearPolyPeptide.isValidLPPID(LPPIDString))
                {
                    Console.WriteLine("valid but not canonical");
                    Console.WriteLine(new CanonicalLinearPolyPeptide(LPPIDString).CLPPIDString);
                }
                else
                {
                    Console.WriteLine("invalid");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        private static void testValidation(string LPPIDString)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine(LPPIDString);

            try
            {
                if (CanonicalLinearPolyPeptide.isValidLPPID(LPPIDString))
                {
                    Console.WriteLine("valid");
                }
                else
                {
                    Console.WriteLine("invalid");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        private static void testConstructor(string LPPIDString)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine(LPPIDString);
            try
            {
                CanonicalLinearPolyPeptide lppid = new CanonicalLinearPolyPeptide(LPPIDString);
                Console.WriteLine(lppid.CLPPIDString);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        #endregion
    }
}
