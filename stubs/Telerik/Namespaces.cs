// Stand-in for Telerik UI for WinForms (commercial, served by no registry here), written from
// the calls that this project's files make; it is not the vendor's code.
// Namespaces that the project's files only import: a namespace of a referenced assembly is
// seen only through a type in it, so each holds one small marker type and nothing else.

namespace Telerik.WinControls.Elements
{
    /// <summary>Marks the namespace Telerik.WinControls.Elements, which the files only import.</summary>
    internal static class NamespaceMarker { }
}

namespace Telerik.WinControls.Data
{
    /// <summary>Marks the namespace Telerik.WinControls.Data, which the files only import.</summary>
    internal static class NamespaceMarker { }
}

namespace Telerik.Data.Expressions
{
    /// <summary>Marks the namespace Telerik.Data.Expressions, which the files only import.</summary>
    internal static class NamespaceMarker { }
}
