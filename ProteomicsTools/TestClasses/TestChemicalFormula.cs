/*
 * Runs console checks on ChemicalFormula and IsotopeCount. Each suite passes a fixed list of
 * formula strings to a helper. The helper prints the input, runs one kind of operation, prints the
 * result and the elapsed time from DateTime.Now, and catches any exception so a failing case only
 * prints its message and the suite carries on. Nothing is asserted: the printed lines are read by
 * hand. run invokes only runString2CLPPIDTest, and the other suites must be called on their own.
 * All helpers except testConstructor check ChemicalFormula.isValid before they construct.
 */
using System;
using System.Collections.Generic;
using ProteomicsTools.Molecule;

namespace ProteomicsTools.TestClasses
{
    public class TestChemicalFormula
    {
        /// <summary>
        /// Blank lines frame a header so this suite's output stands apart when several test classes
        /// print to the same console.
        /// </summary>
        public static void run()
        {
            Console.WriteLine("\n");
            Console.WriteLine("TestChemicalFormula");
            Console.WriteLine("\n");

            // This is the only suite the entry point runs; runFunctionalityTest,
            // runValidationTests and runConstructorTests are not reached from here.
            runString2CLPPIDTest();

            Console.WriteLine("\n");
        }
        #region test functions
        /// <summary>
        /// Runs the add, remove, copy and clone sequence of testFunctionality on a range of inputs.
        /// The inputs cover plain and isotope-tagged elements, explicit and negative counts,
        /// repeated elements, ions with one or more charge signs, multi-element salts, varied mass
        /// numbers in parentheses, and elements other than C, H, N and O.
        /// </summary>
        public static void runFunctionalityTest()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runFunctionalityTest()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");
            testFunctionality("C");
            testFunctionality("(12)C");
            testFunctionality("(13)C");
            testFunctionality("(12)C1");
            testFunctionality("(12)C2");
            testFunctionality("C1");
            // Negative counts, with and without an isotope tag, show whether isValid accepts a
            // minus sign inside a count.
            testFunctionality("C-1");
            testFunctionality("(12)C-1");
            // The same isotope appears twice with counts 1 and -3, then a different isotope
            // follows, to show how repeated and mixed entries are rendered.
            testFunctionality("(12)C1(12)C-3(13)C10");
            testFunctionality("C1C-3");
            // Trailing plus or minus signs are charge markers, and these cases vary their number
            // and sign on the same body.
            testFunctionality("C1C-3+");
            testFunctionality("C1C-3-");
            testFunctionality("C1C-3+++");
            testFunctionality("C1C-3----");
            testFunctionality("C2");
            testFunctionality("C6");
            testFunctionality("C6H12O6");
            testFunctionality("C5(13)CH12O6");
            testFunctionality("(13)C6(3)H12(16)O6");
            testFunctionality("(12)C6(3)H12(16)O6");
            testFunctionality("(12)C6(3)H12(16)O6+");
            testFunctionality("(12)C6(3)H12(16)O6+++++++++++++++++++++");
            testFunctionality("H3O+");
            testFunctionality("OH-");
            testFunctionality("SO4--");
            testFunctionality("Mg++");
            testFunctionality("Na+Cl-");
            testFunctionality("NaCl");
            testFunctionality("Na2CO3");
            testFunctionality("Na2(12)CO3");
            testFunctionality("Na2(13)CO3");
            // The mass numbers in parentheses on carbon go from 12 up to 21 and then to 200, so
            // the output shows where a tagged isotope stops being accepted.
            testFunctionality("Na2(17)CO3");
            testFunctionality("Na2(18)CO3");
            testFunctionality("Na2(19)CO3");
            testFunctionality("Na2(20)CO3");
            testFunctionality("Na2(21)CO3");
            testFunctionality("Na2(200)CO3");
            testFunctionality("Fe");
            testFunctionality("F");
            testFunctionality("F2");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }

        /// <summary>
        /// Feeds the same kind of inputs as runValidationTests to testString2CLPPID, so each valid
        /// formula is shown in its CLPPID delta-string form.
        /// </summary>
        public static void runString2CLPPIDTest()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runString2CLPPIDTest()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");

            testString2CLPPID("C6H12O6");
            testString2CLPPID("C5(13)CH12O6");
            testString2CLPPID("(13)C6(3)H12(16)O6");
            testString2CLPPID("(12)C6(3)H12(16)O6");
            testString2CLPPID("(12)C6(3)H12(16)O6+");
            testString2CLPPID("(12)C6(3)H12(16)O6+++++++++++++++++++++");
            // After a long charge run, these cases add a digit, a letter or a run of minus signs,
            // to see whether anything may follow or interrupt the charge.
            testString2CLPPID("(12)C6(3)H12(16)O6+++++++++++++++++++++1");
            testString2CLPPID("(12)C6(3)H12(16)O6++++++++++a+++++++++++");
            testString2CLPPID("(12)C6(3)H12(16)O6++++++++++----+++++++++++");
            testString2CLPPID("(12)C6(3)H12(16)O6++++++++++----+++++++++++a");
            testString2CLPPID("(13)C6(3)H12(16)O6++++++++++----+++++++++++a");
            // An isotope tag far too long for an int, placed on an input that is already
            // malformed.
            testString2CLPPID("(1300000000000000)C6(3)H12(16)O6++++++++++----+++++++++++a");
            testString2CLPPID("H3O+");
            // D and T are tried where H3O+ uses H, to show whether they are read as element
            // symbols.
            testString2CLPPID("D3O+");
            testString2CLPPID("T3O+");
            testString2CLPPID("OH-");
            testString2CLPPID("SO4--");
            testString2CLPPID("Mg++");
            testString2CLPPID("Na+Cl-");
            testString2CLPPID("NaCl");
            testString2CLPPID("Na2CO3");
            testString2CLPPID("Na2(12)CO3");
            testString2CLPPID("Na2(13)CO3");
            testString2CLPPID("Na2(17)CO3");
            testString2CLPPID("Na2(18)CO3");
            testString2CLPPID("Na2(19)CO3");
            testString2CLPPID("Na2(20)CO3");
            testString2CLPPID("Na2(21)CO3");
            testString2CLPPID("Na2(200)CO3");
            testString2CLPPID("Fe");
            // Letters that form no element, a lone minus sign, an underscore, bare or
            // empty-looking isotope tags, a lone digit and lone symbols each probe how isValid
            // rejects input.
            testString2CLPPID("lkjdf");
            testString2CLPPID("-");
            testString2CLPPID("F");
            testString2CLPPID("F2");
            testString2CLPPID("_");
            testString2CLPPID("_F");
            testString2CLPPID("_C");
            testString2CLPPID("_(13)");
            testString2CLPPID("1");
            testString2CLPPID("(1)");
            testString2CLPPID("(1)C4");
            testString2CLPPID("(1)C");
            testString2CLPPID("&");
            testString2CLPPID("+");


            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }
        /// <summary>
        /// Same inputs as runString2CLPPIDTest, but each valid formula is printed through the
        /// String property instead of CLPPIDString.
        /// </summary>
        public static void runValidationTests()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runValidationTests()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");

            testValidation("C6H12O6");
            testValidation("C5(13)CH12O6");
            testValidation("(13)C6(3)H12(16)O6");
            testValidation("(12)C6(3)H12(16)O6");
            testValidation("(12)C6(3)H12(16)O6+");
            testValidation("(12)C6(3)H12(16)O6+++++++++++++++++++++");
            testValidation("(12)C6(3)H12(16)O6+++++++++++++++++++++1");
            testValidation("(12)C6(3)H12(16)O6++++++++++a+++++++++++");
            testValidation("(12)C6(3)H12(16)O6++++++++++----+++++++++++");
            testValidation("(12)C6(3)H12(16)O6++++++++++----+++++++++++a");
            testValidation("(13)C6(3)H12(16)O6++++++++++----+++++++++++a");
            testValidation("(1300000000000000)C6(3)H12(16)O6++++++++++----+++++++++++a");
            testValidation("H3O+");
            testValidation("D3O+");
            testValidation("T3O+");
            testValidation("OH-");
            testValidation("SO4--");
            testValidation("Mg++");
            testValidation("Na+Cl-");
            testValidation("NaCl");
            testValidation("Na2CO3");
            testValidation("Na2(12)CO3");
            testValidation("Na2(13)CO3");
            testValidation("Na2(17)CO3");
            testValidation("Na2(18)CO3");
            testValidation("Na2(19)CO3");
            testValidation("Na2(20)CO3");
            testValidation("Na2(21)CO3");
            testValidation("Na2(200)CO3");
            testValidation("Fe");
            testValidation("lkjdf");
            testValidation("-");
            testValidation("F");
            testValidation("F2");
            testValidation("_");
            testValidation("_F");
            testValidation("_C");
            testValidation("_(13)");
            testValidation("1");
            testValidation("(1)");
            testValidation("(1)C4");
            testValidation("(1)C");
            testValidation("&");
            testValidation("+");


            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }

        /// <summary>
        /// Private suite that builds formulas without first calling isValid, so the output shows
        /// the constructor's own response, starting with the parameterless constructor and a null
        /// argument.
        /// </summary>
        private static void runConstructorTests()
        {
            Console.WriteLine("########################################################");
            Console.WriteLine("runConstructorTests()");
            Console.WriteLine("########################################################");
            Console.WriteLine("");
            Console.WriteLine("testing empty ChemicalFormula constructor:");
            DateTime start = DateTime.Now;
            try
            {
                // The parameterless constructor has no input at all; printing String shows what an
                // empty formula renders as.
                ChemicalFormula tmp = new ChemicalFormula();
                string s = tmp.String;
                Console.WriteLine("string from object: " + s);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("testing null constructor:");
            // Passing null straight to the string constructor shows whether it throws or yields an
            // empty formula. Any exception is caught and printed inside testConstructor.
            testConstructor(null);
            testConstructor("C6H12O6");
            testConstructor("C5(13)CH12O6");
            testConstructor("H3O+");
            testConstructor("D3O+");
            testConstructor("T3O+");
            testConstructor("OH-");
            testConstructor("SO4--");
            testConstructor("Mg++");
            testConstructor("Na+Cl-");
            testConstructor("NaCl");
            testConstructor("Na2CO3");
            testConstructor("Na2(17)CO3");
            testConstructor("Na2(18)CO3");
            testConstructor("Na2(19)CO3");
            testConstructor("Na2(20)CO3");
            testConstructor("Na2(21)CO3");
            testConstructor("Fe");

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }
        #endregion
        #region test case functions
        /// <summary>
        /// For a formula that passes isValid, this applies in order: an IsotopeCount add and
        /// remove, a ChemicalFormula add and remove, and a string add and remove. It then copies
        /// the formula and clones each of its isotope entries. Each step changes the same
        /// testFormula, so every printed line builds on the one before it.
        /// </summary>
        private static void testFunctionality(string formula)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("string:  '" + formula + "'");

            try
            {
                if (ChemicalFormula.isValid(formula))
                {
                    ChemicalFormula testFormula = new ChemicalFormula(formula);
                    // regular isotopes
                    IsotopeCount isotopeCount = new IsotopeCount(12, "C", 10);
                    // Adds 10 of IsotopeCount(12, "C") and then removes 11. The net change is one
                    // fewer of that isotope than the input had, so "C1" would be printed after the
                    // extra one is taken off.
                    testFormula.add(isotopeCount);
                    Console.WriteLine("add:     '" + isotopeCount.String + "'");
                    string s = testFormula.String;
                    Console.WriteLine("added:   '" + s + "'");
                    IsotopeCount isotopeCount2 = new IsotopeCount(12, "C", 11);
                    testFormula.remove(isotopeCount2);
                    Console.WriteLine("remove:  '" + isotopeCount2.String + "'");
                    string s2 = testFormula.String;
                    Console.WriteLine("removed: '" + s2 + "'");

                    // multiple isotopes
                    ChemicalFormula testFormula2 = new ChemicalFormula("(2)H3Ca10S-5");
                    // The same ChemicalFormula object is added and then removed, so s4 can be
                    // compared with s2 to see whether the pair cancels out. Its negative S count
                    // also tests adding a negative amount.
                    testFormula.add(testFormula2);
                    Console.WriteLine("add:     '" + testFormula2.String + "'");
                    string s3 = testFormula.String;
                    Console.WriteLine("added:   '" + s3 + "'");
                    testFormula.remove(testFormula2);
                    Console.WriteLine("remove:  '" + testFormula2.String + "'");
                    string s4 = testFormula.String;
                    Console.WriteLine("removed: '" + s4 + "'");

                    // multiple isotopes using string
                    string formulaString = "(2)H3Ca10S-5";
                    // This repeats the add and remove round trip using the string overloads with
                    // the same text, so s5 and s6 can be compared with s3 and s4.
                    testFormula.add(formulaString);
                    Console.WriteLine("add:     '" + formulaString + "'");
                    string s5 = testFormula.String;
                    Console.WriteLine("added:   '" + s5 + "'");
                    testFormula.remove(formulaString);
                    Console.WriteLine("remove:  '" + formulaString + "'");
                    string s6 = testFormula.String;
                    Console.WriteLine("removed: '" + s6 + "'");

                    // The copy is taken after all the round trips. Later reads go through
                    // testFormula3, and testFormula is not changed again.
                    ChemicalFormula testFormula3 = testFormula.copy();
                    string s7 = testFormula3.String;
                    Console.WriteLine("cloned:  '" + s7 + "'");

                    // The entries of IsotopeCountDic are read and each one is cloned and printed,
                    // so the output lists every isotope the copy holds.
                    Dictionary<string, IsotopeCount> isotopeCounts = testFormula3.IsotopeCountDic;
                    foreach (string key in isotopeCounts.Keys)
                    {
                        IsotopeCount tmp = isotopeCounts[key].clone();
                        Console.WriteLine("cloned IsotopeCount: '" + tmp.String + "'");
                    }
                }
                else
                {
                    Console.WriteLine("invalid chemical formula");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");
        }
        /// <summary>
        /// Converts a formula to its CLPPID delta string, but only when isValid accepts it;
        /// otherwise it prints "invalid" without constructing anything.
        /// </summary>
        private static void testString2CLPPID(string formula)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("string:              " + formula);

            try
            {
                if (ChemicalFormula.isValid(formula))
                {
                    string s1 = new ChemicalFormula(formula).CLPPIDString;
                    Console.WriteLine("CLPPID delta string: " + s1);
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
        /// <summary>
        /// Like testString2CLPPID but prints String instead of CLPPIDString. Putting the two
        /// outputs side by side shows how the two notations differ for the same input.
        /// </summary>
        private static void testValidation(string formula)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("string:             " + formula);

            try
            {
                if (ChemicalFormula.isValid(formula))
                {
                    string s1 = new ChemicalFormula(formula).String;
                    Console.WriteLine("string from object: " + s1);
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
        /// <summary>
        /// Builds with no isValid guard, so any rejection shows up as the caught exception's
        /// message rather than "invalid".
        /// </summary>
        private static void testConstructor(string s)
        {
            DateTime start = DateTime.Now;
            Console.WriteLine("string:             " + s);

            try
            {
                string s1 = new ChemicalFormula(s).String;
                Console.WriteLine("string from object: " + s1);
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
