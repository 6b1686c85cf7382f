/*
 * Declares the handler signature for events that request an export name.
 */
using System.Windows.Forms;

namespace System
{
    public delegate void ExportNameRequestEventHandler(object sender, ExportNameRequestEventArgs e);
}
