using System.Collections.Generic;
using System.Linq;
using ProteomicsTools.Parser.CustomModificationParsing;
using Xunit;

namespace Tests
{
    public class SequenceParsingTests
    {
        [Fact]
        public void ParseStripsBracketedModifications()
        {
            ParsingResult result = new CustomModifiedSequenceParser(false).Parse("_[Acetyl]PEPM[+O]K_");
            Assert.Equal("_PEPMK_", result.StrippedCMID);
            Assert.Empty(result.Errors);
            Assert.Equal(new[] { "Acetyl", "+O" }, result.Modifications.Select(m => m.Value));
            Assert.Equal(new[] { 0, 4 }, result.Modifications.Select(m => m.Key));
        }

        [Fact]
        public void UniqueModificationIdsSkipSequencesWithBracketErrors()
        {
            List<ParsingError> errors;
            HashSet<string> ids = new CustomModifiedSequenceParser(false).GetAllUniqueModificationIDs(
                new[] { "_PEPM[Oxidation]K_", "_M[Oxidation]C[CAM]K_", "_PEP[Bad_", "_PE]P_", "_P[a[b]]K_" }, out errors);
            Assert.Equal(new HashSet<string> { "Oxidation", "CAM" }, ids);
            Assert.Equal(3, errors.Count);
            Assert.All(errors, e => Assert.True(e is BacketsParsingError && e.Unrecoverable));
            Assert.Equal(new[] { "_PEP[Bad_", "_PE]P_", "_P[a[b]]K_" }, errors.Select(e => e.InputSequence));
        }

        [Fact]
        public void StrictParserThrowsOnUnbalancedBrackets()
        {
            Assert.Throws<System.FormatException>(() => new CustomModifiedSequenceParser(true).Parse("_PEP[+O_"));
        }
    }
}
