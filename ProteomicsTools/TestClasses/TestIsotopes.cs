/*
 * Console driver that exercises the Isotopes singleton lookups by brute force. Each method prints
 * a header and tries candidate symbols built from the letters A to Z, plus two-letter pairs in one
 * case. It prints every lookup that succeeds, then the elapsed milliseconds. Lookups that throw
 * are caught and skipped, so unknown symbols produce no output. run calls the methods in a fixed
 * order after an initialization step.
 */
using ProteomicsTools.Molecule;
using System;

namespace ProteomicsTools.TestClasses
{
    public class TestIsotopes
    {
        /// <summary>
        /// Blank lines separate each test's output. The methods run one after another and share no
        /// state besides the Isotopes instance.
        /// </summary>
        public static void run()
        {
            Console.WriteLine("\n");
            Console.WriteLine("test Isotopes");
            Console.WriteLine("\n");

            runInitializationTests();

            rungetMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol();

            rungetMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol();

            rungetNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol();


            rungetPrimaryIsotopeAtomicSymbolByAtomicSymbol();

            rungetAtomicNumbersByPrimaryIsotopeAtomicSymbolandgetNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol();


            Console.WriteLine("\n");
        }

        public static void runInitializationTests()
        {
            Console.WriteLine("runInitializationTests()");
            // Times only the getInstance call, which is the first one that run() makes.
            DateTime start = DateTime.Now;

            Console.WriteLine("initialize");
            Isotopes.getInstance();
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("\n");
        }

        public static void rungetMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol()
        {
            Console.WriteLine("rungetMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol()");
            DateTime start = DateTime.Now;
            string symbol;
            string symbol2;
            // Iterates over char codes so that each uppercase letter becomes a one-character
            // symbol, giving 26 lookups.
            for(int i = 'A'; i <= 'Z'; i++)
            {
                symbol = ((char)i).ToString();
                try
                {
                    // Only successful lookups print; an unknown symbol throws, and the empty catch
                    // moves on to the next letter.
                    Console.WriteLine("mass number of " + symbol + " is " + Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(symbol));
                }
                catch (Exception)
                {
                }
            }
            // Tries every uppercase-then-lowercase pair, such as 'Ca' or 'Zz', giving 26 × 26 =
            // 676 lookups.
            for (int i = 'A'; i <= 'Z'; i++)
            {
                for (int j = 'a'; j <= 'z'; j++)
                {
                    symbol = (char)i + "";
                    symbol2 = (char)j + "";
                    string s = symbol + symbol2;
                    try
                    {

                        Console.WriteLine("mass number of " + s + " is " + Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByPrimaryIsotopeAtomicSymbol(s));
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            // The elapsed time includes console output, not just the lookups.
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("\n");
        }


        public static void rungetMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol()
        {
            Console.WriteLine("rungetMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol()");
            DateTime start = DateTime.Now;
            string symbol;
            for (int i = 'A'; i <= 'Z'; i++)
            {
                symbol = ((char)i).ToString();
                try
                {
                    // Looks up by atomic symbol rather than by primary isotope symbol, over the
                    // same 26 single letters.
                    Console.WriteLine("mass number of " + symbol + " is " + Isotopes.getInstance().getMassNumberOfNaturallyMostAbundantIsotopeByAtomicSymbol(symbol));
                }
                catch (Exception e)
                {
                }
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("\n");
        }

        public static void rungetNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol()
        {
            Console.WriteLine("rungetNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol()");
            DateTime start = DateTime.Now;
            string symbol;
            for (int i = 'A'; i <= 'Z'; i++)
            {
                symbol = ((char)i).ToString();
                // Covers mass numbers 0 to 254. With <= the byte would wrap from 255 back to 0 and
                // the loop would never end. That is 255 calls per letter, 6630 in total.
                for (byte j = 0; j < byte.MaxValue; j++)
                {
                    try
                    {
                        // A failure skips only that mass number, since the try sits inside the j
                        // loop.
                        Console.WriteLine("natural isotope rank of mass number " + j + " and isotope " + symbol + " is " + Isotopes.getInstance().getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(j, symbol));
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("\n");
        }

        public static void rungetPrimaryIsotopeAtomicSymbolByAtomicSymbol()
        {
            Console.WriteLine("rungetPrimaryIsotopeAtomicSymbolByAtomicSymbol()");
            DateTime start = DateTime.Now;
            string symbol;
            for (int i = 'A'; i <= 'Z'; i++)
            {
                symbol = ((char)i).ToString();
                try
                {
                    // Prints the primary isotope symbol that the singleton maps each single letter
                    // to.
                    Console.WriteLine("primary isotope of " + symbol + " is " + Isotopes.getInstance().getPrimaryIsotopeAtomicSymbolByAtomicSymbol(symbol));
                }
                catch (Exception e)
                {
                }
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds+" ms\n");

            Console.WriteLine("\n");
        }

        public static void rungetAtomicNumbersByPrimaryIsotopeAtomicSymbolandgetNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol()
        {
            Console.WriteLine("getAtomicNumbersByPrimaryIsotopeAtomicSymbol and getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol");
            DateTime start = DateTime.Now;
            string symbol;
            for (int i = 'A'; i <= 'Z'; i++)
            {
                symbol = ((char)i).ToString();
                try
                {
                    // Feeds each value returned for the symbol back into the rank lookup as its
                    // mass number. An exception from either call skips the rest of that letter.
                    foreach (short atomicNumber in Isotopes.getInstance().getMassNumbersByPrimaryIsotopeAtomicSymbol(symbol, false))
                    {
                        Console.WriteLine("rank of " + symbol + " and atomic number " + atomicNumber + " is " + Isotopes.getInstance().getNaturalIsotopeRankByMassNumberAndPrimaryIsotopeAtomicSymbol(atomicNumber, symbol));
                    }
                }
                catch (Exception e)
                {
                }
            }
            Console.WriteLine(DateTime.Now.Subtract(start).TotalMilliseconds + " ms\n");

            Console.WriteLine("\n");
        }
    }
}
