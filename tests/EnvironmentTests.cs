/*
 * Checks how EnumPropertyDisplayName reads an enum value: the attribute's display name and
 * annotation when the value has one, and the value's own name for both when it has none.
 */
using EnvironmentVariables;
using Xunit;

namespace Tests
{
    public class EnvironmentTests
    {
        private enum Sample
        {
            [EnumPropertyDisplayName("Shown name", "a note")]
            Annotated,
            [EnumPropertyDisplayName("Only a name")]
            NameOnly,
            Plain
        }

        [Fact]
        public void EnumDisplayNamesFallBackToTheValueName()
        {
            Assert.Equal("Shown name", EnumPropertyDisplayName.GetDisplayName(Sample.Annotated));
            Assert.Equal("a note", EnumPropertyDisplayName.GetAnnotation(Sample.Annotated));
            // An attribute given only a name yields an empty annotation, not the display name.
            Assert.Equal("", EnumPropertyDisplayName.GetAnnotation(Sample.NameOnly));
            Assert.Equal("Plain", EnumPropertyDisplayName.GetDisplayName(Sample.Plain));
            Assert.Equal("Plain", EnumPropertyDisplayName.GetAnnotation(Sample.Plain));
        }
    }
}
