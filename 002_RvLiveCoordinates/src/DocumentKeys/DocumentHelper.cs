using System;
using System.Collections.Generic;
using System.Reflection;
using App.WpfUtilities;
using Autodesk.Revit.DB;

namespace DocumentKeys
{
    public static class DocumentHelper
    {
        /// <summary>
        /// The major part of the file version is the Revit release the add-in is built for, e.g. "2021".
        /// </summary>
        public static string GetFileVersion(Assembly assembly)
        {
            return new Version(assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version).Major.ToString();
        }

        /// <summary>
        /// Per-document caches are keyed by the document path, or its title while unsaved.
        /// </summary>
        public static string GetDocumentKey(Document doc) => LicenseManager.GetForgeFileTitle(doc);
    }

    public static class StateSaver
    {
        private static readonly HashSet<string> EventMonitoringIds = new HashSet<string>();

        public static bool TryRemoveEventMonitoringId(string documentKey) => EventMonitoringIds.Remove(documentKey);
    }
}
