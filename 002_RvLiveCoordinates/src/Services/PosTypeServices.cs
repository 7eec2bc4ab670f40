using App.WpfUtilities;

namespace Services
{
    public static class PosTypeServices
    {
        /// <summary>
        /// An enum name in words, e.g. "BoundingBoxCenter" becomes "Bounding Box Center".
        /// </summary>
        public static string GetFriendlyApiName(string apiName) => LicenseManager.UpperCamelCaseToES(apiName, false);
    }
}
