using System;
using System.Collections.Generic;
using Foundation;

namespace MsgViewer {
    /// <summary>
    /// One entry of the tree: the root "Desktop" (itemFlag 0), a folder (1) or a .msg file (2). State is 1 for
    /// a plain entry and 2 for one marked for removal. The third and fifth values are not read by the viewer.
    /// </summary>
    public class Node : NSObject
    {
        public List<Node> NodeList = new List<Node> ();
        public int itemFlag;

        public Node (string name, string fullName, string description, int itemFlag, int level)
        {
            Name = name;
            FullName = fullName;
            this.itemFlag = itemFlag;
        }

        public string Name { get; set; }

        public string FullName { get; set; }

        public Node Parent { get; set; }

        public int State { get; set; }

        public bool HasChildren {
            get { return NodeList.Count > 0; }
        }
    }
}
