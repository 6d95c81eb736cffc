/*
 * Serves the Node tree to an outline view. A null item stands for the outline's top level, which
 * holds just Root, and any other item is cast to Node and answered from its NodeList.
 */
using System;
using AppKit;
using Foundation;

namespace MsgViewer {
    /// <summary>
    /// The root is the only top item, and each node's children hang below it.
    /// </summary>
    public class TreeDataSource : NSOutlineViewDataSource
    {
        public Node Root;

        public TreeDataSource (Node root)
        {
            Root = root;
        }

        public override nint GetChildrenCount (NSOutlineView outlineView, NSObject item) {
            if (item == null) {
                return 1;
            }
            return ((Node)item).NodeList.Count;
        }

        public override NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) {
            if (item == null) {
                return Root;
            }
            return ((Node)item).NodeList[(int)childIndex];
        }

        public override bool ItemExpandable (NSOutlineView outlineView, NSObject item) {
            // Only nodes with at least one child can be expanded.
            return ((Node)item).HasChildren;
        }
    }
}
