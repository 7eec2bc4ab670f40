// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. Event arguments of the document events (DB.Events) and of Idling (UI.Events).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events
{
    public class RevitAPIEventArgs : EventArgs { }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    /// <summary>What one committed transaction changed.</summary>
    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly List<string> names;
        private readonly List<ElementId> added, modified;

        public DocumentChangedEventArgs(Document document, IList<string> transactionNames,
            ICollection<ElementId> added, ICollection<ElementId> modified)
        {
            this.document = document;
            names = transactionNames.ToList();
            this.added = added.ToList(); this.modified = modified.ToList();
        }

        public Document GetDocument() => document;
        public IList<string> GetTransactionNames() => names.ToList();
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : DB.Events.RevitAPIEventArgs { }
}
