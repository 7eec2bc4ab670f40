/*
 * A Revit dynamic updater that queues the ids of added and modified elements into a shared static
 * list and defers their handling to MarkerService.OnIdling, which it subscribes to the UI Idling
 * event once. Execute does nothing while the app is busy or when the changed document has no
 * registered bridge items.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using RvLiveCoordinates;
using RvLiveCoordinates.DataModels;
using DocumentKeys;
using Filters;

namespace CoordinateUpdaters
{
    using App = RvLiveCoordinates.App;

    public class CoordinateUpdater : IUpdater
    {
        public static bool isIdlingHooked = false;
        /// <summary>
        /// Filled by Execute across many calls; the Union removes duplicates only within one call,
        /// so an id can appear more than once.
        /// </summary>
        public static List<ElementId> pendingElementIds = new List<ElementId>();
        private static AddInId m_appId;
        private static UpdaterId m_updaterId;

        /// <summary>
        /// The ids are static, so each new instance overwrites them for every instance.
        /// </summary>
        public CoordinateUpdater(AddInId id)
        {
            m_appId = id;
            m_updaterId = new UpdaterId(m_appId, new Guid(Resources.StringTable.GetText152()));
        }

        public void Execute(UpdaterData data)
        {
            if (App.IsBusy)
                return;

            Document doc = data.GetDocument();
            MarkerService.ActiveDocument = doc;

            App.Context.ActiveDocument = doc;
            App.Context.ActiveUiDocument = new UIDocument(doc);

            List<ParameterBridgeItem> itemList = null;

            // Changes in documents without bridge items are never queued.
            if (!App.BridgeItemsByDoc.TryGetValue(DocumentHelper.GetDocumentKey(doc), out itemList))
                return;

            pendingElementIds.AddRange(data.GetModifiedElementIds().Union(data.GetAddedElementIds()).ToList());

            // Prevents the idling handler from being subscribed more than once.
            if(!isIdlingHooked)
            {
                App.Context.UiControlledApp.Idling += MarkerService.OnIdling;
                isIdlingHooked = true;
            }
        }

        public string GetAdditionalInformation()
        {
            return Resources.StringTable.GetText153();
        }

        public Autodesk.Revit.DB.ChangePriority GetChangePriority()
        {
            return (ChangePriority)16;
        }

        public UpdaterId GetUpdaterId()
        {
            return m_updaterId;
        }

        public string GetUpdaterName()
        {
            return Resources.StringTable.GetText154();
        }
    }
}
