// Plain stand-in for the Revit 2021 API (Revit is a host program, not rebuilt here): only the members
// the project calls. The application: version, shared parameter file, tolerances, document events,
// and the host's idle loop (Idling handlers, then pending external events). Members marked
// "Stand-in helper" are not Revit API; they let tests and a host example drive the session.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private readonly List<Document> documents = new List<Document>();
        private UIApplication uiApplication;

        /// <summary>Stand-in helper: a Revit 2021 session with no document open.</summary>
        public Application() { Create = new Creation.Application(); }

        public string VersionNumber => "2021";
        public double ShortCurveTolerance => Line.ShortCurveTolerance;
        public Creation.Application Create { get; }
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>Parses SharedParametersFilename; null when it is not set or missing.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            return DefinitionFile.Parse(SharedParametersFilename);
        }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        internal event EventHandler<IdlingEventArgs> Idling;

        /// <summary>Stand-in helper: the document the UI shows.</summary>
        public Document ActiveDocument { get; set; }

        internal void AddDocument(Document document)
        {
            documents.Add(document);
            ActiveDocument = document;
        }

        internal UIApplication UIApplication => uiApplication ?? (uiApplication = new UIApplication(this));

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Stand-in helper: the document is opened (made active), DocumentOpened fires.</summary>
        public void RaiseDocumentOpened(Document document)
        {
            if (!documents.Contains(document)) documents.Add(document);
            ActiveDocument = document;
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        /// <summary>Stand-in helper: DocumentClosing fires, then the document is closed.</summary>
        public void RaiseDocumentClosing(Document document)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
            documents.Remove(document);
            if (ActiveDocument == document) ActiveDocument = documents.LastOrDefault();
        }

        /// <summary>
        /// Stand-in helper: one idle pass of the host: the Idling handlers subscribed now run, then
        /// every external event raised so far runs its handler.
        /// </summary>
        public void RaiseIdling()
        {
            var handlers = Idling;
            handlers?.Invoke(UIApplication, new IdlingEventArgs());
            ExternalEvent.RunPending(UIApplication);
        }
    }

    /// <summary>The application as seen during OnStartup; events are the application's own.</summary>
    public class ControlledApplication
    {
        private readonly Application application;
        internal ControlledApplication(Application application) { this.application = application; }

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add => application.DocumentOpened += value;
            remove => application.DocumentOpened -= value;
        }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged
        {
            add => application.DocumentChanged += value;
            remove => application.DocumentChanged -= value;
        }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing
        {
            add => application.DocumentClosing += value;
            remove => application.DocumentClosing -= value;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    }
}
