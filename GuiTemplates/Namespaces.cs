// Namespaces of the GuiTemplates library that the files only import.

namespace GuiTemplates.Icons
{
}

namespace GuiTemplates.BackgroundWorker
{
}

namespace GuiTemplates.TELVOTROCropper
{
}

namespace GuiTemplates.TELVOTROFlatListViewComponents
{
}
