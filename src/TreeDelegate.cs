using System;
using AppKit;
using Foundation;

namespace MsgViewer {
    /// <summary>
    /// Each row is a check box titled with the node's Name. A checked row marks its node for removal
    /// (State 2); unchecking it sets State back to 1.
    /// </summary>
    public class TreeDelegate : NSOutlineViewDelegate
    {
        public TreeDelegate (TreeDataSource dataSource)
        {
        }

        public override NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) {
            Node node = (Node)item;
            NSButton check = new NSButton ();
            check.SetButtonType (NSButtonType.Switch);
            check.Title = node.Name;
            check.State = node.State == 2 ? NSCellStateValue.On : NSCellStateValue.Off;
            check.Activated += (sender, e) => {
                node.State = check.State == NSCellStateValue.On ? 2 : 1;
            };
            return check;
        }
    }
}
