namespace GuiTemplates.TELVOTROWizard
{
}
