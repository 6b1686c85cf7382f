using System.Collections.Generic;
using System.IO;

namespace System.Windows.Forms
{
    /// <summary>
    /// File dialogs that open in the folder where the last dialog of the same key picked its
    /// file (for this run of the program).
    /// </summary>
    public static class SmartFileDialog
    {
        private static readonly Dictionary<string, string> lastFolders = new Dictionary<string, string>();

        public static SaveFileDialog getSaveFileDialog(string key)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            Prepare(dialog, key);
            return dialog;
        }

        public static OpenFileDialog getOpenFileDialog(string key)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            Prepare(dialog, key);
            return dialog;
        }

        /// <summary>The folder remembered under key, or null.</summary>
        private static string getLastFolder(string key)
        {
            string folder;
            lock (lastFolders)
            {
                return lastFolders.TryGetValue(key ?? "", out folder) ? folder : null;
            }
        }

        private static void Prepare(FileDialog dialog, string key)
        {
            string folder = getLastFolder(key);
            if (folder != null && Directory.Exists(folder))
            {
                dialog.InitialDirectory = folder;
            }
            dialog.FileOk += (sender, e) =>
            {
                string picked = Path.GetDirectoryName(((FileDialog)sender).FileName);
                if (!string.IsNullOrEmpty(picked))
                {
                    lock (lastFolders)
                    {
                        lastFolders[key ?? ""] = picked;
                    }
                }
            };
        }
    }
}
