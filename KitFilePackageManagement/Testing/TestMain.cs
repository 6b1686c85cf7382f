/*
 * Loads the third-from-last stored version of test.kit, which needs at least three versions, and
 * saves it over test.kit.
 */
using System;
using KitFilePackageManagement;

namespace KitFilePackageManagement.Testing
{
    public class TestMain
    {
        [STAThread]
        static void Main(string[] args)
        {
            KitFileManager kit = new KitFileManager("test.kit");
            var vkeys = kit.getKitVersions();
            kit.loadVersion(vkeys[vkeys.Length - 3]).saveAs("test.kit");

        }
    }
}
