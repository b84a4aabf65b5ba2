// Stand-in for StandaloneFileBrowser (SFB). There is no desktop to show a dialog on: the chosen path
// comes from the environment setting FILE_DIALOG_PATH or, when it is unset, one line read from
// standard input. An empty answer means the dialog was cancelled (no paths / an empty path).
using System;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        static string Ask(string title)
        {
            var path = Environment.GetEnvironmentVariable("FILE_DIALOG_PATH");
            if (path == null)
            {
                Console.Out.WriteLine(title + ": path?");
                path = Console.In.ReadLine();
            }
            return path?.Trim() ?? "";
        }

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            var path = Ask(title);
            return path == "" ? Array.Empty<string>() : new[] { path };
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension) => Ask(title);
    }
}
