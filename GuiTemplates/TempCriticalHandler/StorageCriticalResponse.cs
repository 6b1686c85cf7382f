/*
 * Holds the two possible responses, ABORT or PROCEED, to a critical storage state.
 */
namespace GuiTemplates.TempCriticalHandler
{
    public enum StorageCriticalResponse { ABORT, PROCEED }
}
