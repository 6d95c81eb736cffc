using System;
using AppKit;
using Foundation;

namespace MsgViewer {
    /// <summary>
    /// The exit dialog (storyboard id "ExitSBI"): Yes quits the program, No closes the dialog.
    /// </summary>
    [Register ("ExitDlg")]
    public class ExitDlg : NSViewController
    {
        public ExitDlg (IntPtr handle) : base (handle)
        {
        }

        [Action ("YesClick:")]
        void YesClick (NSObject sender) {
            NSApplication.SharedApplication.Terminate (this);
        }

        [Action ("NoClick:")]
        void NoClick (NSObject sender) {
            View.Window.Close ();
        }
    }
}
