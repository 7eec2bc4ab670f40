/*
 * Works out the add-in's licence state by calling a remote licence service through LicenseManager
 * and turning its replies into LicCheckResult values. The constructor must run first, because it
 * fills the static Settings and Service fields that CheckLicense and MatchesHardware read, and
 * these are shared by every instance. With no stored control ID, CheckLicense sends a first-use
 * request with the product, device and machine, and maps the reply text. With a stored ID, it
 * posts that ID and the stamp, then checks known error markers or parses a JSON licence and checks
 * seats, domain or hardware before saving the licence. MatchesHardware compares the stored MAC
 * addresses with the machine's current ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using GardaTra.Components;
using Licensing;
using App.Registry;
using Resources;

namespace App.WpfUtilities
{
    /// <summary>
    /// Class for checking if the add-in is licenced
    /// </summary>
    public class LicenseChecker
    {
        /// <summary>
        /// The add-in licence settings
        /// </summary>
        public static AddinLicense Settings;

        /// <summary>
        /// The licence service
        /// </summary>
        public static LicenseManager Service;

        /// <summary>
        /// Construcotr of the licence checker
        /// </summary>
        /// <param name="internalValue"></param>
        /// <param name="generalSettingsClass"></param>
        public LicenseChecker(AddinLicense internalValue, LicenseManager generalSettingsClass)
        {
            // These are static fields, so building a second checker replaces Settings and Service
            // for every existing instance too.
            Settings = internalValue;
            Service = generalSettingsClass;
        }

        /// <summary>
        /// CheckLicense method
        /// </summary>
        /// <param name="productStamp"></param>
        /// <returns></returns>
        public LicCheckResult CheckLicense(string productStamp)
        {
            //check if there is internet
            if (!LicenseManager.IsInternetConnected())
            {
                // This returns before any stored state is read, so no request is attempted while
                // offline.
                return LicCheckResult.NoInternet;
            }

            //check if the control ID is the No Control ID
            var controlID = Service.GetMasterRecordPath();
            // Either the DefaultDomain marker or a null path sends the check down the first-use
            // request branch.
            if (controlID == DefaultDomain || controlID == null)
            {
                //Not used before, get the hardware ID and generate a request.
                var devID = Service.GetDomain();
                // The current MAC addresses are joined with the same separator that
                // MatchesHardware uses when it writes LastError.
                var machineName = string.Join(StringTable.Lookup002(), HardwareInfo.GetLocalMac());
                var url = Uri.EscapeUriString(StringTable.Lookup277());
                dynamic values = new JObject();
                values.product = Settings.ProductName;
                // Both the device and machine values are sent base64-encoded through EncodeBase64.
                values.devID = Service.EncodeBase64(devID);
                values.machine = Service.EncodeBase64(machineName);

                ApiResponse response = Service.RequestWithRetries(url, values);

                var answer = response.ErrorMessage;
                // The markers are tested in order and the first match wins, so a reply holding
                // several markers maps to the earliest one, and a reply matching none gives
                // NotFound.
                if (answer.Contains(LicenseManager.ErrorContent))
                {
                    return LicCheckResult.ConnectionFailed;
                }
                else if (answer.Contains(StringTable.Lookup278()))
                {
                    return LicCheckResult.FirstRun;
                }
                else if (answer.Contains(StringTable.Lookup279()))
                {
                    return LicCheckResult.Unknown;
                }
                else if (answer.Contains(StringTable.Lookup280()))
                {
                    return LicCheckResult.TrialExpired;
                }
                else if (answer.Contains(StringTable.Lookup281()))
                {
                    return LicCheckResult.ValidTrial;
                }
                else return LicCheckResult.NotFound;
            }


            //ID exists, get a request
            var refreshAddress = Uri.EscapeUriString(StringTable.Lookup041());
            dynamic parameters = new JObject();
            parameters.cID = controlID; //controlID
            parameters.stamp = productStamp;
            parameters.website = AddinLicense.SettingsKey;

            //the first POST request
            ApiResponse reply = Service.RequestWithRetries(refreshAddress, parameters);
            // An exact match with SuccessResponse counts as valid without any parsing, and the
            // control ID is kept as ActivationCode.
            if (reply.ErrorMessage == SuccessResponse)
            {
                Service.PostFailedRequest(controlID, StringTable.Lookup282());
                Settings.ActivationCode = controlID;
                Service.DebugChecker2(true);
                return LicCheckResult.ValidLicence;
            }

            var replyAnswer = reply.ErrorMessage;
            // An empty reply gives NotFound, and known error markers are checked as substrings
            // before the reply is treated as JSON.
            if (replyAnswer.Length == 0)
            {
                return LicCheckResult.NotFound;
            }
            else if (replyAnswer.Contains(StringTable.Lookup049()))
            {
                return LicCheckResult.WrongVersion;
            }
            else if (replyAnswer.Contains(StringTable.Lookup050()))
            {
                return LicCheckResult.Expired;
            }
            else if (replyAnswer.Contains(StringTable.Lookup047()))
            {
                return LicCheckResult.NotFound;
            }

            // Every licence field is read as text from the dictionary, and int.Parse throws
            // FormatException if a seat count is not numeric.
            var licence = JObject.Parse(replyAnswer);
            var licenceValues = licence.ToObject<Dictionary<string, string>>();
            var licenceType = licenceValues[StringTable.Lookup054()];
            var seats = int.Parse(licenceValues[StringTable.Lookup052()]);
            var usedSeats = int.Parse(licenceValues[StringTable.Lookup053()]);
            // domain keeps this default unless the licence is of the type handled at 144, and it
            // is passed to RequestCompanyLicence either way.
            var domain = StringTable.Lookup106();
            // This flag picks which name the registry search path uses, and the key under the
            // other name is deleted so only one path remains.
            var useSettingsKey = !licenceValues[StringTable.Lookup044()].ToLower().Contains(StringTable.Lookup056());
            var activeName = useSettingsKey ? AddinLicense.SettingsKey : Settings.ProductName;
            AddinLicense.SearchPaths = new List<string>() { AddinLicense.BasePath + StringTable.Lookup009() + activeName };
            var otherName = !useSettingsKey ? AddinLicense.SettingsKey : Settings.ProductName;
            RegistryHelper.DeleteRegistryKey(AddinLicense.BasePath + StringTable.Lookup009() + otherName);

            // Full seats stop only the licence type checked here, while the type at 159 looks at
            // seats only when its hardware does not match.
            if (!(usedSeats < seats))
            {
                if (licenceType == StringTable.Lookup061()) return LicCheckResult.NoFreeNetworkLicence;
            }

            if (licenceType == StringTable.Lookup061())
            {
                domain = licenceValues[StringTable.Lookup055()];
                if (domain == null)
                {
                    return LicCheckResult.NotFound;
                }
                if (domain != Service.GetDomain())
                {
                    // A domain different from GetDomain is still accepted if, in lower case, it
                    // equals the same lookup value that MatchesHardware accepts without comparing
                    // anything.
                    if (domain.ToLower() != StringTable.Lookup063())
                    {
                        return LicCheckResult.WrongDomain;
                    }
                }
            }
            else if (licenceType == StringTable.Lookup057())
            {
                var hardware = licenceValues[StringTable.Lookup059()];
                if (hardware == null)
                {
                    return LicCheckResult.NotFound;
                }
                if (!MatchesHardware(hardware))
                {
                    // When no seat is free, a mismatch gives NoFreeSingleLicence; otherwise it
                    // gives HardwareChanged.
                    if (seats == usedSeats) return LicCheckResult.NoFreeSingleLicence;
                    return LicCheckResult.HardwareChanged;
                }
            }

            // The control ID is stored through SetMasterRecordPath only when the save succeeds, so
            // after a failed save the next check takes this same branch again.
            var saved = Service.RequestCompanyLicence(false, controlID, licenceType, domain, usedSeats);
            if (saved)
            {
                Service.SetMasterRecordPath(controlID);
                return LicCheckResult.ValidLicence;
            }
            else return LicCheckResult.Unknown;
        }

        /// <summary>
        /// MatchesHardware method
        /// </summary>
        /// <param name="lastMac"></param>
        /// <returns></returns>
        public bool MatchesHardware(string lastMac)
        {
            //check if the hardware has changed
            if (lastMac.ToLower() == StringTable.Lookup063())
            {
                return true;
            }

            // The stored MAC addresses are separated by spaces, and Intersect drops any duplicates
            // before they are counted.
            var savedMacs = lastMac.Split(' ').ToList();
            var currentMacs = HardwareInfo.GetLocalMac();
            var intersect = savedMacs.Intersect(currentMacs).ToList();
            // The ratio is matches divided by the number of current addresses: finding 3 of 5
            // gives 0.6 and passes, while 2 of 5 gives 0.4 and fails.
            var percent = Convert.ToDouble(intersect.Count) / currentMacs.Count;

            if (percent < 0.6)
            {
                // When the check fails, the current addresses are recorded in LastError, joined
                // the same way as in the first-use request.
                Settings.LastError = string.Join(StringTable.Lookup002(), currentMacs);

                //the hardware has changed.
                return false;
            }

            return true;
        }

        /// <summary>
        /// A string representing the licence control identifier
        /// </summary>
        public static string DefaultDomain = StringTable.Lookup274();

        /// <summary>
        /// A string representing the licence status valid
        /// </summary>
        public static string SuccessResponse = StringTable.Lookup045();
    }
}
