// Stand-in for the SimpleFileBrowser plug-in: a load dialog with no screen. It reads the chosen path from
// standard input; an empty line cancels.
using System;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public enum PickMode { Files }

        public static void ShowLoadDialog(Action<string[]> onSuccess, Action onCancel, PickMode pickMode, bool allowMultiSelection)
        {
            var path = Console.ReadLine();
            if (string.IsNullOrEmpty(path)) onCancel();
            else onSuccess(new[] { path });
        }
    }
}
