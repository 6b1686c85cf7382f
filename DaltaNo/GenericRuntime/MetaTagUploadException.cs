using System.Security.Permissions;

namespace DaltaNo.GenericRuntime
{
}
