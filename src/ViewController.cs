/*
 * Drives the main window of a .msg mail viewer, which has a left outline tree of added files and
 * folders, a right table of messages and a detail pane. Add Files puts file nodes under the root
 * node at once. Add Folder scans the chosen folders and their subfolders on a BackgroundWorker and
 * posts tree refreshes back to the main thread. Clicking a tree row starts a worker that loads
 * that file, or every .msg file directly inside that folder, through Aspose.Email and posts rows
 * to the table. Clicking a table row copies that message's fields into the detail controls, and
 * RemoveItem deletes tree nodes marked with State 2, with inputList serving as the shared
 * duplicate check for added paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using AppKit;
using Foundation;
using Aspose.Email.Mapi;
using Aspose.Email;

namespace MsgViewer {
    /// <summary>
    /// Register exposes the class to the Objective-C runtime under the name "ViewController" so the
    /// storyboard can create it.
    /// </summary>
    [Register ("ViewController")]
    public class ViewController : NSViewController
    {
        /// <summary>
        /// Root of the tree, created in ViewDidLoad as "Desktop" with full name "DesktopRoot".
        /// Every added file or folder becomes a direct child, and DeleteNodes skips it because of
        /// that full name.
        /// </summary>
        protected Node nodeTree;
        /// <summary>
        /// Outline data source whose Root is pointed at nodeTree in ViewDidLoad; the tree is
        /// redrawn through RefreshTree.
        /// </summary>
        TreeDataSource treeDataSourceObj;

        /// <summary>
        /// Backing list for the right table: TableList is cleared on each tree click and filled
        /// only on the main thread by blocks from the current tableWorker.
        /// </summary>
        TableDataSource tableDataSourceObj;

        /// <summary>
        /// Reentry guard for Add Folder, 1 while a folder pick or its background scan is running
        /// and 0 otherwise. Every exit path of AddFolder and FillDataForTree sets it back to 0.
        /// </summary>
        int AddFolderFlag;
        /// <summary>
        /// Set true in ViewWillDisappear and cleared again in ViewWillAppear.
        /// </summary>
        bool downFlag;
        // The worker of the latest tree click. Only it may fill the table.
        BackgroundWorker tableWorker;

        /// <summary>
        /// Hold the storyboard, controller and window of the most recently shown exit dialog;
        /// ViewWillDisappear and ShowExitDlg overwrite them each time.
        /// </summary>
        NSStoryboard storyboard;
        NSViewController controller;
        NSWindow window;
        /// <summary>
        /// Folders picked in AddFolder, read by FillDataForTree on the worker thread. AddFolder
        /// returns on the AddFolderFlag guard before touching this field, so a new pick cannot
        /// replace it while a scan runs.
        /// </summary>
        NSUrl[] folderUrls;
        /// <summary>
        /// removeFlag counts State 2 nodes seen during a removal, and 0 means nothing was selected.
        /// deleteFlag tells RemoveItem to run another pass, and curSelectedRow is the last clicked
        /// tree row.
        /// </summary>
        int removeFlag, curSelectedRow, deleteFlag;
        /// <summary>
        /// Name of the last clicked tree node, compared in DeleteNodes to tell whether the table is
        /// showing a node that is being removed.
        /// </summary>
        string curSelectedRowName;

        /// <summary>
        /// Paths of files and top-level folders already added, compared by exact string; subfolders
        /// found by AddSubDir are not put here.
        /// </summary>
        public List<string> inputList = new List<string> ();
        /// <summary>
        /// Cleared by DeleteNodes before each scan of a sibling list.
        /// </summary>
        public List<int> removeList = new List<int> ();


        /// <summary>
        /// Called by the runtime with the native object handle when the storyboard instantiates the
        /// controller.
        /// </summary>
        public ViewController (IntPtr handle) : base (handle)
        {
        }

        /// <summary>
        /// Builds the tree data source and delegate and the empty table data source. ViewDidLoad
        /// assigns Root on treeDataSourceObj, so this object must exist before ViewDidLoad runs; an
        /// exception here is logged with tag VC.AFN01 and leaves the sources unset.
        /// </summary>
        public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

            downFlag = false;
			try {
				//Create Tree DataSource
				treeDataSourceObj = new TreeDataSource(nodeTree);

				// The delegate is built over the same data source object, so both work from the
				// same Root.
				TreeOutlineView.DataSource = treeDataSourceObj;
				TreeOutlineView.Delegate = new TreeDelegate(treeDataSourceObj);


				//Initialize Table DataSource
				tableDataSourceObj = new TableDataSource();

				//initialize file/folder flag
				AddFolderFlag = 0;
			} catch (Exception ex) {
				// Like most handlers in this class, this formats the exception (ToString includes
				// the stack trace), logs it with a short tag naming the method and spot, and
				// carries on without rethrowing.
				string msg = string.Format ("{0} exception caught", ex);
				Log.WriteErrorLog (" " + msg + " in VC.AFN01");
			}
		}

        public override void ViewDidLoad()
        {
            // Root node with name "Desktop" and full name "DesktopRoot", which is the value
            // DeleteNodes checks. Its fourth argument is 0, where added files use 2 and folders 1.
            nodeTree = new Node("Desktop", "DesktopRoot", "", 0, 0);
            nodeTree.Parent = null;
            // State 1 is the unmarked state that ResetNodes restores after a removal.
            nodeTree.State = 1;
            // Points the existing data source at the new root; the tree shows no added items until
            // AddFiles or FillDataForTree attach children.
            treeDataSourceObj.Root = nodeTree;

            curSelectedRow = 0;
            curSelectedRowName = "";
            deleteFlag = 0;
            base.ViewDidLoad();
        }

        public override void ViewWillDisappear() {

            // The exit dialog is opened only when the window's close button reports On;
            // ShowExitDlg repeats the same steps without this check.
            if (this.View.Window.StandardWindowButton(NSWindowButton.CloseButton).State == NSCellStateValue.On) {
                storyboard = NSStoryboard.MainStoryboard;
                controller = storyboard.InstantiateControllerWithIdentifier("ExitSBI") as ExitDlg;
                window = NSWindow.GetWindowWithContentViewController(controller);
                window.MakeKeyAndOrderFront(this);
                NSWindowController windowController = new NSWindowController(window);
                windowController.ShowWindow(this);
            }
            // Set whether or not the dialog was shown.
            this.downFlag = true;
        }
        /// <summary>
        /// Converts the embedded base64 text into bytes, decodes them as UTF-8 text, encodes that
        /// text back to UTF-8 bytes in a MemoryStream and hands the stream to the Aspose.Email
        /// License. Any failure, including a FormatException from invalid base64, is swallowed
        /// without logging, so callers never see an error from it.
        /// </summary>
        public void ReadEncodedLic() {

            try {
                string encodedLic = "ASPOSE_LICENSE_BASE64_PLACEHOLDER";
                byte[] btCont = Convert.FromBase64String(encodedLic);
                string strL = System.Text.Encoding.UTF8.GetString(btCont);
                MemoryStream strLN = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(strL));

                License license = new License();
                license.SetLicense(strLN);
            }
            catch {
            }
        }
        /// <summary>
        /// Applies the license each time the view is about to show, before any table worker loads
        /// messages with Aspose.Email, and clears downFlag if ViewWillDisappear had set it.
        /// </summary>
        public override void ViewWillAppear() {
            base.ViewWillAppear();
            try {
                ReadEncodedLic();
              }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.VWA01");
            }
            try {
                if (this.downFlag == true) {
                    downFlag = false;
                }
            } catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.VWA02");
            }
        }

        /// <summary>
        /// Pass-through override that only forwards to the base property.
        /// </summary>
        public override NSObject RepresentedObject {
            get {
                return base.RepresentedObject;
            }
            set {
                base.RepresentedObject = value;
            }
        }

        /// <summary>
        /// Reloads the whole outline, then expands the root and each of its direct children, with
        /// false meaning no deeper expansion. Subfolders added by AddSubDir therefore start
        /// collapsed below the second level. Workers post this method with BeginInvokeOnMainThread
        /// because it touches the outline view.
        /// </summary>
        public void RefreshTree() {
            try {
                TreeOutlineView.ReloadData();
                TreeOutlineView.ExpandItem(nodeTree, false);
                if (nodeTree.HasChildren) {
                    foreach (Node obj in nodeTree.NodeList) {
                        TreeOutlineView.ExpandItem(obj, false);
                    }
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RT01");
            }
        }

        /// <summary>
        /// Lets the user pick one or more .msg files and adds each one as a child of the root,
        /// refreshing after each. A result of 1 is the panel's OK response and 0 is Cancel, which
        /// ends silently; any other value shows the error alert. Paths already in inputList are
        /// skipped, with an alert only when a single file was picked. Picking a.msg and b.msg when
        /// a.msg was added before adds just b.msg, with no message.
        /// </summary>
        public void AddFiles(NSObject sender) {
            try {
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                nint result = 0;
                try {
                    openPanel.CanChooseFiles = true;
                    openPanel.AllowsMultipleSelection = true;
                    openPanel.CanChooseDirectories = false;
                    // Restricts the panel to the msg extension; directories can only be chosen
                    // through AddFolder.
                    openPanel.AllowedFileTypes = new[] { "msg" };
                    result = openPanel.RunModal();
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.AF01");
                    var popup = new NSAlert() {
                        AlertStyle = NSAlertStyle.Informational,
                        Icon = NSImage.ImageNamed(NSImageName.Info),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    };
                    popup.RunModal();
                    return;
                }

                if (result == 1) {
                    NSUrl[] fileUrls = openPanel.Urls;

                    // An OK with no URLs is treated as an error.
                    if (fileUrls.Length == 0) {
                        Log.WriteErrorLog("dlg.Urls size is 0 in VC.AF02");
                        var popup = new NSAlert() {
                            AlertStyle = NSAlertStyle.Informational,
                            Icon = NSImage.ImageNamed(NSImageName.Info),
                            InformativeText = "Error in adding file(s). Please try again.",
                            MessageText = "Error"
                        };
                        popup.RunModal();

                        return;
                    }
                    foreach (NSUrl url in fileUrls) {
                        string fileName = url.Path;
                        if (FindFileInInputList(fileName)) {
                            // With one file picked the user is told about the duplicate; with
                            // several, duplicates are skipped quietly.
                            if (fileUrls.Length == 1) {
                                var popup = new NSAlert() {
                                    AlertStyle = NSAlertStyle.Informational,
                                    Icon = NSImage.ImageNamed(NSImageName.Info),
                                    InformativeText = "Selected file(s) already exists. Please select some other file(s).",
                                    MessageText = "Already Exists"
                                };
                                popup.RunModal();
                            }
                            continue;
                        }
                        // Recording the path here makes later AddFiles or AddFolder calls treat it
                        // as a duplicate.
                        inputList.Add(fileName);
                        // The path is both the node's name and its full name, so the tree shows
                        // the full path and TreeOutlineViewClick can pass Name to the file worker.
                        Node obj = new Node(fileName, fileName, "", 2, 0);


                        if (obj == null) {
                            Log.WriteErrorLog("obj is Null in VC.AF03");
                        }
                        else {
                            obj.Parent = nodeTree;
                            obj.State = 1;
                            nodeTree.NodeList.Add(obj);
                        }
                        // Refreshed once per added file, so the tree redraws as the loop runs.
                        RefreshTree();

                    }
                }
                else if (result != 0) {
                    Log.WriteErrorLog("result = 0 in VC.AF04");
                    var popup = new NSAlert() {
                        AlertStyle = NSAlertStyle.Informational,
                        Icon = NSImage.ImageNamed(NSImageName.Info),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    };
                    popup.RunModal();
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.AF05");
            }
        }

        /// <summary>
        /// Linear scan using exact, case-sensitive string equality, shared by file and folder
        /// paths. It returns false on an empty list, and also on an exception, which is logged.
        /// </summary>
        public bool FindFileInInputList(string fileName) {
            bool ret;
            try {
                ret = false;
                if (inputList.Count == 0) {
                    ret = false;
                }

                inputList.ForEach(item => {
                    if (fileName == item) {
                        ret = true;
                    }
                });
                return ret;
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.FFIIL01");
                return false;
            }

        }

        /// <summary>
        /// Removes the first entry equal to fileName and returns true, or returns false if none
        /// matches. DeleteNodes passes a node's FullName, and subfolder paths are in inputList only
        /// if they were also picked directly in AddFolder.
        /// </summary>
        public bool RemoveItemFromInputList(string fileName) {
            bool retFlag, findFlag;
            try {
                retFlag = false;
                findFlag = false;
                if (inputList.Count == 0) {
                    retFlag = false;
                }

                inputList.ForEach(item => {
                    if (fileName == item) {
                        findFlag = true;
                    }
                });

                if (findFlag) {
                    inputList.Remove(fileName);
                    retFlag = true;
                }
                else {
                    retFlag = false;
                }
                return retFlag;
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.FFIIL01");
                return false;
            }

        }

        /// <summary>
        /// Lets the user pick folders and hands the scan to a BackgroundWorker running
        /// FillDataForTree. AddFolderFlag blocks a second call until the scan or an error path
        /// resets it, and the spinner started here is stopped by the worker. The method returns as
        /// soon as the worker starts, so the tree fills in later as the worker posts RefreshTree.
        /// </summary>
        public void AddFolder(NSObject sender) {
            try {
                // A pick or scan is already in progress.
                if (AddFolderFlag == 1) {
                    return;
                }
                AddFolderFlag = 1;
                NSOpenPanel openPanel = NSOpenPanel.OpenPanel;
                nint result = 0;
                try {
                    openPanel.CanChooseFiles = false;
                    openPanel.AllowsMultipleSelection = true;
                    openPanel.CanChooseDirectories = true;
                    result = openPanel.RunModal();
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.AFOL01");
                    var popup = new NSAlert() {
                        AlertStyle = NSAlertStyle.Informational,
                        Icon = NSImage.ImageNamed(NSImageName.Info),
                        InformativeText = "Error in adding folder(s). Please try again.",
                        MessageText = "Error"
                    };
                    popup.RunModal();
                    AddFolderFlag = 0;
                    return;
                }

                if (result == 1) {
                    // The spinner starts before the URL check, so the empty-URL return below has
                    // to stop it again.
                    ShowProgressBar();
                    // Stored in the field because the worker reads it from there; RunWorkerAsync
                    // gets no argument.
                    folderUrls = openPanel.Urls;

                    if (folderUrls.Length == 0) {
                        Log.WriteErrorLog("dlg.Urls size is 0 in VC.AFOL02");
                        var popup = new NSAlert() {
                            AlertStyle = NSAlertStyle.Informational,
                            Icon = NSImage.ImageNamed(NSImageName.Info),
                            InformativeText = "Error in adding folder(s). Please try again.",
                            MessageText = "Error"
                        };
                        popup.RunModal();
                        AddFolderFlag = 0;
                        HideProgressBar();
                        return;
                    }


                    //BackgroundWorker Processing
                    BackgroundWorker bkWorker = new BackgroundWorker();
                    // No RunWorkerCompleted handler is attached, so FillDataForTree does all of
                    // its own cleanup.
                    bkWorker.DoWork += new DoWorkEventHandler(FillDataForTree);
                    bkWorker.RunWorkerAsync();
                    return;
                }
                else if (result != 0) {
                    Log.WriteErrorLog("result = 0 in VC.AFOL04");
                    var popup = new NSAlert() {
                        AlertStyle = NSAlertStyle.Informational,
                        Icon = NSImage.ImageNamed(NSImageName.Info),
                        InformativeText = "Error in adding file(s). Please try again.",
                        MessageText = "Error"
                    };
                    popup.RunModal();
                    AddFolderFlag = 0;
                    return;
                }
                // Reached on Cancel (result 0), which only clears the guard.
                AddFolderFlag = 0;
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.AFOL05");
                AddFolderFlag = 0;
            }
        }

        /// <summary>
        /// FillDataForTree reaches this through BeginInvokeOnMainThread because AppKit alerts must
        /// run on the main thread.
        /// </summary>
        public void AddFolderAlert() {
            try {

                var popup = new NSAlert() {
                    AlertStyle = NSAlertStyle.Informational,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    InformativeText = "Selected folder(s) already exists. Please select some other folder(s).",
                    MessageText = "Already Exists"
                };
                popup.RunModal();
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.AFOLA01");
            }
        }
        /// <summary>
        /// Runs on the worker thread. For each picked folder not already in inputList, it records
        /// the path, builds a folder node named after the last path segment, fills that node's
        /// subtree with AddSubDir, attaches it to the root and posts RefreshTree. For example,
        /// "/data/mail/Inbox" becomes a node named "Inbox" with full name "/data/mail/Inbox". The
        /// tree and inputList are changed on this thread, while all UI work is posted to the main
        /// thread.
        /// </summary>
        public void FillDataForTree(Object sender, DoWorkEventArgs e) {
            try {
                Node obj;

                foreach (NSUrl url in folderUrls) {
                    string dir = url.Path;
                    // The duplicate check ends the whole batch only when exactly one folder was
                    // chosen. In that case the alert is shown and the flag and spinner are reset
                    // before returning. Otherwise a folder already added is skipped.
                    if (FindFileInInputList(dir)) {
                        if (folderUrls.Length == 1) {

                            BeginInvokeOnMainThread(() => {
                                AddFolderAlert();
                            });
                            AddFolderFlag = 0;
                            BeginInvokeOnMainThread(() => {
                                HideProgressBar();
                            });
                            return;
                        }
                        continue;
                    }
                    inputList.Add(dir);
                    // DirectoryInfo.Name gives the last path segment for display;
                    // TreeOutlineViewClick uses FullName, not Name, when listing the folder.
                    DirectoryInfo dInfo = new DirectoryInfo(dir);
                    string dirName = dInfo.Name;
                    obj = new Node(dirName, dir, "", 1, 0);

                    if (obj == null) {
                        Log.WriteErrorLog("obj is Null in VC.AFOL03");
                        AddFolderFlag = 0;
                        BeginInvokeOnMainThread(() => {
                            HideProgressBar();
                        });
                        return;
                    }
                    obj.Parent = nodeTree;
                    obj.State = 1;
                    // The subtree is filled before the node joins the root's list.
                    AddSubDir(dir, obj);
                    nodeTree.NodeList.Add(obj);

                    // One refresh is posted per folder, so each folder appears as soon as its scan
                    // ends.
                    BeginInvokeOnMainThread(() => {
                        RefreshTree();
                    });
                }
                // Clears the reentry guard set in AddFolder once every chosen folder is added, so
                // another Add Folder can start.
                AddFolderFlag = 0;
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });
                return;
            } catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.FDFT01");
                AddFolderFlag = 0;
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });
            }
        }
        /// <summary>
        /// Walks dir depth-first: each immediate subdirectory becomes a folder node, whose own
        /// subdirectories are added by the recursive call before it is attached to parentNode.
        /// Files are not added here; they are listed only when a folder is clicked. An exception at
        /// one level, such as an unreadable folder, is logged with VC.ASD02 and ends that level's
        /// loop, so siblings after it are left out, while deeper levels catch their own exceptions.
        /// </summary>
        public void AddSubDir(string dir, Node parentNode) {
            try {
                // TopDirectoryOnly returns only the immediate children; depth comes from the
                // recursion below.
                string[] subDirs = System.IO.Directory.GetDirectories(dir, "*.*", SearchOption.TopDirectoryOnly);

                if (subDirs.Length == 0) {
                    return;
                }

                foreach (string subdir in subDirs) {
                    DirectoryInfo subDirInfo = new DirectoryInfo(subdir);
                    string subDirName = subDirInfo.Name;
                    Node objSub = new Node(subDirName, subdir, "", 1, 0);

                    if (objSub == null) {
                        Log.WriteErrorLog(" Memory allocation error in VC.ASD01 for " + subdir);

                        return;
                    }

                    objSub.State = 1;
                    objSub.Parent = parentNode;
                    AddSubDir(subdir, objSub);
                    parentNode.NodeList.Add(objSub);
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.ASD02");
            }
        }

        /// <summary>
        /// Blanks every detail field and the body with a single space; the Cc, Bcc and attachment
        /// tooltips are not touched.
        /// </summary>
        public void ResetMailDetails() {
            try {
                Tab1From.StringValue = " ";
                Tab1From.ToolTip = " ";
                Tab1To.StringValue = " ";
                Tab1To.ToolTip = " ";
                Tab1Sub.StringValue = " ";
                Tab1Sub.ToolTip = " ";
                Tab1Date.StringValue = " ";
                Tab1Date.ToolTip = " ";
                Tab1Cc.StringValue = " ";
                Tab1Bcc.StringValue = " ";
                Tab1Att.StringValue = " ";
                MailBodyTextView.TextStorage.MutableString.SetString((NSString)" ");
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RMD01");
            }
        }

        /// <summary>
        /// Reattaches the data source and a new TableDelegate over the same tableDataSourceObj,
        /// then reloads; it runs on the main thread, posted by the workers.
        /// </summary>
        public void RefreshTable() {
            try {
                RPaneTable.DataSource = tableDataSourceObj;
                RPaneTable.Delegate = new TableDelegate(tableDataSourceObj);
                RPaneTable.ReloadData();
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RT01");
            }
        }

        /// <summary>
        /// Scrolls to the last row and shows the row count, so 3 rows give "Items: 3". The folder
        /// worker posts it after all its row blocks, and the main thread runs posted blocks in
        /// order, so the count includes every row accepted before it.
        /// </summary>
        public void ShowLastLineInTable() {
            try {
                RPaneTable.ScrollRowToVisible(tableDataSourceObj.TableList.Count - 1);
                FooterLabelText.StringValue = "Items: " + tableDataSourceObj.TableList.Count.ToString();
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.SLLIT01");
            }
        }
        /// <summary>
        /// Worker body for a single .msg file, with the path in e.Argument. It reads the size and
        /// loads the message with Aspose.Email, then converts it to a Unicode MapiMessage to check
        /// attachments and keep for the detail pane. It then posts a block that replaces the table
        /// contents with that one row, but only while sender is still tableWorker. A later tree
        /// click or a removal changes tableWorker, so results from an older worker are dropped.
        /// </summary>
        public void DisplayFileInTable(Object sender, DoWorkEventArgs e) {
            try {
                string strFile = (string)e.Argument;
                try {
                    BeginInvokeOnMainThread(() => {
                        ShowProgressBar();
                    });
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.DFIT01");
                }

                string ifHaveAtt = "false";
                // Length is a long, so the division truncates before the conversion to double:
                // 1500 bytes give 1 and 1023 bytes give 0.
                double dLength = new System.IO.FileInfo(strFile).Length / 1024;
                MailMessage message = MailMessage.Load(strFile);
                // Attachments are counted on the converted message, and the result goes into the
                // row as the text "true" or "false".
                MapiMessage mapimsg = MapiMessage.FromMailMessage(message, MapiConversionOptions.UnicodeFormat);
                if (mapimsg.Attachments.Count > 0) {
                    ifHaveAtt = "true";
                }

                BeginInvokeOnMainThread(() => {
                    // Compared when the block runs on the main thread, not when it was posted, so
                    // a tree click made in between still takes over the table.
                    if (sender == tableWorker) {
                        tableDataSourceObj.TableList.Clear();
                        tableDataSourceObj.TableList.Add(new Table(ifHaveAtt, message.From.ToString(), message.To.ToString(), message.Subject, message.Date.ToString(), mapimsg.DeliveryTime.ToString(), dLength.ToString(), mapimsg));
                        ShowFooterStatus();
                    }
                });
                // The refresh and the spinner stop are posted whether or not the row was accepted.
                BeginInvokeOnMainThread(() => {
                    RefreshTable();
                });
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });

            }
            catch (Exception ex) {
                // On failure, for example a file that cannot be loaded as a message, the spinner
                // is stopped, and the footer is blanked only if this worker is still current.
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.DFIT02");
                BeginInvokeOnMainThread(() => {
                    if (sender == tableWorker) {
                        FooterLabelText.StringValue = " ";
                    }
                });
            }
        }

        /// <summary>
        /// Fixed at "Items: 1" because DisplayFileInTable clears the list and adds exactly one row
        /// in the same block.
        /// </summary>
        public void ShowFooterStatus() {
            try {
                FooterLabelText.StringValue = "Items: 1";
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.SFS01");
            }
        }

        public void ResetFooterStatus() {
            try {
                FooterLabelText.StringValue = " ";
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RFS01");
            }
        }
        /// <summary>
        /// Worker body for a folder, with the folder's full path in e.Argument. Each .msg file
        /// directly inside it is loaded and converted as in DisplayFileInTable, and one block per
        /// file appends its row while this worker is still tableWorker, followed by a table
        /// refresh. Rows are not cleared here because TreeOutlineViewClick cleared the list before
        /// starting the worker. The first file that throws ends the loop, so files after it are not
        /// listed, though rows already posted stay.
        /// </summary>
        public void DisplayFolderFileInTable(Object sender, DoWorkEventArgs e) {

            try {
                string folderName = (string)e.Argument;
                try {
                    BeginInvokeOnMainThread(() => {

                        ShowProgressBar();
                    });
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.DFFIT01");
                }
                // Files are enumerated lazily as the loop advances, and subfolders are not
                // searched.
                foreach (string strFile in Directory.EnumerateFiles(folderName, "*.msg")) {
                    string ifHaveAtt = "false";
                    double dLength = new System.IO.FileInfo(strFile).Length / 1024;

                    MailMessage message = MailMessage.Load(strFile);
                    MapiMessage mapimsg = MapiMessage.FromMailMessage(message, MapiConversionOptions.UnicodeFormat);
                    if (mapimsg.Attachments.Count > 0) {
                        ifHaveAtt = "true";
                    }
                    // message, mapimsg and the other locals are declared inside the loop, so each
                    // posted block captures that iteration's values.
                    BeginInvokeOnMainThread(() => {
                        if (sender == tableWorker) {
                            tableDataSourceObj.TableList.Add(new Table(ifHaveAtt, message.From.ToString(), message.To.ToString(), message.Subject, message.Date.ToString(), mapimsg.DeliveryTime.ToString(), dLength.ToString(), mapimsg));
                        }
                    });
                    BeginInvokeOnMainThread(() => {
                        RefreshTable();
                    });

                }
                // Posted after every row block, so it sees the table as those blocks left it.
                BeginInvokeOnMainThread(() => {
                    ShowLastLineInTable();
                });
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });

            }
            catch (Exception ex) {
                BeginInvokeOnMainThread(() => {
                    HideProgressBar();
                });
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.DFFIT02");
            }
        }

        /// <summary>
        /// Opens the controller with identifier "ExitSBI" from the main storyboard in a window of
        /// its own and keeps the storyboard, controller and window in the shared fields.
        /// </summary>
        public void ShowExitDlg()  {
            try {
                storyboard = NSStoryboard.MainStoryboard;
                controller = storyboard.InstantiateControllerWithIdentifier("ExitSBI") as ExitDlg;
                window = NSWindow.GetWindowWithContentViewController(controller);
                window.MakeKeyAndOrderFront(this);
                NSWindowController windowController = new NSWindowController(window);
                windowController.ShowWindow(this);
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.SED01");
            }
        }

        /// <summary>
        /// Removes the tree nodes marked with State 2, then resets all states to 1 and refreshes.
        /// DeleteNodes removes at most one node from any one sibling list per pass and sets
        /// deleteFlag when it removes one, so the loop repeats until a pass removes nothing; three
        /// marked siblings take four passes. removeFlag stays 0 only if no marked node was seen,
        /// which brings up the No Selection alert.
        /// </summary>
        public void RemoveItem(NSObject sender) {
            try {
                removeFlag = 0;
                deleteFlag = 1;
                while (deleteFlag == 1) {
                    deleteFlag = 0;
                    DeleteNodes(nodeTree);
                }
                if (removeFlag == 0) {
                    var popup = new NSAlert() {
                        AlertStyle = NSAlertStyle.Informational,
                        Icon = NSImage.ImageNamed(NSImageName.Info),
                        InformativeText = "Please select onr or more items to remove.",
                        MessageText = "No Selection"
                    };
                    popup.RunModal();
                }
                // Clears the marks on any nodes left, so the next removal starts with nothing
                // selected.
                ResetNodes(nodeTree);
                RefreshTree();
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.TOVC01");
            }
        }

        /// <summary>
        /// Visits node and then its children. When node is marked with State 2 and is not the root,
        /// it scans the parent's list for the first marked sibling with the same Name, tracking its
        /// index in i. It removes that entry, drops its FullName from inputList and sets deleteFlag
        /// so RemoveItem runs another pass. If the removed Name is the one the table shows, the
        /// table, details and footer are cleared and tableWorker is set to null, so rows still
        /// posted by the old worker are ignored. RemoveItem only tests removeFlag against 0.
        /// </summary>
        public void DeleteNodes(Node node) {
            try {
                if (node.State == 2) {
                    removeFlag = removeFlag + 1;
                }
                if (node.State == 2 && node.FullName != "DesktopRoot") {
                    int i = 0;
                    if (removeList.Count > 0) {
                        removeList.Clear();
                    }
                    foreach (Node sibling in node.Parent.NodeList) {
                        if (sibling.State == 2) {
                            removeFlag = removeFlag + 1;

                        }
                        if (sibling.State == 2 && node.Name == sibling.Name) {
                            if (node.Name == curSelectedRowName) {
                                tableDataSourceObj.TableList.Clear();
                                ResetMailDetails();
                                RPaneTable.ReloadData();
                                ResetFooterStatus();
                                tableWorker = null;
                            }
                            RemoveItemFromInputList(node.FullName);
                            // The loop breaks right after RemoveAt because the list it is
                            // enumerating has just changed.
                            node.Parent.NodeList.RemoveAt(i);
                            deleteFlag = 1;
                            RefreshTree();

                            break;
                        }
                        i++;
                    }

                }
                if (node.HasChildren) {
                    foreach (Node obj in node.NodeList) {
                        DeleteNodes(obj);

                    }
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.DN01");
            }
        }

        /// <summary>
        /// Sets State back to 1 on node and its whole subtree.
        /// </summary>
        public void ResetNodes(Node node) {
            try {
                node.State = 1;
                if (node.HasChildren) {
                    foreach (Node obj in node.NodeList) {
                        ResetNodes(obj);

                    }
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.RN01");
            }
        }

        /// <summary>
        /// Writes text into the status field.
        /// </summary>
        public void ShowStatus(string text) {
            StatusText.StringValue = text;
        }

        /// <summary>
        /// Blanks the status field; the text argument is not read.
        /// </summary>
        public void HideStatus(string text) {
            StatusText.StringValue = "";
        }

        /// <summary>
        /// Starts the spinning indicator. Workers reach this and HideProgressBar through
        /// BeginInvokeOnMainThread because they touch a view.
        /// </summary>
        public void ShowProgressBar() {
            try {
                WaitCursor.StartAnimation(this);
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.SPB01");
            }
        }

        public void HideProgressBar() {
            try {
                WaitCursor.StopAnimation(this);
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.HPB01");
            }
        }

        /// <summary>
        /// Storyboard outlets, connected by name when the view loads and disposed in
        /// ReleaseDesignerOutlets. The methods above read and write these controls, so none of them
        /// may run before the view has loaded.
        /// </summary>
        [Outlet]
        AppKit.NSTableColumn Col1 { get; set; }

        [Outlet]
        AppKit.NSTableColumn Col2 { get; set; }

        [Outlet]
        AppKit.NSTableColumn Col3 { get; set; }

        [Outlet]
        AppKit.NSTableColumn Col4 { get; set; }

        [Outlet]
        AppKit.NSTableColumn Col5 { get; set; }

        [Outlet]
        AppKit.NSTableColumn Col6 { get; set; }

        [Outlet]
        AppKit.NSTabView DownPaneTab { get; set; }

        [Outlet]
        AppKit.NSTextField FooterLabelText { get; set; }

        [Outlet]
        AppKit.NSView LeftPane { get; set; }

        [Outlet]
        AppKit.NSScrollView LeftPaneTree { get; set; }

        [Outlet]
        AppKit.NSScrollView MailBodyLabel { get; set; }

        [Outlet]
        AppKit.NSTextView MailBodyTextView { get; set; }

        [Outlet]
        AppKit.NSBox MainBox { get; set; }

        [Outlet]
        AppKit.NSView RightPane { get; set; }

        /// <summary>
        /// Right-hand message table whose rows come from tableDataSourceObj.
        /// </summary>
        [Outlet]
        AppKit.NSTableView RPaneTable { get; set; }

        [Outlet]
        AppKit.NSSplitView SplitView { get; set; }

        [Outlet]
        AppKit.NSTextField StatusText { get; set; }

        [Outlet]
        AppKit.NSTabViewItem Tab1 { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1Att { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1Bcc { get; set; }

        [Outlet]
        AppKit.NSBox Tab1Body { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1BodyLabel { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1Cc { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1Date { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1From { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1Sub { get; set; }

        [Outlet]
        AppKit.NSTextField Tab1To { get; set; }

        [Outlet]
        AppKit.NSTabViewItem Tab2 { get; set; }

        [Outlet]
        AppKit.NSTabViewItem Tab3 { get; set; }

        [Outlet]
        AppKit.NSTabViewItem Tab4 { get; set; }

        [Outlet]
        AppKit.NSTableColumn TreeColumn1 { get; set; }

        /// <summary>
        /// Left-hand tree, where ClickedRow and ItemAtRow map a click to the Node shown on that
        /// row.
        /// </summary>
        [Outlet]
        AppKit.NSOutlineView TreeOutlineView { get; set; }

        /// <summary>
        /// Spinner started and stopped by ShowProgressBar and HideProgressBar.
        /// </summary>
        [Outlet]
        AppKit.NSProgressIndicator WaitCursor { get; set; }

        /// <summary>
        /// Handles a click in the message table. It copies the From, To, Subject and date texts of
        /// the clicked row into the detail fields and tooltips, then takes Cc, Bcc, attachment
        /// names and body from the MapiMessage stored in EightColumn. A click outside the rows
        /// gives ClickedRow -1 and returns. Cc and Bcc share one try block and attachments have
        /// another, so a failure there leaves those fields at a single space while the body is
        /// still shown.
        /// </summary>
        [Action ("TableViewClick:")]
        void TableViewClick(NSObject sender) {
            try {
                int row = (int)RPaneTable.ClickedRow;
                if (row < 0) {
                    return;
                }
                string fromText = tableDataSourceObj.TableList[row].SecondColumn;
                string toText = tableDataSourceObj.TableList[row].ThirdColumn;
                string subjectText = tableDataSourceObj.TableList[row].ForthColumn;
                string dateText = tableDataSourceObj.TableList[row].SixthColumn;
                Tab1From.StringValue = fromText;
                Tab1From.ToolTip = fromText;
                Tab1To.StringValue = toText;
                Tab1To.ToolTip = toText;
                Tab1Sub.StringValue = subjectText;
                Tab1Sub.ToolTip = subjectText;
                Tab1Date.StringValue = dateText;
                Tab1Date.ToolTip = dateText;
                Tab1Cc.StringValue = " ";
                Tab1Bcc.StringValue = " ";
                string attNames;
                try {
                    // Cc and Bcc were blanked to a space above and are replaced only when the
                    // message has a non-null display value.
                    if (tableDataSourceObj.TableList[row].EightColumn.DisplayCc != null) {
                        Tab1Cc.StringValue = tableDataSourceObj.TableList[row].EightColumn.DisplayCc;
                        Tab1Cc.ToolTip = tableDataSourceObj.TableList[row].EightColumn.DisplayCc;
                    }
                    if (tableDataSourceObj.TableList[row].EightColumn.DisplayBcc != null) {
                        Tab1Bcc.StringValue = tableDataSourceObj.TableList[row].EightColumn.DisplayBcc;
                        Tab1Bcc.ToolTip = tableDataSourceObj.TableList[row].EightColumn.DisplayBcc;
                    }
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.TVC01");
                }
                Tab1Att.StringValue = " ";
                attNames = string.Empty;
                try {
                    // Each name comes from LongFileName, else DisplayName, else FileName, and
                    // empty results are skipped. Names are joined with a trailing separator, so
                    // a.pdf and b.png give "a.pdf; b.png; ".
                    foreach (MapiAttachment att in tableDataSourceObj.TableList[row].EightColumn.Attachments) {
                        string attName = string.Empty;
                        if (att.LongFileName != null) {
                            attName = att.LongFileName;
                        }
                        else if (att.DisplayName != null) {
                            attName = att.DisplayName;
                        }
                        else if (att.FileName != null) {
                            attName = att.FileName;
                        }
                        if (attName.Length > 0) {
                            attNames += attName;
                            attNames += "; ";
                        }
                    }
                    Tab1Att.StringValue = attNames;
                    Tab1Att.ToolTip = attNames;
                }
                catch (Exception ex) {
                    string msg = string.Format("{0} exception caught", ex);
                    Log.WriteErrorLog(" " + msg + " in VC.TVC02");
                }
                // Set outside the inner blocks; a failure here is logged with VC.TVC03.
                MailBodyTextView.TextStorage.MutableString.SetString((NSString)tableDataSourceObj.TableList[row].EightColumn.Body);
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.TVC03");
            }
        }

        /// <summary>
        /// Handles a click in the tree. Row 0 and a click off the rows (-1) only show "Items: 0".
        /// Otherwise it clears the table, details and footer and starts a worker for the clicked
        /// node, storing the worker in tableWorker before starting it so that the worker's first
        /// posted block already counts as current. Files (itemFlag 2) go to DisplayFileInTable with
        /// Name, which holds the full path for files, and folders (itemFlag 1) go to
        /// DisplayFolderFileInTable with FullName; other values start nothing.
        /// </summary>
        [Action ("TreeOutlineViewClick:")]
        void TreeOutlineViewClick(NSObject sender) {
            try {
                nint row = TreeOutlineView.ClickedRow;
                if (row <= 0) {
                    FooterLabelText.StringValue = "Items: 0";
                    return;
                }
                curSelectedRow = (int)row;
                FooterLabelText.StringValue = "Loading...";
                tableDataSourceObj.TableList.Clear();
                ResetMailDetails();
                RPaneTable.ReloadData();
                ResetFooterStatus();
                Node selNode = (Node)TreeOutlineView.ItemAtRow(row);
                curSelectedRowName = selNode.Name;
                if (selNode.itemFlag == 2) {
                    BackgroundWorker fileWorker = new BackgroundWorker();
                    fileWorker.DoWork += new DoWorkEventHandler(DisplayFileInTable);
                    tableWorker = fileWorker;
                    fileWorker.RunWorkerAsync(selNode.Name);
                    return;
                }
                if (selNode.itemFlag == 1) {
                    BackgroundWorker folderWorker = new BackgroundWorker();
                    folderWorker.DoWork += new DoWorkEventHandler(DisplayFolderFileInTable);
                    tableWorker = folderWorker;
                    folderWorker.RunWorkerAsync(selNode.FullName);
                }
            }
            catch (Exception ex) {
                string msg = string.Format("{0} exception caught", ex);
                Log.WriteErrorLog(" " + msg + " in VC.TOVC01");
            }
        }

        /// <summary>
        /// Disposes each outlet's managed wrapper and sets the property to null; the null checks
        /// make a second call do nothing.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (Col1 != null) {
                Col1.Dispose();
                Col1 = null;
            }

            if (Col2 != null) {
                Col2.Dispose();
                Col2 = null;
            }

            if (Col3 != null) {
                Col3.Dispose();
                Col3 = null;
            }

            if (Col4 != null) {
                Col4.Dispose();
                Col4 = null;
            }

            if (Col5 != null) {
                Col5.Dispose();
                Col5 = null;
            }

            if (Col6 != null) {
                Col6.Dispose();
                Col6 = null;
            }

            if (DownPaneTab != null) {
                DownPaneTab.Dispose();
                DownPaneTab = null;
            }

            if (FooterLabelText != null) {
                FooterLabelText.Dispose();
                FooterLabelText = null;
            }

            if (LeftPane != null) {
                LeftPane.Dispose();
                LeftPane = null;
            }

            if (LeftPaneTree != null) {
                LeftPaneTree.Dispose();
                LeftPaneTree = null;
            }

            if (MainBox != null) {
                MainBox.Dispose();
                MainBox = null;
            }

            if (RightPane != null) {
                RightPane.Dispose();
                RightPane = null;
            }

            if (RPaneTable != null) {
                RPaneTable.Dispose();
                RPaneTable = null;
            }

            if (SplitView != null) {
                SplitView.Dispose();
                SplitView = null;
            }

            if (StatusText != null) {
                StatusText.Dispose();
                StatusText = null;
            }

            if (Tab1 != null) {
                Tab1.Dispose();
                Tab1 = null;
            }

            if (Tab1Att != null) {
                Tab1Att.Dispose();
                Tab1Att = null;
            }

            if (Tab1Bcc != null) {
                Tab1Bcc.Dispose();
                Tab1Bcc = null;
            }

            if (Tab1Body != null) {
                Tab1Body.Dispose();
                Tab1Body = null;
            }

            if (Tab1BodyLabel != null) {
                Tab1BodyLabel.Dispose();
                Tab1BodyLabel = null;
            }

            if (Tab1Cc != null) {
                Tab1Cc.Dispose();
                Tab1Cc = null;
            }

            if (Tab1Date != null) {
                Tab1Date.Dispose();
                Tab1Date = null;
            }

            if (Tab1From != null) {
                Tab1From.Dispose();
                Tab1From = null;
            }

            if (Tab1Sub != null) {
                Tab1Sub.Dispose();
                Tab1Sub = null;
            }

            if (Tab1To != null) {
                Tab1To.Dispose();
                Tab1To = null;
            }

            if (Tab2 != null) {
                Tab2.Dispose();
                Tab2 = null;
            }

            if (Tab3 != null) {
                Tab3.Dispose();
                Tab3 = null;
            }

            if (Tab4 != null) {
                Tab4.Dispose();
                Tab4 = null;
            }

            if (TreeColumn1 != null) {
                TreeColumn1.Dispose();
                TreeColumn1 = null;
            }

            if (TreeOutlineView != null) {
                TreeOutlineView.Dispose();
                TreeOutlineView = null;
            }

            if (WaitCursor != null) {
                WaitCursor.Dispose();
                WaitCursor = null;
            }

            if (MailBodyLabel != null) {
                MailBodyLabel.Dispose();
                MailBodyLabel = null;
            }

            if (MailBodyTextView != null) {
                MailBodyTextView.Dispose();
                MailBodyTextView = null;
            }
        }
    }
}
