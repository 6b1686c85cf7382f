/*
 * Declares the delegate used to report finalize-panel data to listeners.
 */
namespace KitFilePackageManagement
{

    public delegate void FinalizePanelData(object sender, FinalizePanelDataArgs e);

}
