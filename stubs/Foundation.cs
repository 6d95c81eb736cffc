// Stand-in for Xamarin.Mac's Foundation, which needs macOS: only the types and members that MsgViewer
// calls. Work queued with BeginInvokeOnMainThread runs on the thread that reads the typed commands.
using System;
using System.Collections.Generic;
using AppKit;

namespace Foundation {
    [AttributeUsage (AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute (string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage (AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
    }

    [AttributeUsage (AttributeTargets.Method)]
    public class ActionAttribute : Attribute
    {
        public ActionAttribute (string selector)
        {
            Selector = selector;
        }

        public string Selector { get; }
    }

    public class NSObject : IDisposable
    {
        // What the storyboard gives: the child objects, the outlet name, the title or label, and the action.
        internal readonly List<NSObject> Children = new List<NSObject> ();
        internal string Name, Text;
        internal EventHandler ActionHandler;

        public virtual void AwakeFromNib () {
        }

        public void BeginInvokeOnMainThread (Action action) {
            RunLoop.Main.Post (state => action (), null);
        }

        public void Dispose () {
        }

        internal void SendAction () {
            ActionHandler?.Invoke (this, EventArgs.Empty);
        }
    }

    public class NSString : NSObject
    {
        internal string Value;

        public static explicit operator NSString (string value) {
            return new NSString { Value = value };
        }
    }

    public class NSMutableString : NSString
    {
        public void SetString (NSString value) {
            Value = value.Value;
        }
    }

    public class NSUrl : NSObject
    {
        internal NSUrl (string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
