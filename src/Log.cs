using System;
using System.IO;

namespace MsgViewer {
    /// <summary>
    /// Every failure that the viewer catches is appended, with its time, to MsgViewerErrorLog.txt in the
    /// user's home folder.
    /// </summary>
    public static class Log
    {
        static readonly object fileLock = new object ();

        public static void WriteErrorLog (string message) {
            lock (fileLock) {
                string path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.UserProfile), "MsgViewerErrorLog.txt");
                File.AppendAllText (path, DateTime.Now + " " + message + Environment.NewLine);
            }
        }
    }
}
