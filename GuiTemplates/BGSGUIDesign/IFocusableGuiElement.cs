namespace GuiTemplates.BGSGUIDesign
{
    /// <summary>
    /// Returning false from LoosingFocus keeps the current element selected.
    /// </summary>
    public interface IFocusableGuiElement
    {
        /// <summary>
        /// This will be called on a Control that acts like an own subgui but is part
        /// of another gui(F.e. on TELVOTROMenuPanels of TELVOTROMainGuiPanel). If the gui loses its focus
        /// this would be the event to save the data if needed and clean up resources if the window 
        /// is ClosedOnLooseFocus. If false is returned the window will not lose its focus
        /// </summary>
        bool LoosingFocus();
        /// <summary>
        /// this will be calles if this gui element gets the focus. Like in the loosing focus function 
        /// this gui should be prepared to get focus. Like recropping images and data that displays
        /// changable data
        /// </summary>
        void SetFocus();
    }
}
