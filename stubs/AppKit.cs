// Stand-in for Xamarin.Mac's AppKit, which needs macOS: only the types and members that MsgViewer calls.
// NSApplication.Main loads Main.storyboard, shows the front window as text in the terminal and reads the
// commands that README.md lists from standard input; open panels and alerts are answered there too.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit {
    public enum NSAlertStyle { Informational }

    public enum NSButtonType { Switch }

    public enum NSCellStateValue { Off, On }

    public enum NSImageName { Info }

    public enum NSWindowButton { CloseButton }

    /// <summary>
    /// The main thread's queue. BackgroundWorker reports each operation's start and end here, so the
    /// command loop knows when the work that a command started has finished.
    /// </summary>
    sealed class RunLoop : SynchronizationContext
    {
        internal static readonly RunLoop Main = new RunLoop ();
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
        int running;

        public override void Post (SendOrPostCallback callback, object state) {
            queue.Add (() => callback (state));
        }

        public override void OperationStarted () {
            Interlocked.Increment (ref running);
        }

        public override void OperationCompleted () {
            Interlocked.Decrement (ref running);
            queue.Add (() => { });
        }

        internal void RunPending () {
            while (true) {
                bool idle = Volatile.Read (ref running) == 0;
                if (queue.TryTake (out Action work, idle ? 0 : Timeout.Infinite)) {
                    work ();
                } else if (idle) {
                    return;
                }
            }
        }
    }

    public class NSApplication : NSObject
    {
        internal static readonly List<NSWindow> Windows = new List<NSWindow> ();

        public static NSApplication SharedApplication { get; } = new NSApplication ();

        public static void Init () {
            SynchronizationContext.SetSynchronizationContext (RunLoop.Main);
        }

        /// <summary>
        /// Shows the storyboard's initial window, then runs one typed command a line until "quit" or the
        /// end of input, printing the front window after each.
        /// </summary>
        public static void Main (string[] args) {
            ((NSWindowController)NSStoryboard.MainStoryboard.InstantiateInitialController ()).ShowWindow (null);
            string command = "";
            do {
                try {
                    Run (command.Split (' '));
                } catch (Exception ex) {
                    Console.WriteLine ("Cannot do \"" + command + "\": " + ex.Message);
                }
                RunLoop.Main.RunPending ();
                (command == "show" && Windows.Count > 0 ? Windows.ToList () : new List<NSWindow> { Windows.LastOrDefault () }).ForEach (Print);
            } while ((command = Console.ReadLine ()) != null && command != "quit");
        }

        /// <summary>
        /// Ends the process at once with exit code 0, skipping the delegate's should-terminate
        /// check and the will-terminate notification that AppKit's terminate goes through.
        /// </summary>
        public void Terminate (NSObject sender) {
            Environment.Exit (0);
        }

        static void Run (string[] words) {
            NSWindow front = Windows.LastOrDefault ();
            if (words[0] == "click" && words.Length == 3 && int.TryParse (words[2], out int row)) {
                NSTableView table = (NSTableView)Find (front, words[1]);
                table.ClickedRow = row;
                table.SendAction ();
            } else if (words[0] == "click") {
                string label = string.Join (" ", words.Skip (1));
                All (front).First (o => (o is NSButton || o is NSToolbarItem) && o.Text == label).SendAction ();
            } else if (words[0] == "check" || words[0] == "expand") {
                NSOutlineView outline = (NSOutlineView)Find (front, words[1]);
                NSObject item = outline.ItemAtRow (int.Parse (words[2]));
                if (words[0] == "expand") {
                    outline.ExpandItem (item, false);
                    return;
                }
                // The check box is the view that the delegate gives for the row: a click flips it and sends its action.
                NSButton check = (NSButton)outline.Delegate.GetView (outline, outline.Children.OfType<NSTableColumn> ().First (), item);
                check.State = check.State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                check.SendAction ();
            } else if (words[0] == "close") {
                front.PerformClose ();
            } else if (words[0] != "" && words[0] != "show") {
                throw new ArgumentException ("unknown command");
            }
        }

        static NSObject Find (NSWindow window, string name) {
            return All (window).First (o => o.Name == name);
        }

        static IEnumerable<NSObject> All (NSObject parent) {
            return new[] { parent }.Concat (parent.Children.SelectMany (All));
        }

        static void Print (NSWindow window) {
            if (window == null) {
                Console.WriteLine ("(no open window)");
                return;
            }
            Console.WriteLine ("== " + window.Text + " ==");
            string tools = string.Join (" ", All (window).OfType<NSToolbarItem> ().Select (item => "[" + item.Text + "]"));
            if (tools != "") {
                Console.WriteLine ("Toolbar: " + tools);
            }
            foreach (NSObject view in All (window)) {
                string label = view.Name == null ? "" : view.Name + ": ";
                if (view is NSOutlineView outline) {
                    Console.WriteLine (label.TrimEnd ());
                    NSTableColumn column = outline.Children.OfType<NSTableColumn> ().First ();
                    List<(NSObject Item, string Indent)> rows = outline.Rows ();
                    for (int row = 0; row < rows.Count; row++) {
                        NSButton check = (NSButton)outline.Delegate.GetView (outline, column, rows[row].Item);
                        Console.WriteLine ("  " + row + " " + rows[row].Indent + (check.State == NSCellStateValue.On ? "[x] " : "[ ] ") + check.Title);
                    }
                } else if (view is NSTableView table) {
                    List<NSTableColumn> columns = table.Children.OfType<NSTableColumn> ().ToList ();
                    Console.WriteLine (label + string.Join (" | ", columns.Select (column => column.Text)));
                    for (int row = 0; row < (table.DataSource?.GetRowCount (table) ?? 0); row++) {
                        Console.WriteLine ("  " + row + " " + string.Join (" | ", columns.Select (column => ((NSTextField)table.Delegate.GetViewForItem (table, column, row)).StringValue)));
                    }
                } else if (view is NSTextField field) {
                    Console.WriteLine (label + field.StringValue);
                } else if (view is NSTextView text) {
                    Console.WriteLine (label + text.TextStorage.MutableString.Value?.TrimEnd ().Replace ("\r", "").Replace ("\n", "\n    "));
                } else if (view is NSButton button) {
                    Console.WriteLine ("[" + button.Title + "]");
                } else if (view is NSProgressIndicator spinner) {
                    Console.WriteLine (label + (spinner.Animating ? "turning" : "stopped"));
                }
            }
        }
    }

    /// <summary>
    /// Reads Main.storyboard from the program's folder. Each scene's controller is made through its IntPtr
    /// constructor, each element named after an AppKit view becomes that view, and the outlets, actions and
    /// the window's content relationship are connected before AwakeFromNib and ViewDidLoad.
    /// </summary>
    public class NSStoryboard : NSObject
    {
        static NSStoryboard main;
        readonly XDocument document;

        NSStoryboard (XDocument document)
        {
            this.document = document;
        }

        public static NSStoryboard MainStoryboard {
            get { return main ?? (main = new NSStoryboard (XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Main.storyboard")))); }
        }

        public NSObject InstantiateControllerWithIdentifier (string identifier) {
            return Instantiate (Element ("storyboardIdentifier", identifier));
        }

        internal NSObject InstantiateInitialController () {
            return Instantiate (Element ("id", (string)document.Root.Attribute ("initialViewController")));
        }

        XElement Element (string attribute, string value) {
            return document.Descendants ().First (element => (string)element.Attribute (attribute) == value);
        }

        NSObject Instantiate (XElement element) {
            var objects = new Dictionary<string, NSObject> ();
            Make (element, null, objects);
            NSObject controller = objects[(string)element.Attribute ("id")];
            foreach (XElement link in element.Descendants ("connections").Elements ()) {
                NSObject owner = objects[(string)link.Parent.Parent.Attribute ("id")];
                if (link.Name == "outlet") {
                    NSObject outlet = objects[(string)link.Attribute ("destination")];
                    outlet.Name = (string)link.Attribute ("property");
                    owner.GetType ().GetProperty (outlet.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (owner, outlet);
                } else if (link.Name == "action") {
                    NSObject target = objects[(string)link.Attribute ("target")];
                    MethodInfo method = target.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .First (m => m.GetCustomAttribute<ActionAttribute> ()?.Selector == (string)link.Attribute ("selector"));
                    owner.ActionHandler += (sender, e) => method.Invoke (target, new[] { sender });
                } else if (link.Name == "segue") {
                    ((NSWindowController)owner).Window.ContentViewController = (NSViewController)Instantiate (Element ("id", (string)link.Attribute ("destination")));
                }
            }
            controller.AwakeFromNib ();
            (controller as NSViewController)?.ViewDidLoad ();
            return controller;
        }

        static void Make (XElement element, NSObject parent, Dictionary<string, NSObject> objects) {
            string kind = element.Name == "customView" ? "view" : element.Name.LocalName;
            string name = (string)element.Attribute ("customClass") ?? "NS" + char.ToUpper (kind[0]) + kind.Substring (1);
            Type type = Assembly.GetEntryAssembly ().GetTypes ().FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == name)
                ?? typeof (NSObject).Assembly.GetType ("AppKit." + name);
            if (type != null && element.Attribute ("id") != null) {
                NSObject made = (NSObject)(type.GetConstructor (new[] { typeof (IntPtr) }) == null ? Activator.CreateInstance (type) : Activator.CreateInstance (type, IntPtr.Zero));
                made.Text = (string)element.Attribute ("title") ?? (string)element.Attribute ("label")
                    ?? element.Elements ().Select (cell => (string)cell.Attribute ("title")).FirstOrDefault (title => title != null);
                if (made is NSTableColumn column) {
                    column.Identifier = (string)element.Attribute ("identifier");
                }
                if (parent is NSViewController controller) {
                    controller.View = (NSView)made;
                } else if (parent is NSWindowController windowController) {
                    windowController.Window = (NSWindow)made;
                }
                parent?.Children.Add (made);
                objects[(string)element.Attribute ("id")] = made;
                parent = made;
            }
            foreach (XElement child in element.Elements ()) {
                Make (child, parent, objects);
            }
        }
    }

    public class NSViewController : NSObject
    {
        /// <summary>
        /// The handle is ignored and no view is loaded here; View stays null until the storyboard
        /// reader sets it, whereas AppKit loads the view on first access and lets any code set it.
        /// </summary>
        public NSViewController (IntPtr handle)
        {
        }

        public NSView View { get; internal set; }

        public virtual NSObject RepresentedObject { get; set; }

        public virtual void ViewDidLoad () {
        }

        public virtual void ViewWillAppear () {
        }

        public virtual void ViewWillDisappear () {
        }
    }

    public class NSWindowController : NSObject
    {
        public NSWindowController (IntPtr handle)
        {
        }

        public NSWindowController (NSWindow window)
        {
            Window = window;
        }

        public NSWindow Window { get; internal set; }

        /// <summary>
        /// Only a getter here, while AppKit's window controller also lets ContentViewController be
        /// set.
        /// </summary>
        public NSViewController ContentViewController {
            get { return Window.ContentViewController; }
        }

        public void ShowWindow (NSObject sender) {
            Window.MakeKeyAndOrderFront (sender);
        }
    }

    public class NSWindow : NSObject
    {
        readonly NSButton closeButton = new NSButton ();
        NSViewController content;

        internal NSViewController ContentViewController {
            get { return content; }
            set {
                content = value;
                value.View.Window = this;
                Children.Add (value.View);
            }
        }

        public static NSWindow GetWindowWithContentViewController (NSViewController controller) {
            return new NSWindow { Text = controller.Text, ContentViewController = controller };
        }

        /// <summary>
        /// Gives the same button whatever kind is asked for, unlike AppKit, which returns the
        /// button of that kind or null when the window has none.
        /// </summary>
        public NSButton StandardWindowButton (NSWindowButton button) {
            return closeButton;
        }

        public void MakeKeyAndOrderFront (NSObject sender) {
            if (!NSApplication.Windows.Remove (this)) {
                content.ViewWillAppear ();
            }
            NSApplication.Windows.Add (this);
        }

        public void Close () {
            content.ViewWillDisappear ();
            NSApplication.Windows.Remove (this);
        }

        // The close button reads On while it closes the window.
        internal void PerformClose () {
            closeButton.State = NSCellStateValue.On;
            Close ();
            closeButton.State = NSCellStateValue.Off;
        }
    }

    public class NSView : NSObject
    {
        public NSWindow Window { get; internal set; }
    }

    public class NSBox : NSView
    {
    }

    public class NSScrollView : NSView
    {
    }

    public class NSSplitView : NSView
    {
    }

    public class NSTabView : NSView
    {
    }

    public class NSTabViewItem : NSObject
    {
    }

    public class NSToolbarItem : NSObject
    {
    }

    public class NSTextField : NSView
    {
        public string StringValue {
            get { return Text; }
            set { Text = value; }
        }

        public string ToolTip { get; set; }
    }

    public class NSTextStorage : NSObject
    {
        public NSMutableString MutableString { get; } = new NSMutableString ();
    }

    public class NSTextView : NSView
    {
        public NSTextStorage TextStorage { get; } = new NSTextStorage ();
    }

    public class NSButton : NSView
    {
        public string Title {
            get { return Text; }
            set { Text = value; }
        }

        public NSCellStateValue State { get; set; }

        public event EventHandler Activated {
            add { ActionHandler += value; }
            remove { ActionHandler -= value; }
        }

        /// <summary>
        /// The type is ignored here, whereas AppKit sets the button's look and on/off behaviour
        /// from it.
        /// </summary>
        public void SetButtonType (NSButtonType type) {
        }
    }

    public class NSProgressIndicator : NSView
    {
        internal bool Animating;

        // Printed at once too, as the window is printed only when the command's work has ended.
        public void StartAnimation (NSObject sender) {
            Animating = true;
            Console.WriteLine (Name + ": turning");
        }

        public void StopAnimation (NSObject sender) {
            Animating = false;
        }
    }

    public class NSTableColumn : NSObject
    {
        public string Identifier { get; internal set; }
    }

    public class NSTableViewDataSource : NSObject
    {
        public virtual nint GetRowCount (NSTableView tableView) {
            return 0;
        }
    }

    public class NSTableViewDelegate : NSObject
    {
        public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) {
            return null;
        }
    }

    public class NSTableView : NSView
    {
        public NSTableViewDataSource DataSource { get; set; }

        public NSTableViewDelegate Delegate { get; set; }

        public nint ClickedRow { get; internal set; }

        /// <summary>
        /// Does nothing, unlike AppKit, which refreshes its rows; here rows and cells are asked of
        /// the data source and delegate afresh each time the window is printed.
        /// </summary>
        public void ReloadData () {
        }

        /// <summary>
        /// Does nothing, unlike AppKit, which scrolls the table; nothing scrolls in the printed
        /// window.
        /// </summary>
        public void ScrollRowToVisible (nint row) {
        }
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) {
            return 0;
        }

        public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) {
            return null;
        }

        public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) {
            return false;
        }
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) {
            return null;
        }
    }

    /// <summary>
    /// The rows are asked of the data source each time: the top items, and below each expanded item its
    /// children. An item stays expanded across ReloadData.
    /// </summary>
    public class NSOutlineView : NSTableView
    {
        readonly HashSet<NSObject> expanded = new HashSet<NSObject> ();

        public new NSOutlineViewDataSource DataSource { get; set; }

        public new NSOutlineViewDelegate Delegate { get; set; }

        public void ExpandItem (NSObject item, bool expandChildren) {
            // expandChildren is ignored and the item is not checked for expandability, while
            // AppKit also expands all descendants when it is true.
            expanded.Add (item);
        }

        public NSObject ItemAtRow (nint row) {
            List<(NSObject Item, string Indent)> rows = Rows ();
            return row >= 0 && row < rows.Count ? rows[(int)row].Item : null;
        }

        internal List<(NSObject Item, string Indent)> Rows () {
            var rows = new List<(NSObject Item, string Indent)> ();
            AddRows (null, "", rows);
            return rows;
        }

        void AddRows (NSObject parent, string indent, List<(NSObject Item, string Indent)> rows) {
            for (nint index = 0; index < (DataSource?.GetChildrenCount (this, parent) ?? 0); index++) {
                NSObject item = DataSource.GetChild (this, index, parent);
                bool open = expanded.Contains (item);
                bool expandable = DataSource.ItemExpandable (this, item);
                rows.Add ((item, indent + (!expandable ? "  " : open ? "v " : "> ")));
                if (open && expandable) {
                    AddRows (item, indent + "  ", rows);
                }
            }
        }
    }

    public class NSImage : NSObject
    {
        public static NSImage ImageNamed (NSImageName name) {
            // Returns an empty image whatever the name, where AppKit gives the named system image.
            return new NSImage ();
        }
    }

    public class NSAlert : NSObject
    {
        public NSAlertStyle AlertStyle { get; set; }

        public NSImage Icon { get; set; }

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        /// <summary>Prints the alert and answers with its first button.</summary>
        public nint RunModal () {
            Console.WriteLine ("Alert \"" + MessageText + "\": " + InformativeText + " [OK]");
            // Returns at once, where AppKit blocks until the user presses a button; 1000 is
            // AppKit's first-button return value.
            return 1000;
        }
    }

    public class NSOpenPanel : NSObject
    {
        public static NSOpenPanel OpenPanel {
            get { return new NSOpenPanel (); }
        }

        public bool CanChooseFiles { get; set; }

        public bool CanChooseDirectories { get; set; }

        public bool AllowsMultipleSelection { get; set; }

        public string[] AllowedFileTypes { get; set; }

        public NSUrl[] Urls { get; private set; }

        /// <summary>
        /// Reads the chosen paths, one a line, up to an empty line. An empty first line is Cancel (0).
        /// </summary>
        public nint RunModal () {
            Console.WriteLine ("Open panel: choose " + (CanChooseDirectories ? "folders" : "files")
                + (AllowedFileTypes == null ? "" : " of type ." + string.Join (", .", AllowedFileTypes))
                + (AllowsMultipleSelection ? ", one or more" : "") + "; a path a line, then an empty line");
            var urls = new List<NSUrl> ();
            string line;
            while (!string.IsNullOrEmpty (line = Console.ReadLine ())) {
                // Paths are taken as typed once made absolute. Nothing checks that they exist or
                // fit CanChooseFiles, CanChooseDirectories, AllowsMultipleSelection or
                // AllowedFileTypes, all of which AppKit's panel enforces.
                urls.Add (new NSUrl (Path.TrimEndingDirectorySeparator (Path.GetFullPath (line))));
            }
            Console.WriteLine (urls.Count == 0 ? "Cancel" : "Chosen: " + string.Join (", ", urls.Select (url => url.Path)));
            Urls = urls.ToArray ();
            return urls.Count == 0 ? 0 : 1;
        }
    }
}
