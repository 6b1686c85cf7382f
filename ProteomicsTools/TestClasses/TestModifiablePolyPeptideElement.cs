/*
 * Builds ModifiablePolyPeptideElement objects from an enum kind and a delta formula string and
 * prints what each object reports, as a console-only check with no assertions. The same sample
 * list goes through three helpers that query more and more of the object: testConstructor reads
 * only the net formula, testValidation adds the feasibility check and the CLPPID string, and
 * testFunctionality adds the kind checks and the basic symbol. Each helper catches any exception
 * and prints its message, so one bad sample never stops the run. No state is shared between calls;
 * every helper builds its own object.
 */
using ProteomicsTools.Molecule;
using System;
namespace ProteomicsTools.TestClasses
{
	/// <summary>
	/// Console test that prints the results of building ModifiablePolyPeptideElement objects from
	/// sample formulas and reports exceptions.
	/// </summary>
	internal class TestModifiablePolyPeptideElement
	{
		/// <summary>
		/// Runs the constructor tests, then the validation tests, then the functionality tests.
		/// </summary>
		public static void run()
		{
			// Passing "\n" to WriteLine writes that line break and then the line end, so each of
			// these calls leaves two empty lines in the output.
			Console.WriteLine("\n");
			Console.WriteLine("TestTestModifiablePolyPeptideElement");
			Console.WriteLine("\n");
			// runConstructorTests is private, so code outside this class reaches it only through
			// run.
			TestModifiablePolyPeptideElement.runConstructorTests();
			TestModifiablePolyPeptideElement.runValidationTests();
			TestModifiablePolyPeptideElement.runFunctionalityTest();
			Console.WriteLine("\n");
		}
		/// <summary>
		/// Every fixed sample uses the Nterm kind; only the loop at the end varies the kind, always
		/// with the same delta.
		/// </summary>
		public static void runFunctionalityTest()
		{
			Console.WriteLine("########################################################");
			Console.WriteLine("runFunctionalityTest()");
			Console.WriteLine("########################################################");
			Console.WriteLine("");
			// The samples cover plain formulas, isotope tags in parentheses, charges given as plus
			// and minus signs, and isotope numbers 17 to 21 on sodium carbonate.
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C6H12O6");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C5(13)CH12O6");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "H3O+");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "D3O+");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "T3O+");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "OH-");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "SO4--");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Mg++");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na+Cl-");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "NaCl");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(17)CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(18)CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(19)CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(20)CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(21)CO3");
			TestModifiablePolyPeptideElement.testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Fe");
			// Every enum value is combined with the negative delta "C-4" to see how each kind
			// handles a removal.
			Array values = Enum.GetValues(typeof(ModifiablePolyPeptideElement.EnumMPPEID));
			for (int i = 0; i < values.Length; i++)
			{
				// Array.GetValue returns the enum value boxed as object, so it must be cast back
				// to EnumMPPEID before it can be passed on.
				object obj = values.GetValue(i);
				TestModifiablePolyPeptideElement.testFunctionality((ModifiablePolyPeptideElement.EnumMPPEID)obj, "C-4");
			}
			Console.WriteLine("\n");
			Console.WriteLine("\n");
		}
		/// <summary>
		/// Uses the same samples as the other two groups plus extra removal cases, but prints only
		/// what testValidation queries, without the kind checks or the basic symbol.
		/// </summary>
		public static void runValidationTests()
		{
			Console.WriteLine("########################################################");
			Console.WriteLine("runValidationTests()");
			Console.WriteLine("########################################################");
			Console.WriteLine("");
			// The label is printed once and applies only to the first call after it.
			Console.WriteLine("testing null constructor:");
			// A null formula is passed on purpose; any exception is caught and printed.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, null);
			// From here the list follows the functionality samples in the same order, so the
			// output of the three groups can be lined up entry by entry.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C6H12O6");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C5(13)CH12O6");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "H3O+");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "D3O+");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "T3O+");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "OH-");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "SO4--");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Mg++");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na+Cl-");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "NaCl");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(17)CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(18)CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(19)CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(20)CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(21)CO3");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Fe");
			// As in the functionality group, each kind is tried once with the delta "C-4".
			Array values = Enum.GetValues(typeof(ModifiablePolyPeptideElement.EnumMPPEID));
			for (int i = 0; i < values.Length; i++)
			{
				object obj = values.GetValue(i);
				TestModifiablePolyPeptideElement.testValidation((ModifiablePolyPeptideElement.EnumMPPEID)obj, "C-4");
			}
			// The negative deltas, including one isotope removal, check which removals each
			// element kind accepts.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C-1H-3");
			// Differs from the sample before it only by one more hydrogen removed, so comparing
			// the two outputs shows whether that extra removal changes the result.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C-1H-4");
			// Adds the removal of one tagged carbon to the first sample, combining a plain removal
			// with an isotope removal.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C-1H-3(13)C-1");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "H-1");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "H-2");
			// The same single hydrogen removal as in the sample two lines up, written with the
			// isotope tag (2), for the A kind.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "(2)H-1");
			// The default enum value is checked alongside the named members.
			TestModifiablePolyPeptideElement.testValidation(default(ModifiablePolyPeptideElement.EnumMPPEID), "H-1");
			TestModifiablePolyPeptideElement.testValidation(default(ModifiablePolyPeptideElement.EnumMPPEID), "H-2");
			// For R the pair again differs by one unit, here one oxygen, alongside a hydrogen
			// removal.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.R, "H-1O-1");
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.R, "H-1O-2");
			// These mix removals with additions: a carbon and a hydrogen are removed and one
			// tagged carbon is added.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "C-1H-1(13)C");
			// Two carbons are removed and two tagged carbons added, so the atom count stays the
			// same and only the isotope labels change.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "C-2(13)C2");
			// Extends the previous swap with one oxygen replaced by one tagged oxygen.
			TestModifiablePolyPeptideElement.testValidation(ModifiablePolyPeptideElement.EnumMPPEID.A, "C-2(13)C2O-1(18)O");
			Console.WriteLine("\n");
			Console.WriteLine("\n");
		}
		/// <summary>
		/// testConstructor only builds the object and reads its net formula, so any message printed
		/// in this group comes from the constructor or that one call.
		/// </summary>
		private static void runConstructorTests()
		{
			Console.WriteLine("########################################################");
			Console.WriteLine("runConstructorTests()");
			Console.WriteLine("########################################################");
			Console.WriteLine("");
			Console.WriteLine("testing null constructor:");
			// The null formula case runs first in this group as well.
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, null);
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C6H12O6");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "C5(13)CH12O6");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "H3O+");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "D3O+");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "T3O+");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "OH-");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "SO4--");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Mg++");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na+Cl-");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "NaCl");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(17)CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(18)CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(19)CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(20)CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Na2(21)CO3");
			TestModifiablePolyPeptideElement.testConstructor(ModifiablePolyPeptideElement.EnumMPPEID.Nterm, "Fe");
			// Each kind is paired with the same removal delta used in the other two groups.
			Array values = Enum.GetValues(typeof(ModifiablePolyPeptideElement.EnumMPPEID));
			for (int i = 0; i < values.Length; i++)
			{
				object obj = values.GetValue(i);
				TestModifiablePolyPeptideElement.testConstructor((ModifiablePolyPeptideElement.EnumMPPEID)obj, "C-4");
			}
			Console.WriteLine("\n");
			Console.WriteLine("\n");
		}
		/// <summary>
		/// Each step after the constructor runs only if every earlier step returned without
		/// throwing; the first exception skips the rest of the try block, prints its message, and
		/// the timing line still follows.
		/// </summary>
		private static void testFunctionality(ModifiablePolyPeptideElement.EnumMPPEID en, string s)
		{
			// The reported time includes the console output, so it is only a rough figure.
			DateTime now = DateTime.Now;
			Console.WriteLine("functionality");
			Console.WriteLine("enum:                        " + en.ToString());
			Console.WriteLine("delta chemical formula:      " + s);
			try
			{
				// If the constructor throws, none of the queries below run and only the exception
				// message is printed for this sample.
				ModifiablePolyPeptideElement modifiablePolyPeptideElement = new ModifiablePolyPeptideElement(en, s);
				// Feasibility is printed before and again after the other queries, so the two
				// results can be compared.
				if (!modifiablePolyPeptideElement.isPossibleChemicalFormula())
				{
					Console.WriteLine("isPossibleChemicalFormula(): ChemicalFormula not possible!");
				}
				// CLPPIDString is read before the net formula, so an exception here hides the net
				// formula output for this sample.
				string str = modifiablePolyPeptideElement.CLPPIDString;
				Console.WriteLine("CLPPID from object:          " + str);
				string netChemicalFormulaString = modifiablePolyPeptideElement.getNetChemicalFormulaString();
				Console.WriteLine("String from object:          " + netChemicalFormulaString);
				// Each kind check is a separate if, so one element may print several of these
				// lines, or none when every check returns false.
				if (modifiablePolyPeptideElement.isAminoAcid())
				{
					Console.WriteLine("is aa");
				}
				if (modifiablePolyPeptideElement.isCTerminus())
				{
					Console.WriteLine("is C-terminus");
				}
				if (modifiablePolyPeptideElement.isNTerminus())
				{
					Console.WriteLine("is N-terminus");
				}
				if (modifiablePolyPeptideElement.isTerminus())
				{
					Console.WriteLine("is Terminus");
				}
				Console.WriteLine("basic symbol:                " + modifiablePolyPeptideElement.BasicMPPESymbolForCLPPID);
				// Unlike the first feasibility check, which prints only on failure, this one
				// prints either outcome, so every sample that reaches this point shows a result.
				if (modifiablePolyPeptideElement.isPossibleChemicalFormula())
				{
					Console.WriteLine("isPossibleChemicalFormula(): possible");
				}
				else
				{
					Console.WriteLine("isPossibleChemicalFormula(): ChemicalFormula not possible!");
				}
			}
			catch (Exception ex)
			{
				// Only the message is printed; the exception type and stack trace are not shown.
				Console.WriteLine(ex.Message);
			}
			// This line is outside the try block, so the elapsed time is printed for failing
			// samples too; it comes from two DateTime.Now readings.
			Console.WriteLine(DateTime.Now.Subtract(now).TotalMilliseconds + " ms\n");
		}
		/// <summary>
		/// Queries the feasibility check, the CLPPID string and the net formula, in that order, but
		/// none of the kind checks.
		/// </summary>
		private static void testValidation(ModifiablePolyPeptideElement.EnumMPPEID en, string s)
		{
			DateTime now = DateTime.Now;
			Console.WriteLine("validity");
			Console.WriteLine("enum:                        " + en.ToString());
			Console.WriteLine("delta chemical formula:      " + s);
			try
			{
				ModifiablePolyPeptideElement modifiablePolyPeptideElement = new ModifiablePolyPeptideElement(en, s);
				// A feasible formula prints nothing here; only a failure is reported, so silence
				// on this line means the check passed.
				if (!modifiablePolyPeptideElement.isPossibleChemicalFormula())
				{
					Console.WriteLine("isPossibleChemicalFormula(): ChemicalFormula not possible!");
				}
				string str = modifiablePolyPeptideElement.CLPPIDString;
				Console.WriteLine("CLPPID from object:          " + str);
				string netChemicalFormulaString = modifiablePolyPeptideElement.getNetChemicalFormulaString();
				Console.WriteLine("String from object:          " + netChemicalFormulaString);
			}
			catch (Exception ex)
			{
				// As in the other helpers, a throw skips the remaining queries and only the
				// message is printed.
				Console.WriteLine(ex.Message);
			}
			Console.WriteLine(DateTime.Now.Subtract(now).TotalMilliseconds + " ms\n");
		}
		/// <summary>
		/// The smallest of the three helpers: the object is not kept in a variable and only its net
		/// formula is read.
		/// </summary>
		private static void testConstructor(ModifiablePolyPeptideElement.EnumMPPEID en, string s)
		{
			DateTime now = DateTime.Now;
			Console.WriteLine("constructor");
			Console.WriteLine("enum:                   " + en.ToString());
			Console.WriteLine("delta chemical formula: " + s);
			try
			{
				// Construction and the read share one expression, so a throw from the constructor
				// and a throw from the getter reach the same catch and print the same way.
				string netChemicalFormulaString = new ModifiablePolyPeptideElement(en, s).getNetChemicalFormulaString();
				Console.WriteLine("String from object:     " + netChemicalFormulaString);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			// Printed after the catch, so every sample ends with a timing line whether it
			// succeeded or not.
			Console.WriteLine(DateTime.Now.Subtract(now).TotalMilliseconds + " ms\n");
		}
	}
}
