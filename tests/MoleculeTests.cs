using System;
using System.Collections.Generic;
using System.Linq;
using FragLib.TransferObjects;
using Xunit;

namespace Tests
{
    public class MoleculeTests
    {
        [Fact]
        public void AliasedEnumMembersShareValuesAndPrintTheNamesFilesUse()
        {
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
                Assert.Equal(name, parsed.ToString());
            }
            Assert.Equal("NoLoss", CommonLossTypes.None.ToString());
            Assert.Equal("H2O", CommonLossTypes.H2o.ToString());
            // arrays are sized by Enum.GetValues and indexed by the value
            int max = Enum.GetValues(typeof(IonTypes)).Cast<int>().Max();
            Assert.Equal(Enum.GetValues(typeof(IonTypes)).Cast<int>().Distinct().Count() - 1, max);
        }
    }
}
