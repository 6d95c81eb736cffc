/*
 * Routes the main window's toolbar actions to its content view controller. The controller is
 * looked up again on every call, so the actions always reach the current ContentViewController.
 */
using System;
using AppKit;
using Foundation;

namespace MsgViewer {
    /// <summary>
    /// The main window's controller: each toolbar item calls the content ViewController.
    /// </summary>
    [Register ("WindowController")]
    public class WindowController : NSWindowController
    {
        public WindowController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// A direct cast: it throws InvalidCastException if the content controller is not a
        /// ViewController.
        /// </summary>
        ViewController Content {
            get { return (ViewController)ContentViewController; }
        }

        [Action ("AddFiles:")]
        void AddFiles (NSObject sender) {
            Content.AddFiles (sender);
        }

        [Action ("AddFolder:")]
        void AddFolder (NSObject sender) {
            Content.AddFolder (sender);
        }

        [Action ("RemoveItem:")]
        void RemoveItem (NSObject sender) {
            Content.RemoveItem (sender);
        }

        [Action ("ShowExitDlg:")]
        void ShowExitDlg (NSObject sender) {
            // Unlike the other three actions, this one passes no sender on.
            Content.ShowExitDlg ();
        }
    }
}
