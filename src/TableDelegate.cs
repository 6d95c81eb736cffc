/*
 * Builds each message-table cell as a new text field. It takes the row from the shared
 * TableDataSource list by index and chooses the field by the column's identifier.
 */
using System;
using AppKit;

namespace MsgViewer {
    /// <summary>
    /// The cells of Col1..Col6: attachment flag, From, To, Subject, Date and size in KB.
    /// </summary>
    public class TableDelegate : NSTableViewDelegate
    {
        TableDataSource dataSource;

        public TableDelegate (TableDataSource dataSource)
        {
            this.dataSource = dataSource;
        }

        public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) {
            // The row indexes the same list whose Count the data source reports as the row count.
            Table table = dataSource.TableList[(int)row];
            string text;
            switch (tableColumn.Identifier) {
            case "Col1":
                text = table.FirstColumn;
                break;
            case "Col2":
                text = table.SecondColumn;
                break;
            case "Col3":
                text = table.ThirdColumn;
                break;
            case "Col4":
                text = table.ForthColumn;
                break;
            case "Col5":
                text = table.FifthColumn;
                break;
            // Any identifier other than Col1 to Col5, Col6 included, shows SeventhColumn, the size
            // in KB, so SixthColumn (delivery time) never appears in the table.
            default:
                text = table.SeventhColumn;
                break;
            }
            return new NSTextField { StringValue = text };
        }
    }
}
