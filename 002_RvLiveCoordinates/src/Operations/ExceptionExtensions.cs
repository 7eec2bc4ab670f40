using System;
using System.Reflection;
using RvLiveCoordinates;

namespace Operations
{
    public static class ExceptionExtensions
    {
        public static void LogError(this Exception ex)
        {
            // The assembly version is logged as the build identifier along with the error.
            string build = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            App.Context.ErrorService.LogError(ex, build, true);
        }
    }
}
