/*
 * Extension helpers that make deep and shallow copies through DeepCloner and pass a string to
 * Process.Start to open it.
 */
using System.Diagnostics;
using Force.DeepCloner;

namespace App.WpfUtilities {
    public static class FolderLauncher {
        public static T DeepCopy<T>(this T original) => original.DeepClone();
        public static object ShallowCopy(this object original) => original.ShallowClone();
        public static void OpenLocation(this string link) => Process.Start(link);
    }
}
