/*
 * Drives the built viewer as a child process, one per run, feeding it commands on standard input
 * and checking the text windows it prints to standard output. Run starts the process with HOME
 * pointed at this test's temporary folder. Folder and Message build mail folders and .msg files
 * there beforehand. LastWindow, Tree and TableRows cut the printed text into sections for the
 * assertions, and ErrorLog reads the log file the viewer may write in that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using MsgKit;
using Xunit;

namespace MsgViewer.Tests {
    /// <summary>
    /// Each test starts the viewer with a fresh home folder (where the error log goes), types its commands
    /// and reads the windows that it prints.
    /// </summary>
    public class ViewerTests : IDisposable
    {
        /// <summary>
        /// The two times differ, so assertions can tell the table's Date column (sent time) from
        /// the detail pane's Tab1Date (received time).
        /// </summary>
        static readonly DateTime Sent = new DateTime (2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        static readonly DateTime Received = new DateTime (2026, 3, 5, 6, 7, 8, DateTimeKind.Utc);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, and Dispose
        /// deletes it recursively.
        /// </summary>
        readonly string home = Directory.CreateTempSubdirectory ("msgviewer").FullName;

        public void Dispose () {
            Directory.Delete (home, true);
        }

        /// <summary>
        /// CreateDirectory also creates missing parents and returns the existing directory when it
        /// is already there, so "mail/sub/deep" can follow "mail".
        /// </summary>
        string Folder (string name) {
            return Directory.CreateDirectory (Path.Combine (home, name)).FullName;
        }

        /// <summary>
        /// Writes "&lt;subject&gt;.msg" into folder with one To, two Cc and one Bcc recipient and a
        /// two-line body, plus one 3-byte attachment per name, and returns its path.
        /// </summary>
        static string Message (string folder, string subject, params string[] attachments) {
            string path = Path.Combine (folder, subject + ".msg");
            using (var email = new Email (new Sender ("alice@example.com", "Alice A"), subject)) {
                email.Recipients.AddTo ("bob@example.com", "Bob B");
                email.Recipients.AddCc ("dan@example.com", "Dan D");
                email.Recipients.AddCc ("eve@example.com", "Eve E");
                email.Recipients.AddBcc ("fay@example.com", "Fay F");
                email.BodyText = "First line\nSecond line";
                email.SentOn = Sent;
                email.ReceivedOn = Received;
                foreach (string name in attachments) {
                    email.Attachments.Add (new MemoryStream (new byte[] { 1, 2, 3 }), name);
                }
                email.Save (path);
            }
            return path;
        }

        (string Output, int ExitCode) Run (params string[] lines) {
            var start = new ProcessStartInfo ("dotnet", Path.Combine (AppContext.BaseDirectory, "MsgViewer.dll")) {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["HOME"] = home;
            using (Process process = Process.Start (start)) {
                // Every command goes on its own line, and the trailing newline ends the last one;
                // closing the stream then tells the viewer that no more input is coming.
                process.StandardInput.Write (string.Join ("\n", lines) + "\n");
                process.StandardInput.Close ();
                // Output is read to the end before waiting, so the child cannot block on a full
                // output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd ();
                Assert.True (process.WaitForExit (60000));
                return (output, process.ExitCode);
            }
        }

        // The main window as it was printed last.
        static string LastWindow (string output) {
            // Each window starts with this header, so this keeps only the last one; if no header
            // was printed, LastIndexOf gives -1 and Substring throws.
            return output.Substring (output.LastIndexOf ("== Msg Viewer =="));
        }

        static string Tree (string window) {
            int start = window.IndexOf ("TreeOutlineView:");
            return window.Substring (start, window.IndexOf ("RPaneTable:") - start);
        }

        static string TableRows (string window) {
            // Rows start on the line after the column header line and run up to the detail pane's
            // first field; when there are no rows the result is "".
            int start = window.IndexOf ('\n', window.IndexOf ("RPaneTable:")) + 1;
            return window.Substring (start, window.IndexOf ("Tab1From:") - start);
        }

        string ErrorLog () {
            string path = Path.Combine (home, "MsgViewerErrorLog.txt");
            return File.Exists (path) ? File.ReadAllText (path) : "";
        }

        static int Count (string text, string part) {
            // Counts occurrences by splitting: "a\nb\n" split on "\n" gives three pieces, so two.
            return text.Split (part).Length - 1;
        }

        [Fact]
        public void StartShowsDesktopAndAnEmptyTableWhileTheLicenceFailsQuietly () {
            // With no commands only a single newline is sent, so the output holds just the first
            // window.
            var (output, exitCode) = Run ();

            Assert.Equal (0, exitCode);
            Assert.Equal ("TreeOutlineView:\n  0   [ ] Desktop\n", Tree (output));
            Assert.Contains ("RPaneTable: Attachment | From | To | Subject | Date | Size (KB)\nTab1From:", output);
            Assert.Equal ("", ErrorLog ());
        }

        [Fact]
        public void AddFilesAddsEachNewFileOnceAndAlertsOnlyForALoneDuplicate () {
            string folder = Folder ("mail");
            string first = Message (folder, "first"), second = Message (folder, "second");

            // A blank line ends each file list. The second pick mixes a duplicate with a new file,
            // and only the third, a lone duplicate, should alert; the last pick is empty.
            var (output, _) = Run ("click Add Files", first, "", "click Add Files", first, second, "",
                "click Add Files", first, "", "click Add Files", "");

            Assert.Equal (1, Count (output, "Alert \"Already Exists\": Selected file(s) already exists."));
            Assert.Equal ("TreeOutlineView:\n  0 v [ ] Desktop\n  1     [ ] " + first + "\n  2     [ ] " + second + "\n", Tree (LastWindow (output)));
        }

        [Fact]
        public void AddFolderBuildsTheWholeSubfolderTreeAndSkipsTheSameFolder () {
            string folder = Folder ("mail"), other = Folder ("other");
            Folder ("mail/sub/deep");

            // Row 2 is sub, expanded to show deep. Then mail is added again (alert), an empty pick
            // follows, and mail plus other adds only other, without an alert.
            var (output, _) = Run ("click Add Folder", folder, "", "expand TreeOutlineView 2",
                "click Add Folder", folder, "", "click Add Folder", "", "click Add Folder", folder, other, "");

            Assert.Equal (1, Count (output, "Alert \"Already Exists\": Selected folder(s) already exists."));
            Assert.Equal ("TreeOutlineView:\n  0 v [ ] Desktop\n  1   v [ ] mail\n  2     v [ ] sub\n  3         [ ] deep\n  4     [ ] other\n", Tree (LastWindow (output)));
            Assert.Contains ("Chosen: " + folder + "\nWaitCursor: turning\n", output);
            Assert.Contains ("WaitCursor: stopped", LastWindow (output));
        }

        [Fact]
        public void ClickingAFileListsItsMessage () {
            string path = Message (Folder ("mail"), "hello", "report.txt");

            var (output, _) = Run ("click Add Files", path, "", "click TreeOutlineView 1");

            string window = LastWindow (output);
            // The row shows the attachment flag, the first To recipient only, and the size as file
            // length integer-divided by 1024.
            Assert.Equal ("  0 true | Alice A <alice@example.com> | Bob B <bob@example.com> | hello | " + Sent.ToLocalTime ()
                + " | " + new FileInfo (path).Length / 1024 + "\n", TableRows (window));
            Assert.Contains ("FooterLabelText: Items: 1\n", window);
        }

        [Fact]
        public void ClickingAFolderListsOnlyTheMessagesDirectlyInIt () {
            string folder = Folder ("mail");
            Message (folder, "one");
            Message (folder, "two");
            Message (Folder ("mail/sub"), "three");
            File.WriteAllText (Path.Combine (folder, "notes.txt"), "not a message");

            // Row 1 is the folder, row 0 the root and -1 no row; the file in sub and the .txt file
            // should not be listed.
            var (output, _) = Run ("click Add Folder", folder, "", "click TreeOutlineView 1", "click TreeOutlineView 0", "click TreeOutlineView -1");

            // Splitting leaves the text before the first header at index 0, so windows[3] is the
            // third printed window.
            string[] windows = output.Split ("== Msg Viewer ==");
            string rows = TableRows (windows[3]);
            Assert.Equal (2, Count (rows, "\n"));
            Assert.Contains ("| one |", rows);
            Assert.Contains ("| two |", rows);
            Assert.Contains ("FooterLabelText: Items: 2\n", windows[3]);
            Assert.Contains ("FooterLabelText: Items: 0\n", windows[4]);
            Assert.Contains ("FooterLabelText: Items: 0\n", windows[5]);
        }

        [Fact]
        public void ClickingARowShowsTheMessageDetails () {
            string path = Message (Folder ("mail"), "hello", "report.txt", "plan.pdf");

            var (output, _) = Run ("click Add Files", path, "", "click TreeOutlineView 1", "click RPaneTable 0");

            // Cc names are joined with "; ", each attachment name is followed by "; ", and the
            // second body line is indented by four spaces.
            Assert.Contains ("Tab1From: Alice A <alice@example.com>\nTab1To: Bob B <bob@example.com>\nTab1Sub: hello\nTab1Date: " + Received.ToLocalTime ()
                + "\nTab1Cc: Dan D; Eve E\nTab1Bcc: Fay F\nTab1Att: report.txt; plan.pdf; \nTab1BodyLabel: Body\nMailBodyTextView: First line\n    Second line\n", LastWindow (output));
        }

        [Fact]
        public void RemoveTakesCheckedEntriesOutOfTheTreeAndTheAddedList () {
            string folder = Folder ("mail");
            string first = Message (folder, "first"), second = Message (folder, "second");
            Folder ("mail/sub/deep");

            // Checking rows 0, 1 and 4 marks the root, the first file and sub; row 2 is checked
            // twice, so it ends unchecked. Adding first again afterwards must not alert, because
            // Remove also took it out of the added list.
            var (output, _) = Run ("click Add Files", first, second, "", "click Add Folder", folder, "", "click TreeOutlineView 1",
                "check TreeOutlineView 0", "check TreeOutlineView 1", "check TreeOutlineView 4", "check TreeOutlineView 2", "check TreeOutlineView 2", "click Remove",
                "click Add Files", first, "");

            string window = LastWindow (output);
            // The root stays even though it was checked, mail no longer shows an expander once sub
            // is gone, and the re-added file goes to the end.
            Assert.Equal ("TreeOutlineView:\n  0 v [ ] Desktop\n  1     [ ] " + second + "\n  2     [ ] mail\n  3     [ ] " + first + "\n", Tree (window));
            Assert.Equal ("", TableRows (window));
            Assert.DoesNotContain ("Alert", output);
        }

        [Fact]
        public void RemoveWithNothingCheckedAlertsNoSelection () {
            var (output, _) = Run ("click Remove");

            Assert.Contains ("Alert \"No Selection\": Please select onr or more items to remove.", output);
        }

        [Fact]
        public void ExitAsksFirstThenYesQuitsAndNoClosesTheDialog () {
            // The first run answers No and the second answers Yes; show is sent after Yes to prove
            // that nothing more is printed.
            var (stayed, _) = Run ("click Exit", "click No");
            var (output, exitCode) = Run ("click Exit", "click Yes", "show");

            Assert.True (stayed.LastIndexOf ("== Msg Viewer ==") > stayed.IndexOf ("== Exit =="));
            Assert.Equal (0, exitCode);
            Assert.EndsWith ("== Exit ==\nDo you want to exit Msg Viewer?\n[Yes]\n[No]\n", output);
        }

        [Fact]
        public void TheCloseButtonOpensTheExitDialog () {
            var (output, _) = Run ("close", "show");

            // The dialog is printed once by close and once more by show, so show must print the
            // open dialog rather than the main window.
            Assert.EndsWith ("== Exit ==\nDo you want to exit Msg Viewer?\n[Yes]\n[No]\n== Exit ==\nDo you want to exit Msg Viewer?\n[Yes]\n[No]\n", output);
        }

        [Fact]
        public void AFileThatIsNotAnOutlookMessageLeavesTheTableEmptyAndIsLogged () {
            string path = Path.Combine (Folder ("mail"), "broken.msg");
            File.WriteAllText (path, "not a message");

            // The file has a .msg name but plain text content, so clicking it should list nothing
            // and write an entry to the error log.
            var (output, _) = Run ("click Add Files", path, "", "click TreeOutlineView 1");

            Assert.Equal ("", TableRows (LastWindow (output)));
            Assert.Contains ("exception caught in VC.DFIT02", ErrorLog ());
        }
    }
}
