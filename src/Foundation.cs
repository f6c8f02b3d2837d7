using System.Collections.Generic;
using System.Diagnostics; // Trace
using System.Xml;

namespace ValleRio
{
    public class Foundation
    {
        protected XmlDocument document = new XmlDocument();
        Stack<string> debugGroups = new Stack<string>();

        // setting it opens a nested group, reading it gives the innermost one
        protected string debugGroup
        {
            get { return debugGroups.Count > 0 ? debugGroups.Peek() : null; }
            set { debugGroups.Push(value); }
        }

        protected void popDebugGroup()
        {
            debugGroups.Pop();
        }

        // the format is only formatted when args are given, so raw text (such as a tender's ID) passes as it is
        protected void debug(string format, params object[] args)
        {
            Trace.WriteLine(args.Length > 0 ? string.Format(format, args) : format, debugGroup);
        }
    }
}
