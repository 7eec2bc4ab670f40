/*
 * Gathers the helper code of a Revit add-in around one static AddinLicense that the constructor
 * stores. That licence drives setup, registry and file storage of a master record path and a debug
 * flag, HTTP licence requests and error reports, and a set of general Revit, WPF, reflection and
 * string helpers. The expected order is: construct, then Setup, which installs the window host and
 * dialog broker and requests a new licence when DebugChecker1 reports debug mode, then Postsetup,
 * which requests again once the status is valid. The licence, update and error-report requests all
 * go through RequestWithRetries, whose ApiResponse callers judge by status code and by comparing
 * ErrorMessage with ErrorContent. Because the licence field is static, static members such as
 * SilentDebug1 also read whichever licence was passed to the most recent constructor, so an
 * instance must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using App.Windowing;
using Licensing;
using Resources;

namespace App.WpfUtilities
{
    using Registry = Microsoft.Win32.Registry;
    // Community utility functions
    public class LicenseManager
    {
        /// <summary>
        /// Shared by every instance and every static member; each new LicenseManager overwrites it,
        /// so two managers built with different licences both end up using the second one.
        /// </summary>
        private static AddinLicense license;

        /// <summary>
        /// Native user32 entry point, wrapped by GetGuiResourceCount for the current process
        /// handle.
        /// </summary>
        [DllImport("User32", EntryPoint = "GetGuiResources")]
        private static extern int GetGuiResources(IntPtr hProcess, int uiFlags);

        /// <summary>
        /// Assigns the static field rather than an instance field, which is what lets the static
        /// helpers further down reach the licence paths.
        /// </summary>
        public LicenseManager(AddinLicense addinLicense) { license = addinLicense; }

        /// <summary>
        /// Sets the static LicenseHost and Broker on AddinLicense from the owner window handle
        /// before any request can show UI, then may contact the server, and only then creates the
        /// AppDataRoot folder, so the request runs before that folder is guaranteed to exist.
        /// </summary>
        public void Setup()
        {
            AddinLicense.LicenseHost = new WindowHost(license.OwnerHandle);
            AddinLicense.Broker = new DialogSession(license.OwnerHandle);

            // Check if running in debug mode
            if (DebugChecker1())
            {
                // Passing false makes a failed request report the Lookup218 reason instead of the
                // Lookup219 one used by Postsetup.
                RequestNewLicence(license, false);
            }

            // Make sure app directory exists
            if (!Directory.Exists(license.AppDataRoot)) { Directory.CreateDirectory(license.AppDataRoot); }
        }

        // Request licence again when the current one is valid
        public void Postsetup()
        {
            // Any status other than ValidLicence, including Unknown set by a successful
            // RequestNewLicence, skips the second request.
            if (license.LicenseStatus == GardaTra.Components.LicCheckResult.ValidLicence)
            {
                RequestNewLicence(license, true);
            }
        }

        // Get ribbon panel
        public Autodesk.Revit.UI.RibbonPanel GetRibbonPanel(Autodesk.Revit.UI.UIControlledApplication app)
        {
            // Searches the existing panels for the Lookup210 name and creates the panel only when
            // none matches, so repeated calls return the same panel instead of adding another.
            Autodesk.Revit.UI.RibbonPanel panel = null;

            var panels = app.GetRibbonPanels();
            foreach (var x in panels)
            {
                if (x.Name == StringTable.Lookup210())
                {
                    panel = x;
                    break;
                }
            }

            if (panel == null)
            {
                panel = app.CreateRibbonPanel(StringTable.Lookup210());
            }

            return panel;
        }

        // Get ribbon panel
        public Autodesk.Revit.UI.RibbonPanel GetRibbonPanel(Autodesk.Revit.UI.UIControlledApplication app, string name)
        {
            // Same lookup as the overload above but with a caller-supplied name; the match uses
            // string ==, so it is ordinal and case-sensitive.
            Autodesk.Revit.UI.RibbonPanel panel = null;

            var panels = app.GetRibbonPanels();
            foreach (var x in panels)
            {
                if (x.Name == name)
                {
                    panel = x;
                    break;
                }
            }

            if (panel == null)
            {
                panel = app.CreateRibbonPanel(name);
            }

            return panel;
        }


        // Registry-related

        // Licence master record path finder
        public string GetMasterRecordPath()
        {
            // The config file wins whenever it exists, and its whole text is returned untrimmed.
            // Only when it is absent are the registry search paths tried in order, checking the
            // current-user hive before local machine for each path.
            string path = license.ConfigPath;
            if (File.Exists(path))
            {
                string record_path = File.ReadAllText(path);
                return record_path;
            }
            else
            {
                // Look in registry
                foreach (string subKeyName in AddinLicense.SearchPaths)
                {
                    try
                    {
                        // Try get current user value
                        using (RegistryKey userRoot = Registry.CurrentUser.OpenSubKey(subKeyName))
                        {
                            if (userRoot != null)
                            {
                                object b = userRoot.GetValue(StringTable.Lookup211());
                                if (b != null)
                                {
                                    // A value stored with a non-string kind makes "as string"
                                    // yield null, and that null is returned at once rather than
                                    // letting the loop try the next location.
                                    return b as string;
                                }
                            }
                        }

                        // Try get local machine value
                        using (RegistryKey machineRoot = Registry.LocalMachine.OpenSubKey(subKeyName))
                        {
                            if (machineRoot != null)
                            {
                                object b = machineRoot.GetValue(StringTable.Lookup211());
                                if (b != null)
                                {
                                    string path1 = b as string;
                                    // Copies a machine-wide value into the current-user keys, so
                                    // later calls find it in the current-user hive first.
                                    SetMasterRecordPath(path1);
                                    return path1;
                                }
                            }
                        }
                    }

                    // Continue loop if this one failed
                    catch (Exception) { }
                }

                // Returned when neither the file nor any registry key holds the value;
                // RequestNewLicence sends it as the user id in that case.
                return EmptyString;
            }
        }

        // Get pointer to main window
        public IntPtr GetRevitMainWindowHandle()
        {
            IntPtr p = System.IntPtr.Zero;
            // The Zero assignment is overwritten at once; the handle comes from the licence's
            // UI-controlled application.
            p = license.UiControlledApp.MainWindowHandle;
            return p;
        }



        // Check for pilot mode from local config file
        public bool DebugChecker1()
        {
            // The log file is read first; a lowercased content equal to either Lookup212 or
            // Lookup213 enables debug mode without touching the registry.
            string path = license.LogPath;
            if (File.Exists(path))
            {
                string x = File.ReadAllText(path).ToLower();
                if (x == StringTable.Lookup212() || x == StringTable.Lookup213())
                    return true;
            }

            // Look in registry
            var results = new List<bool>();
            // Each search path contributes at most one entry: its current-user Lookup214 value
            // parsed as an integer, where non-zero counts as on. Missing keys, unparseable values
            // and exceptions add nothing to the list.
            foreach (string subKeyName in AddinLicense.SearchPaths)
            {
                // Try get current user value
                try
                {
                    using (RegistryKey userRoot = Registry.CurrentUser.OpenSubKey(subKeyName))
                    {
                        if (userRoot != null)
                        {
                            object b = userRoot.GetValue(StringTable.Lookup214());
                            int b2;
                            if (b != null && int.TryParse(b.ToString(), out b2))
                            {
                                results.Add(b2 != 0);
                            }
                        }
                    }
                }

                // Continue loop if this one failed
                catch (Exception) { }
            }

            // Any single enabled path is enough; for example, values 0 under the first path and 1
            // under the second give [false, true] and return true.
            return results.Contains(true);
        }






        // Web

        // Licence request methods
        public bool RequestNewLicence(AddinLicense a, bool trial = false)
        {
            // Check if internet is connected
            if (!IsInternetConnected())
            {
                // Without connectivity no request is made and the caller gets false after the
                // dialog.
                TaskDialog.Show(StringTable.Lookup215(), StringTable.Lookup216());
                return false;
            }

            // Determine user ID
            string user_id = a.ActivationCode;
            // The activation code wins; only when it equals EmptyString is the master record path
            // sent as the user id instead.
            if (user_id == EmptyString)
            {
                user_id = GetMasterRecordPath();
            }

            // Make request
            string url = Uri.EscapeUriString(StringTable.Lookup217());
            var request_body = new JObject();
            request_body[StringTable.Lookup042()] = user_id;
            request_body[StringTable.Lookup044()] = AddinLicense.SettingsKey;
            // The body carries the chosen user id and the shared settings key, and is written as
            // JSON text by RequestWithRetries.
            ApiResponse response = RequestWithRetries(url, request_body);

            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                // Writes 0 under every search path and deletes the log file, so DebugChecker1
                // reads false afterwards, as long as those writes and the delete succeed.
                DebugChecker2(false); // Remove debug mode when VALID
                a.LicenseStatus = GardaTra.Components.LicCheckResult.Unknown; // Set to UNKNOWN so the status is read from master record
            }

            // Report failed request
            else if (response.ErrorMessage == ErrorContent)
            {
                // Uses the shared licence's ActivationCode in the report, not the user id chosen
                // above; trial selects which fixed reason string is sent.
                string str = trial ? StringTable.Lookup219() : StringTable.Lookup218();
                PostFailedRequest(license.ActivationCode, str);

                return false;
            }

            // Reached on OK and also on any non-OK response whose ErrorMessage differs from
            // ErrorContent, so those cases return true as well.
            return true;
        }

        // Make HTTP requests
        public ApiResponse RequestWithRetries(string url, dynamic body = null)
        {
            //  Expect, TLS
            System.Net.ServicePointManager.Expect100Continue = true;
            // ServicePointManager is process-wide, so these settings apply to every later HTTP
            // request made in the same process, not just this one.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // Defaults in case request fails
            string responseText = ErrorContent;
            // These defaults are what the caller receives if every attempt throws: ErrorContent as
            // the text with status 408.
            System.Net.HttpStatusCode httpResponseStatusCode = System.Net.HttpStatusCode.RequestTimeout;

            // Try up to three times
            int retries = 0;
            // The counter rises before each attempt, so the waits after failures are 1, 2 and 3
            // seconds; three failed attempts cost about 6 seconds of sleep on top of the request
            // time.
            while (retries < 3)
            {
                try
                {
                    retries += 1;

                    // A new request object is needed per attempt because an HttpWebRequest's body
                    // stream and response can only be used once.
                    var request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                    request.ContentType = StringTable.Lookup220();
                    request.Method = StringTable.Lookup221();
                    if (body != null)
                    {
                        using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                        {
                            // With a JObject body this writes its JSON text through ToString; a
                            // null body sends a POST-style request with no content.
                            streamWriter.Write(body);
                            streamWriter.Flush();
                        }
                    }

                    // HttpWebRequest.GetResponse throws WebException for error status codes, so
                    // such responses land in the catch below and are retried like network errors.
                    using (System.Net.HttpWebResponse httpResponse = request.GetResponse() as System.Net.HttpWebResponse)
                    {
                        httpResponseStatusCode = httpResponse.StatusCode;
                        StreamReader reader = new StreamReader(httpResponse.GetResponseStream());
                        responseText = reader.ReadToEnd();
                        return new ApiResponse(responseText, httpResponseStatusCode);
                    }
                }

                // Failed, wait before trying again
                catch (Exception)
                {
                    // The sleep also runs after the third failure, just before the loop ends.
                    System.Threading.Thread.Sleep(1000 * retries); // Longer each time
                }
            }

            // Failed
            return new ApiResponse(responseText, httpResponseStatusCode);
        }

        // Checks if computer is connected to internet
        public static bool IsInternetConnected()
        {
            // Tries four addresses in turn and reports online as soon as one can be opened; only
            // when all four throw does it return false. Opening the stream is enough, nothing is
            // read from it.
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    using (var stream = client.OpenRead(StringTable.Lookup223()))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                try
                {
                    using (var client = new System.Net.WebClient())
                    {
                        using (var stream = client.OpenRead(StringTable.Lookup224()))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    try
                    {
                        using (var client = new System.Net.WebClient())
                        {
                            using (var stream = client.OpenRead(StringTable.Lookup225()))
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        try
                        {
                            using (var client = new System.Net.WebClient())
                            {
                                using (var stream = client.OpenRead(StringTable.Lookup226()))
                                {
                                    return true;
                                }
                            }
                        }

                        // Offline
                        catch
                        {
                            return false;
                        }
                    }
                }
            }
        }


        // Debugging and experimental

        // Generic exception handler
        public void ShowUnknownException(Exception ex, string exception_description = "", bool showMessageBox = true)
        {
            // A Revit cancellation produces neither a message box nor a report.
            if (ex is Autodesk.Revit.Exceptions.OperationCanceledException)
                return;

            // Show message box
            if (showMessageBox)
            {
                string msg = StringTable.Lookup227();
                msg += StringTable.Lookup177();
                msg += StringTable.Lookup228();
                msg = msg + StringTable.Lookup177() + ex.Message;

                // The message box goes through the licence's Store, titled with Lookup015.
                license.Store.ShowMessageBox(StringTable.Lookup015(), msg, System.Windows.MessageBoxImage.Warning);
            }

            // Report through internet
            string settings_key = AddinLicense.SettingsKey;
            // The report is sent even when showMessageBox is false, so callers can log silently.
            string lic_status = license.LicenseStatus.ToString();
            var request_body = new JObject();

            // Basic parameters
            request_body[StringTable.Lookup042()] = license.ActivationCode;
            request_body[StringTable.Lookup044()] = settings_key;
            request_body[StringTable.Lookup229()] = exception_description;
            request_body[StringTable.Lookup230()] = lic_status;
            request_body[StringTable.Lookup231()] = ex.StackTrace;

            // Error message
            string exception_message = ex.GetType().FullName + StringTable.Lookup232() + ex.Message;
            // Flatten unwraps nested AggregateExceptions so every leaf inner exception adds its
            // message; for example, an aggregate holding another aggregate of two exceptions
            // appends two messages. Other exceptions add at most their direct InnerException, as
            // its full ToString text.
            if (ex is AggregateException aex)
            {
                exception_message += StringTable.Lookup233();
                foreach (var e in aex.Flatten().InnerExceptions)
                {
                    exception_message = exception_message + StringTable.Lookup234() + e.Message;
                }
            }
            else if (ex.InnerException != null)
                exception_message = exception_message + StringTable.Lookup235() + ex.InnerException?.ToString();
            request_body[StringTable.Lookup236()] = exception_message;

            // Post to API
            string url = Uri.EscapeUriString(StringTable.Lookup237());
            // The response is ignored; the call still blocks through any retries before returning.
            ApiResponse response = RequestWithRetries(url, request_body);
        }

        // Report a failed request
        public void PostFailedRequest(string email, string reason)
        {
            // Callers pass the licence's activation code in the email slot. The result is not
            // checked, so a failing report does not trigger another report.
            string url = Uri.EscapeUriString(StringTable.Lookup238());
            var request_body = new JObject();

            request_body[StringTable.Lookup042()] = email;
            request_body[StringTable.Lookup239()] = reason;
            request_body[StringTable.Lookup236()] = StringTable.Lookup240();

            ApiResponse response = RequestWithRetries(url, request_body);
        }

        // Store master record path in registry and remove old config file
        public void SetMasterRecordPath(string path)
        {
            // For every search path the current-user key is opened or created writable. An
            // existing value of another kind is deleted first so it can be rewritten as a string.
            string valueName = StringTable.Lookup211();
            foreach (string subKeyName in AddinLicense.SearchPaths)
            {
                using (RegistryKey userRoot = Registry.CurrentUser.CreateSubKey(subKeyName))
                {
                    try
                    {
                        // GetValueKind throws when the value does not exist yet, which the empty
                        // catch turns into a plain write.
                        RegistryValueKind kind = userRoot.GetValueKind(valueName);
                        if (kind != RegistryValueKind.String)
                        {
                            userRoot.DeleteValue(valueName, false);
                        }
                    }

                    // Value does not exist yet
                    catch (Exception) { }

                    // Unlike the kind check, a failure here or in CreateSubKey is not caught and
                    // leaves the method before the config file is removed.
                    userRoot.SetValue(valueName, path, RegistryValueKind.String);
                }
            }

            // Delete old text file
            string configPath = license.ConfigPath;
            // Deleting the file matters because GetMasterRecordPath prefers the file over the
            // registry; once it is gone the value just written becomes the one read.
            if (File.Exists(configPath))
            {
                try
                {
                    File.Delete(configPath);
                }

                // Continue silently on failure
                catch (Exception) { }
            }
        }

        // Store master record path in registry
        public void WriteMasterRecordPathToRegistry(string path)
        {
            // Same registry writes as SetMasterRecordPath but the config file is kept, so if it
            // exists GetMasterRecordPath still returns the file's content.
            string valueName = StringTable.Lookup211();
            foreach (string subKeyName in AddinLicense.SearchPaths)
            {
                using (RegistryKey userRoot = Registry.CurrentUser.CreateSubKey(subKeyName))
                {
                    try
                    {
                        RegistryValueKind kind = userRoot.GetValueKind(valueName);
                        if (kind != RegistryValueKind.String)
                        {
                            userRoot.DeleteValue(valueName, false);
                        }
                    }

                    // Value does not exist yet
                    catch (Exception) { }

                    userRoot.SetValue(valueName, path, RegistryValueKind.String);
                }
            }
        }

        // Set debug mode in registry and remove legacy config file
        public void DebugChecker2(bool enable)
        {
            // Writes the same Lookup214 value that DebugChecker1 reads, as DWord 1 or 0, under
            // every search path. A failure on one path does not stop the others.
            foreach (string subKeyName in AddinLicense.SearchPaths)
            {
                try
                {
                    using (RegistryKey userRoot = Registry.CurrentUser.CreateSubKey(subKeyName))
                    {
                        userRoot.SetValue(StringTable.Lookup214(), enable ? 1 : 0, RegistryValueKind.DWord);
                    }
                }

                // Catch error if failed
                catch (Exception) { }
            }

            // Delete old text file
            string path = license.LogPath;
            // The log file is removed in both directions, so after enabling, the registry alone
            // decides what DebugChecker1 returns.
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }

                // Continue silently on failure
                catch (Exception) { }
            }
        }

        // Get domain
        public string GetDomain()
        {
            // Starts from Lookup106, replaced by the Active Directory computer domain when that
            // lookup works. Otherwise it falls back to the WMI object named from Lookup241 and the
            // machine name, and then to the user's domain name when property Lookup242 is null.
            string domain = StringTable.Lookup106();

            try
            {
                domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
            }

            // Try another method
            catch (Exception)
            {
                // Exceptions from this fallback are not caught and reach the caller.
                var networkObject = new System.Management.ManagementObject(string.Format(StringTable.Lookup241(), Environment.MachineName));
                var propertyValue = networkObject[StringTable.Lookup242()];
                if (propertyValue == null)
                {
                    domain = Environment.UserDomainName;
                }
                else
                {
                    domain = propertyValue.ToString();
                }
            }

            return domain;
        }

        // Encode base64
        public string EncodeBase64(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            // Produces URL-safe Base64 with padding removed; for example "ab" gives "YWI=" and is
            // returned as "YWI".
            return Convert.ToBase64String(bytes).TrimEnd(Base64Padding).Replace('+', '-').Replace('/', '_');
        }

        // Decode base64
        public string DecodeBase64(string text)
        {
            // Reverses the character swaps of EncodeBase64 before decoding.
            string encoded = text.Replace('_', '/').Replace('-', '+');
            // The suffix depends on the length remainder: 2 adds Lookup243, 3 adds Lookup244, and
            // 0 or 1 adds nothing. Input that is still not valid Base64 makes FromBase64String
            // throw FormatException.
            switch (text.Length % 4)
            {
                case 2:
                    encoded += StringTable.Lookup243();
                    break;
                case 3:
                    encoded += StringTable.Lookup244();
                    break;
            }

            byte[] bytes = Convert.FromBase64String(encoded);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }

        // Company: Licence is new request
        public bool RequestCompanyLicence(bool invoiceContact, string email, string companyName, string companyDomain, int licenceCount)
        {
            // Check if internet is connected
            if (!IsInternetConnected())
            {
                // Unlike the personal and device requests, this one stops here when offline.
                TaskDialog.Show(StringTable.Lookup245(), StringTable.Lookup040());
                return false;
            }

            // Make request
            string url = Uri.EscapeUriString(StringTable.Lookup246());
            var request_body = new JObject();
            request_body[StringTable.Lookup042()] = email;
            request_body[StringTable.Lookup054()] = companyName;
            request_body[StringTable.Lookup247()] = invoiceContact.ToString();
            // The domain is sent URL-safe Base64 encoded, the flag as "True" or "False", and the
            // count as a decimal string.
            request_body[StringTable.Lookup055()] = EncodeBase64(companyDomain);
            request_body[StringTable.Lookup248()] = licenceCount.ToString();
            request_body[StringTable.Lookup044()] = AddinLicense.SettingsKey;

            ApiResponse response = RequestWithRetries(url, request_body);

            // Display method-specific exception
            if (response.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Status checks run before the ErrorContent check, so a 404 or 500 shows its own
                // message and is not reported through PostFailedRequest.
                System.Windows.MessageBox.Show(StringTable.Lookup068());
                return false;
            }

            // Display server error
            else if (response.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup069());
                return false;
            }

            // Report failed request
            else if (response.ErrorMessage == ErrorContent)
            {
                PostFailedRequest(license.ActivationCode, StringTable.Lookup249());
                return false;
            }

            // Success
            else
            {
                // Any other response counts as success here. The email becomes the activation code
                // and debug mode is switched on, so the next Setup sees it through DebugChecker1
                // and requests a licence using this email as the user id.
                license.ActivationCode = email;
                DebugChecker2(true);

                return true;
            }
        }

        // Get latest version ID
        public string GetLatestVersion(Version currentVersion)
        {
            // Check if internet is connected
            if (!IsInternetConnected())
                return null;

            // Returns null when offline, when the response text does not match the Lookup251
            // pattern, or when the server version is not newer than currentVersion.
            string url = Uri.EscapeUriString(StringTable.Lookup250());

            var request_body = new JObject();
            request_body[StringTable.Lookup097()] = license.ProductName;

            ApiResponse response = RequestWithRetries(url, request_body);
            // The version is read from the text kept in ErrorMessage; after a total failure that
            // is ErrorContent, which must then fail the pattern for null to be returned.
            string latest_version_str = response.ErrorMessage;
            var regex = new Regex(StringTable.Lookup251());
            if (!regex.IsMatch(latest_version_str))
                return null;

            latest_version_str = latest_version_str.Replace(StringTable.Lookup252(), StringTable.Lookup106());
            // After Lookup252 is replaced with Lookup106 the text must parse as a Version,
            // otherwise the constructor throws.
            Version latest_version = new Version(latest_version_str);
            if (latest_version > currentVersion)
                return latest_version.ToString();

            return null;
        }


        // Personal: Licence is new request
        public bool RequestPersonalLicence(string email, int licenceCount, string userId)
        {
            // Check if internet is connected
            if (!IsInternetConnected())
            {
                // The dialog is shown but execution continues, so the request below is still
                // attempted while offline.
                TaskDialog.Show(StringTable.Lookup039(), StringTable.Lookup040());
            }

            // Make request
            string url = Uri.EscapeUriString(StringTable.Lookup246());
            var request_body = new JObject();
            request_body[StringTable.Lookup042()] = email;
            // Fixed values Lookup061 and Lookup253 go in the company and invoice fields in place
            // of the caller-supplied ones of the company request.
            request_body[StringTable.Lookup054()] = StringTable.Lookup061();
            request_body[StringTable.Lookup247()] = StringTable.Lookup253();
            request_body[StringTable.Lookup248()] = licenceCount.ToString();
            request_body[StringTable.Lookup254()] = EncodeBase64(userId);
            request_body[StringTable.Lookup044()] = AddinLicense.SettingsKey;

            ApiResponse response = RequestWithRetries(url, request_body);

            // Success
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }

            // Display method-specific exception
            if (response.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup068());
            }

            // Display server error
            else if (response.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup069());
            }

            // Report failed request
            else if (response.ErrorMessage == ErrorContent)
            {
                PostFailedRequest(license.ActivationCode, StringTable.Lookup255());
            }

            // Every non-OK outcome returns false, whether or not a message was shown or a report
            // posted.
            return false;
        }

        // Licence request with machine details
        public bool RequestDeviceLicence(string email, int licenceCount, string userId, string userDomain, string userIpv4, string userOs, string userMacAddress)
        {
            // Check if internet is connected
            if (!IsInternetConnected())
            {
                // As in the personal request, execution continues to the request after this
                // dialog.
                TaskDialog.Show(StringTable.Lookup039(), StringTable.Lookup040());
            }

            // Make request
            string url = Uri.EscapeUriString(StringTable.Lookup246());
            var request_body = new JObject();
            request_body[StringTable.Lookup042()] = email;
            request_body[StringTable.Lookup054()] = StringTable.Lookup057();
            request_body[StringTable.Lookup247()] = StringTable.Lookup253();
            request_body[StringTable.Lookup248()] = licenceCount.ToString();
            // Each machine detail is URL-safe Base64 encoded with EncodeBase64 before sending.
            request_body[StringTable.Lookup256()] = EncodeBase64(userId);
            request_body[StringTable.Lookup257()] = EncodeBase64(userDomain);
            request_body[StringTable.Lookup258()] = EncodeBase64(userIpv4);
            request_body[StringTable.Lookup259()] = EncodeBase64(userOs);
            request_body[StringTable.Lookup260()] = EncodeBase64(userMacAddress);
            request_body[StringTable.Lookup044()] = AddinLicense.SettingsKey;

            ApiResponse response = RequestWithRetries(url, request_body);

            // Success
            if (response.HttpStatusCode == System.Net.HttpStatusCode.OK)
            {
                return true;
            }

            // Display method-specific exception
            if (response.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup068());
            }

            // Display server error
            else if (response.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                System.Windows.MessageBox.Show(StringTable.Lookup069());
            }

            // Report failed request
            else if (response.ErrorMessage == ErrorContent)
            {
                PostFailedRequest(license.ActivationCode, StringTable.Lookup261());
            }

            return false;
        }

        // Silent debug mode
        public void SilentDebug(string info)
        {
            // AppendAllText creates the file if needed; unlike SilentDebug1, a write failure is
            // not caught here.
            System.IO.File.AppendAllText(license.LicenseFilePath, info + Environment.NewLine);
        }






        // Helper methods

        // Get name of current method
        public string GetCurrentMethod()
        {
            var st = new System.Diagnostics.StackTrace();
            // Frame 0 is this method itself, so frame 1 is the method that called it.
            var sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }

        // Replace illegal characters in path
        public static string ReplaceIllegalPath(string s)
        {
            string invalidChars = InvalidPathChars;
            foreach (var c in invalidChars)
            {
                // Each character that is invalid in a file name or a path is replaced by
                // Lookup002; characters listed in both sets are simply replaced on the first pass.
                s = s.Replace(c.ToString(), StringTable.Lookup002());
            }
            return s;
        }

        // Get number of user objects used by current process
        public static int GetGuiResourceCount()
        {
            using (var p = System.Diagnostics.Process.GetCurrentProcess())
            {
                // The Process object is disposed after the count is read.
                return GetGuiResources(p.Handle, 1);
            }
        }

        // Intersection of n lists
        public static List<string> GetIntersectionOfNLists(List<List<string>> worksetss)
        {
            // Starts from the first list and intersects each later one, keeping the first list's
            // order. For example [[a,b,c],[b,c,d],[c,b]] gives [b,c]; an empty outer list gives an
            // empty list, and a single list comes back as that same instance, duplicates included.
            List<string> matches = worksetss.FirstOrDefault();
            if (matches == null)
                return new List<string>();

            for (int i = 1; i < worksetss.Count; i++)
                matches = matches.Intersect(worksetss[i]).ToList();

            return matches;
        }

        // Convert mm to internal units
        public static double mmToFeet(double mm)
        {
            // Uses the DisplayUnitType overload, which fixes which Revit API versions this
            // compiles against.
            return UnitUtils.ConvertToInternalUnits(mm, DisplayUnitType.DUT_MILLIMETERS);
        }

        // Convert internal units to mm
        public static double feetTomm(double d)
        {
            return UnitUtils.ConvertFromInternalUnits(d, DisplayUnitType.DUT_MILLIMETERS);
        }

        // Detect autocad import
        public static bool DetectAutocadImport(string name)
        {
            // The name is split on every single character of Lookup262, blank pieces are dropped,
            // and at least two pieces must remain; only the last piece is tested against the
            // Lookup263 pattern.
            string nameWithOutExtension = Path.GetFileNameWithoutExtension(name);
            if (nameWithOutExtension.Contains(StringTable.Lookup262()))
            {
                var nameSplit = nameWithOutExtension.Split(StringTable.Lookup262().ToCharArray()).ToList();
                var nameSplitWithoutBlank = nameSplit.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();

                if (nameSplitWithoutBlank.Count > 1)
                {
                    string lastname = nameSplitWithoutBlank[nameSplitWithoutBlank.Count - 1];
                    if (Regex.Match(lastname, StringTable.Lookup263()).Success)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Process pending dispatcher operations
        public static void WaitForUIThreadToFinish()
        {
            // Queues ExitFrame at Background priority and pumps a nested frame, so pending work of
            // higher priority on this thread runs before the frame ends and this call returns.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        // Stop dispatcher frame
        public static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }

        // Get assembly configuration attribute
        public static string GetAssemblyConfig(Assembly assembly)
        {
            // The assembly must carry AssemblyConfigurationAttribute; without it the cast yields
            // null and the next line throws NullReferenceException.
            var attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyConfigurationAttribute));

            // Extract text
            return (attribute as AssemblyConfigurationAttribute).Configuration.Trim();
        }

        // Reformat string with space before and capitals
        public static string ReformatStr(string str)
        {
            if (str == null)
                return null;

            // Each Lookup264 match keeps its first character, inserts Lookup002, then lowercases
            // its second character; matches must be at least two characters long or m.Value[1]
            // throws. The result is then title-cased with the fixed culture below.
            var regexString = Regex.Replace(str, StringTable.Lookup264(), m => m.Value[0].ToString() + StringTable.Lookup002() + char.ToLower(m.Value[1]).ToString());

            return TitleTextInfo.ToTitleCase(regexString);
        }

        // Convert list of objects to datatable
        public static DataTable ToDataTable<T>(List<T> items)
        {
            // Columns are added by name only, so every column is of type string and each property
            // value is stored converted to text. One row is added per item, in list order, and the
            // result is never null.
            DataTable dataTable = new DataTable(typeof(T).Name);

            //Get all the properties
            PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in Props)
            {
                dataTable.Columns.Add(prop.Name);
            }
            foreach (T item in items)
            {
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    values[i] = Props[i].GetValue(item, null);
                }

                dataTable.Rows.Add(values);
            }
            return dataTable;
        }

        // Export object from collection source to excel
        public static void ExportToExcelFromCollection<T>(System.Windows.Controls.DataGrid dataGrid, string filepath)
        {
            // Export to table
            var view = dataGrid.ItemsSource as System.ComponentModel.ICollectionView;
            // ItemsSource must be an ICollectionView; enumerating the view yields items in its
            // current sort and filter, and any item that is not a T throws InvalidCastException.
            List<T> all = new List<T>();
            foreach (T item in view)
            {
                all.Add(item);
            }

            DataTable dataTable = ToDataTable(all);
            if (dataTable == null)
                return;

            // Export table to Excel
            using (ClosedXML.Excel.IXLWorkbook wb = new ClosedXML.Excel.XLWorkbook())
            {
                ClosedXML.Excel.IXLWorksheet worksheet = wb.AddWorksheet(StringTable.Lookup265());
                // The table is placed on a new sheet named Lookup265 starting at cell Lookup266,
                // and the workbook overwrites filepath.
                worksheet.Cell(StringTable.Lookup266()).InsertTable(dataTable);
                wb.SaveAs(filepath);
            }
        }

        /// <summary>
        /// Prefers the loaded link document's title; for an unloaded link from a local path it uses
        /// the file name from the user-visible path; any other case, or a missing type or
        /// reference, falls back to the instance name.
        /// </summary>
        public static string GetRevitLinkTypeName(RevitLinkInstance instance)
        {
            if (instance == null)
                return null;

            // Default name
            string defaultName = instance?.Name;

            // Get element type
            Element elementType = instance.Document.GetElement(instance.GetTypeId());
            if (elementType == null)
                return defaultName;

            RevitLinkType revitLinkType = elementType as RevitLinkType;
            if (revitLinkType == null)
                return defaultName;

            if (revitLinkType.GetLinkedFileStatus() == LinkedFileStatus.Loaded)
                return instance?.GetLinkDocument()?.Title;

            if (revitLinkType.IsFromLocalPath())
            {
                var extFileRef = revitLinkType.GetExternalFileReference();
                if (extFileRef == null)
                    return defaultName;

                var path = extFileRef.GetPath();
                if (path == null)
                    return defaultName;

                var substr = ModelPathUtils.ConvertModelPathToUserVisiblePath(path);
                if (substr == null)
                    return defaultName;

                return Path.GetFileNameWithoutExtension(substr);
            }
            return defaultName;
        }

        // Check if parameter is of a measurable type
        public static bool CheckIfStorageType(Parameter p)
        {
            // Returns true only for the six parameter types in MeasurableParameterTypes; a
            // parameter without a definition counts as not measurable.
            var def = p.Definition;
            if (def == null)
                return false;

            return MeasurableParameterTypes.Contains(def.ParameterType);
        }

        // Get parameter value as string
        public static string GetParameterValueAsString(Parameter p, Parameter unit = null)
        {
            // When unit is omitted the parameter supplies its own units. A measurable double is
            // converted with unit's unit type and rounded to two decimals, for example 1 ft shown
            // in millimetres gives "304.8". A measurable double whose unit parameter is not
            // measurable uses AsValueString, other doubles give the raw internal value, and
            // ElementId or None storage returns null.
            if (p == null)
                return null;

            if (unit == null)
                unit = p;

            // Get as string value
            string value = null;
            switch (p.StorageType)
            {
                case StorageType.Integer:
                    value = p.AsInteger().ToString();
                    break;
                case StorageType.Double:
                    if (CheckIfStorageType(p))
                    {
                        if (CheckIfStorageType(unit))
                        {
                            value = Math.Round(UnitUtils.ConvertFromInternalUnits(p.AsDouble(), unit.GetUnitTypeId()), 2).ToString();
                        }
                        else
                        {
                            value = p.AsValueString();
                        }
                    }
                    else
                        value = p.AsDouble().ToString();
                    break;
                case StorageType.String:
                    value = p.AsString();
                    break;
            }
            return value;
        }

        // Set parameter value from string
        public static bool SetParameterValueFromString(Parameter p, string str)
        {
            // Integers and doubles are parsed with the current culture, and a parse failure
            // returns false without changing the parameter. Measurable doubles are read in the
            // parameter's display units and converted to internal units first; ElementId storage
            // is never set.
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.Set(str);
                case StorageType.Integer:
                    if (int.TryParse(str, out int i))
                    {
                        return p.Set(i);
                    }
                    break;
                case StorageType.Double:
                    if (double.TryParse(str, out double d))
                    {
                        if (CheckIfStorageType(p))
                        {
                            d = UnitUtils.ConvertToInternalUnits(d, p.GetUnitTypeId());
                        }
                        return p.Set(d);
                    }
                    break;
                case StorageType.ElementId:
                default:
                    return false;
            }
            return false;
        }

        // Silent debug mode
        public static void SilentDebug1(string comment = "", [CallerMemberName] string memberName = "Caller", [CallerFilePath] string sourceFilePath = "File", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The CallerMemberName, CallerFilePath and CallerLineNumber attributes fill in the
            // calling member, source file and line when the caller omits them; the five values are
            // placed by the Lookup268 format.
            string timestamp = DateTime.Now.ToString(StringTable.Lookup267());
            string s = string.Format(StringTable.Lookup268(), timestamp, memberName, sourceFilePath, sourceLineNumber, comment);
            try
            {
                // Uses the static licence, so a LicenseManager must have been constructed first;
                // I/O failures are swallowed so logging never interrupts the caller.
                System.IO.File.AppendAllText(license.DocumentsPath, s + Environment.NewLine);
            }

            // Continue on failure
            catch (Exception) { }
        }

        // Remove silent debug mode
        public static void RemoveSilentDebug()
        {
            // Deletes the same file that SilentDebug1 appends to, ignoring delete failures.
            if (File.Exists(license.DocumentsPath))
            {
                try
                {
                    File.Delete(license.DocumentsPath);
                }

                // Continue on failure
                catch (Exception) { }
            }
        }

        // Return cleaner number
        public static string GetCleanerNumber(string s)
        {
            s = Regex.Replace(s, StringTable.Lookup203(), StringTable.Lookup106());

            var numberCharacters = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                // Keeps digits and every character from 'A' to 'z', a range that also includes [ \
                // ] ^ _ and the backtick; for example "a_1-" becomes "a_1".
                if (s[i] >= '0' && s[i] <= '9' || s[i] >= 'A' && s[i] <= 'z')
                {
                    numberCharacters.Append(s[i]);
                }
            }

            return numberCharacters.ToString();
        }

        // Get DLL directory
        public static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI, so the path is unescaped to turn sequences such as %20 back
            // into spaces before the folder is taken.
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }

        // Seperate uppercases
        public static string UpperCamelCaseToES(string variableName, bool toLower)
        {
            // Null, empty or whitespace input gives an empty string. The toLower argument does not
            // affect the result.
            if (string.IsNullOrWhiteSpace(variableName))
                return string.Empty;

            var builder = new StringBuilder(variableName.Length * 2);
            builder.Append(variableName[0]);

            for (int i = 1; i < variableName.Length; i++)
            {
                // A space is inserted only where an uppercase letter follows a character that is
                // neither a space nor uppercase, so "HelloWorldABC" becomes "Hello World ABC" and
                // acronyms stay together.
                if (char.IsUpper(variableName[i])) if ((variableName[i - 1] != ' ') && !char.IsUpper(variableName[i - 1])) builder.Append(' ');
                builder.Append(variableName[i]);
            }
            return builder.ToString();
        }

        // Get unique ID
        public static string GetUniqueId(FamilySymbol fs)
        {
            // get_Parameter returns null when the symbol lacks this parameter, and the call then
            // throws.
            string value = fs.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM).AsString();
            return fs.FamilyName + StringTable.Lookup232() + value;
        }

        // Get properties of type
        public static PropertyInfo[] GetPropertyInfosOfType(Type type)
        {
            // A null type gives null rather than an empty array.
            return type?.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        // Get values from start to stop by step, ending with stop
        public static IEnumerable<double> Range(double start, double stop, double step)
        {
            // Step must be positive: zero never ends and a negative step with start <= stop never
            // ends either. For start 0, stop 1, step 0.4 it yields 0, 0.4, 0.8 and then 1.
            double d;
            for (d = start; d <= stop; d += step)
                yield return d;

            // Stop is added unless the loop ended exactly one step past it; with step 0.5 the loop
            // yields 0, 0.5, 1 and d becomes 1.5, so 1 is not repeated. The comparison is exact,
            // so rounding in the sum can change whether stop is added.
            if (d != stop + step)
                yield return stop;
        }

        // Get time stamp string
        public static string GetTimestampString()
        {
            // Starts with a newline, then the time in the Lookup269 format, then Lookup270.
            return Environment.NewLine + DateTime.Now.ToString(StringTable.Lookup269()) + StringTable.Lookup270();
        }

        // Get project location
        public static XYZ GetProjectLocationPoint(BasePoint originalLocationPoint)
        {
            // Reads the base point's east-west, north-south and elevation values in internal units
            // as X, Y and Z.
            var originalLocationPointX = originalLocationPoint.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM).AsDouble();
            var originalLocationPointY = originalLocationPoint.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM).AsDouble();
            var originalLocationPointZ = originalLocationPoint.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM).AsDouble();

            return new XYZ(originalLocationPointX, originalLocationPointY, originalLocationPointZ);
        }

        // Compare 2 lists
        public static bool CompareLists<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            // A subset test, not equality: true when every element of list2 occurs in list1,
            // ignoring order and duplicates. For example list1 [a,b,c] and list2 [b] give true,
            // but swapped they give false.
            return !list2.Except(list1).Any();
        }

        // Split list into lists
        public static List<List<T>> SplitListByIndices<T>(List<T> orig, List<int> indices)
        {
            int previous = 0;
            // Appends to the caller's list, so indices grows by one on each call.
            indices.Add(orig.Count);

            var results = new List<List<T>>();
            foreach (int checkpoint in indices)
            {
                // The element at each index is dropped because the next slice starts one past it.
                // For example orig [a,b,c,d,e] with indices [1,3] gives [a], [c], [e]; indices
                // must be ascending or Take gets a negative count and yields an empty slice.
                var newList = orig.Skip(previous).Take(checkpoint - previous).ToList();
                results.Add(newList);
                previous = checkpoint + 1;
            }

            return results;
        }

        // Get forge title
        public static string GetForgeFileTitle(Document doc)
        {
            // An unsaved document has an empty PathName, so its Title is used instead.
            string title = doc.PathName;
            if (title == null || title.Length == 0)
            {
                title = doc.Title;
            }

            return title;
        }

        // Create region
        public static FilledRegion CreateFilledRegion(Document doc, CurveLoop curveLoop, bool commit = false)
        {
            // Region type
            var patternId = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement))
                    .Cast<FillPatternElement>()
                    .Where(pattern => !pattern.GetFillPattern().IsSolidFill).First().Id;

            // Takes the first non-solid fill pattern in collector order and the first region type
            // that uses it as foreground; First throws InvalidOperationException when either is
            // missing.
            var regionType = new FilteredElementCollector(doc).OfClass(typeof(FilledRegionType))
                    .Cast<FilledRegionType>()
                    .Where(type => type.ForegroundPatternId == patternId).First();

            // Make filled region
            FilledRegion region = null;
            // With commit false the caller must already have an open transaction, because Revit
            // rejects model changes made outside one.
            if (commit)
            {
                using (var t = new Transaction(doc, StringTable.Lookup271()))
                {
                    t.Start();
                    region = FilledRegion.Create(doc, regionType.Id, doc.ActiveView.Id, new List<CurveLoop> { curveLoop });
                    t.Commit();
                }
            }
            else
            {
                region = FilledRegion.Create(doc, regionType.Id, doc.ActiveView.Id, new List<CurveLoop> { curveLoop });
            }

            return region;
        }

        // Create detail curve
        public static DetailCurve CreateDetailCurve(Document doc, Curve c, bool commit)
        {
            if (c == null)
                return null;

            // Only the tangent at the middle of the curve is checked; a curve whose midpoint
            // direction has a Z part above 1e-5 is not created and null is returned.
            var direction = c.ComputeDerivatives(0.5, true).BasisX.Normalize();
            if (Math.Abs(direction.Z) > 1e-5)
            {
                return null;
            }
            else
            {
                if (commit)
                {
                    using (var t = new Transaction(doc, StringTable.Lookup272()))
                    {
                        t.Start();
                        DetailCurve dc = doc.Create.NewDetailCurve(doc.ActiveView, c);
                        t.Commit();
                        return dc;
                    }
                }
                else
                {
                    DetailCurve dc = doc.Create.NewDetailCurve(doc.ActiveView, c);
                    return dc;
                }
            }
        }

        // Create detail curves
        public static void CreateDetailCurves(Document doc, List<Curve> curves, bool commit)
        {
            // planeZ is never used; a view without a sketch plane gives null.
            double? planeZ = doc.ActiveView.SketchPlane?.GetPlane().Origin.Z;
            // Curves failing the same midpoint-tangent test as CreateDetailCurve are skipped
            // without notice, and the rest are created in a single call in the active view.
            var curveArray = new CurveArray();
            foreach (var c in curves)
            {
                var direction = c.ComputeDerivatives(0.5, true).BasisX.Normalize();
                if (Math.Abs(direction.Z) > 1e-5)
                {
                    continue;
                }

                curveArray.Append(c);
            }

            if (commit)
            {
                using (var t = new Transaction(doc, StringTable.Lookup273()))
                {
                    t.Start();
                    var dces = doc.Create.NewDetailCurveArray(doc.ActiveView, curveArray);
                    t.Commit();
                }
            }
            else
            {
                var dces = doc.Create.NewDetailCurveArray(doc.ActiveView, curveArray);
            }
        }

        // Update dictionaries
        private static void UpdateDictionary<TKey, TItem>(IDictionary<TKey, System.Collections.Generic.List<TItem>> output, TKey mech, System.Collections.Generic.List<TItem> classified)
        {
            // A new key stores the caller's list itself, so later AddRange calls for that key also
            // change that caller's list.
            if (output.ContainsKey(mech))
            {
                output[mech].AddRange(classified);
            }
            else
            {
                output[mech] = classified;
            }
        }

        // Check if parameter is writable
        public static bool IsWritable(Parameter p)
        {
            return p != null && !p.IsReadOnly;
        }

        // Copy property values
        public static void UpdatePropertyValues(object source, object target)
        {
            // Copies each readable public property of source onto a target property with the same
            // name when it is writable, has a non-private setter and accepts the source type.
            // Internal and protected setters are still used; null source or target does nothing.
            if (source == null || target == null)
                return;

            var targetType = target.GetType();
            var sourceType = source.GetType();

            foreach (PropertyInfo sourceProperty in sourceType.GetProperties())
            {
                if (!sourceProperty.CanRead)
                    continue;

                PropertyInfo targetProperty = targetType.GetProperty(sourceProperty.Name);
                if (targetProperty == null)
                    continue;

                if (!targetProperty.CanWrite)
                    continue;

                MethodInfo mi = targetProperty.GetSetMethod(true);
                if (mi != null && mi.IsPrivate)
                    continue;

                if (!targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                    continue;

                targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
            }
        }

        // Angle between xyzs
        public static double AngleBetweenXyzs(XYZ firstXyz, XYZ secondXyz)
        {
            // The absolute dot product folds opposite directions together, so the result lies
            // between 0 and pi/2; for example (1,0,0) and (-1,0,0) give 0. A zero-length vector
            // divides by zero and gives NaN.
            return Math.Acos(Math.Abs(firstXyz.DotProduct(secondXyz)) / (firstXyz.GetLength() * secondXyz.GetLength()));
        }

        // Check registry for boolean value
        public static bool CheckRegistryBoolean(string keyName)
        {
            // Reads only the first search path of the current user; a missing key, a non-integer
            // value or any exception gives false, and non-zero integers give true.
            string subKeyName = AddinLicense.SearchPaths.First();
            try
            {
                using (RegistryKey userRoot = Registry.CurrentUser.OpenSubKey(subKeyName))
                {
                    if (userRoot != null)
                    {
                        object b = userRoot.GetValue(keyName);
                        int b2;
                        if (b != null && int.TryParse(b.ToString(), out b2))
                        {
                            return b2 != 0;
                        }
                    }
                }
            }

            // Continue if this failed
            catch (Exception) { }

            return false;
        }

        // Set registry for boolean value
        public static void SetRegistryBoolean(bool toggle, List<string> keyNames)
        {
            // Uses the same first search path as CheckRegistryBoolean and writes true as 1 and
            // false as 0.
            string subKeyName = AddinLicense.SearchPaths.First();
            try
            {
                // This key is opened writable and disposed at the end. Only value names that
                // already exist under the key are changed. Names in keyNames that are not present
                // are not created.
                using RegistryKey userRoot = Registry.CurrentUser.OpenSubKey(subKeyName, true);
                if (userRoot != null)
                {
                    var valueNames = userRoot.GetValueNames();
                    foreach (var valueName in valueNames)
                    {
                        if (keyNames.Contains(valueName))
                            userRoot.SetValue(valueName, Convert.ToInt32(toggle), RegistryValueKind.DWord);
                    }
                }
            }

            // Continue if this failed
            catch (Exception) { }
        }

        /// <summary>
        /// Public and mutable; ErrorContent is the text RequestWithRetries reports after a total
        /// failure, and callers detect that case by comparing ErrorMessage with it by value.
        /// </summary>
        public static string EmptyString = StringTable.Lookup274();
        public static string ErrorContent = StringTable.Lookup275();

        /// <summary>
        /// Trimmed from Base64 output by EncodeBase64.
        /// </summary>
        private static readonly char[] Base64Padding = new char[] { '=' };
        /// <summary>
        /// Combines invalid file name and path characters for ReplaceIllegalPath.
        /// </summary>
        private static string InvalidPathChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
        /// <summary>
        /// Built with useUserOverride false, so the user's regional settings do not change how
        /// ReformatStr title-cases text.
        /// </summary>
        private static System.Globalization.TextInfo TitleTextInfo = new System.Globalization.CultureInfo(StringTable.Lookup276(), false).TextInfo;
        /// <summary>
        /// The parameter types that CheckIfStorageType treats as measurable, which decides unit
        /// conversion in the parameter get and set helpers.
        /// </summary>
        private static List<ParameterType> MeasurableParameterTypes = new List<ParameterType>() { ParameterType.Integer, ParameterType.Number, ParameterType.Length, ParameterType.Area, ParameterType.Volume, ParameterType.Angle };
    }
}
