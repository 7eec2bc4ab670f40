/*
 * Reports an exception through the add-in context's activation handler, passing the executing
 * assembly's version string.
 */
using System;
using System.Reflection;
using RvLiveCoordinates;

namespace Operations
{
    using App = RvLiveCoordinates.App;

    public static class ExceptionExtensions
    {
        public static void LogError(this Exception ex)
        {
            string build = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            App.Context.Activation.ShowUnknownException(ex, build, true);
        }
    }
}
