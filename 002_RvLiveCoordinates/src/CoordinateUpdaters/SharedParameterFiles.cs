using System;
using System.IO;
using Resources;
using RvLiveCoordinates;
using Autodesk.Revit.DB;
using System.Reflection;

namespace CoordinateUpdaters
{
    using App = RvLiveCoordinates.App;

    public class SharedParameterFiles 
    {
        /// <summary>
        /// Points Revit at the add-in's own shared parameter file, creating it from the embedded
        /// resource on first use. The previous path is returned in oldPath so the caller can
        /// restore it; until then the application-wide setting stays changed.
        /// </summary>
        public static DefinitionFile OpenSharedParameterFile(out string oldPath)
        {
            // user app data folder path
            string assemblyPath = App.Context.AppDataRoot;
            var app = App.Context.RevitApplication;
            oldPath = app.SharedParametersFilename;

            // generated shared param file path
            string filepath = Path.Combine(assemblyPath, StringTable.GetText148());

            // if the sp file doesn't exist, generate a new one from embedded resource
            if (!File.Exists(filepath))
            {
                string resource = StringTable.GetText149();
                ExtractEmbeddedResource(resource, filepath);
            }

            // set the app path to the one we want
            app.SharedParametersFilename = filepath;

            return app.OpenSharedParameterFile();
        }

        /// <summary>
        /// Returns the path of the marker family file in the user app data folder, extracting it from
        /// resources when it is absent; the Revit setting is left as it is.
        /// </summary>
        public static string GetSharedParameterPath()
        {
            string FileName = StringTable.GetText150();
            string AppDataPath = Path.Combine(App.Context.AppDataRoot, FileName);

            if (!File.Exists(AppDataPath))
            {
                // pull the resource
                string resource = StringTable.GetText151() + FileName;
                ExtractEmbeddedResource(resource, AppDataPath);
            }
            return AppDataPath;
        }

        /// <summary>
        /// Overwrites filePath with the named manifest resource of this assembly.
        /// </summary>
        public static void ExtractEmbeddedResource(string resourcePath, string filePath)
        {
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
            {
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(file);
                }
            }
        }
    }
}
