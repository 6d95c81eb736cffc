/*
 * Entry point: AppKit must be initialized before its main loop takes over.
 */
using AppKit;

namespace MsgViewer {
    static class MainClass
    {
        static void Main (string[] args) {
            NSApplication.Init ();
            NSApplication.Main (args);
        }
    }
}
