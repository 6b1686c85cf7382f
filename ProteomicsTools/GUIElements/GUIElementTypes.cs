/*
 * Declares a handler delegate that carries a selected ChemicalElement, and a terminus choice for
 * labels with display texts for each option.
 */
using EnvironmentVariables;
using System.Windows.Forms;
using TokenizedParsingEditor;

namespace ProteomicsTools.GUIElements
{
    public delegate void ElementSelectedEventHandler(object sender, ChemicalElement element);

    public enum LabelType
    {
        [EnumPropertyDisplayName("C-Terminal")] CTERM, [EnumPropertyDisplayName("N-Terminal")] NTERM, [EnumPropertyDisplayName("All")] ALL
    }
}
