/*
 * Holds the message table's rows; the table's row count is this list's length, and TableDelegate
 * reads the same list by row index.
 */
using System;
using System.Collections.Generic;
using AppKit;

namespace MsgViewer {
    public class TableDataSource : NSTableViewDataSource
    {
        public List<Table> TableList = new List<Table> ();

        public override nint GetRowCount (NSTableView tableView) {
            return TableList.Count;
        }
    }
}
