using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace Hosting
{
    /// <summary>
    /// Runs requests made from windows inside a valid Revit API context: each request is queued and
    /// handled when Revit raises the external event.
    /// </summary>
    public abstract class RequestHandlerBase<T> : IExternalEventHandler
    {
        private readonly Queue<T> _requests = new Queue<T>();
        private readonly ExternalEvent _externalEvent;

        protected RequestHandlerBase()
        {
            _externalEvent = ExternalEvent.Create(this);
        }

        public abstract void Handle(UIApplication uiApp, T request);

        public void NotifyExtAppForCreatingEntity(T request)
        {
            _requests.Enqueue(request);
            _externalEvent.Raise();
        }

        public void Execute(UIApplication app)
        {
            while (_requests.Count > 0) Handle(app, _requests.Dequeue());
        }

        public string GetName() => GetType().Name;
    }

    public class RequestEvent
    {
    }
}
