/*
 * Outcome codes a file operation can report, from OK to FAILED.
 */
using System.Data.Common;
using System.Windows.Forms;

namespace EnvironmentVariables
{
    public enum FileOperationResult
    {
        OK,
        ALREADY_EXISTS,
        SRC_NOT_FOUND,
        FAILED
    }
}
