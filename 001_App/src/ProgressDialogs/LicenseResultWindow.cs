/*
 * Shows why an add-in licence check failed and lets the user respond: the constructor picks reason
 * and detail text from the check result, and the button handlers open a location, activate a key
 * or request a trial. Activation and trial each check the internet connection, post a JSON body
 * built from the typed key through the shared LicenseManager, and then branch on the response
 * status and text. The constructor must run before any handler, because it fills the static State,
 * Client and Validator fields that every handler reads. A successful activation closes the window,
 * marks the licence valid and saves the key, and a successful trial records the key and closes.
 */
namespace ProgressDialogs
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Autodesk.Revit.UI;
    using Newtonsoft.Json.Linq;
    using App.Registry;
    using App.Security;
    using App.WpfUtilities;
    using Licensing;
    using Resources;
    using GardaTra.Components;

    public partial class LicenseResultWindow : Window
    {
        /// <summary>
        /// Static, so each new window replaces the licence seen by all instances; the handlers read
        /// Edition, Release, ActivationCode and LastError from it.
        /// </summary>
        public static AddinLicense State;

        public static LicenseManager Client;

        public static LicenseChecker Validator;

        public LicenseResultWindow(LicCheckResult result, AddinLicense license, LicenseManager manager, LicenseChecker checker)
        {
            // Must run before the named controls are touched below, since they are created here.
            this.InitializeComponent();
            State = license;
            Client = manager;
            Validator = checker;
            this.MessageText.Text = State.ProductName;
            System.Windows.Media.FontFamily fontFamily = UiHelpers.GetFontFamily();
            this.TitleText.FontFamily = fontFamily;
            this.MessageText.FontFamily = fontFamily;
            // Each listed failure result gets its own reason and detail pair; any other value,
            // including ValidLicence, falls to the default pair.
            switch (result)
            {
                case LicCheckResult.TrialExpired:
                    this.ReasonText.Text = StringTable.Lookup018();
                    this.DetailText.Text = StringTable.Lookup019();
                    break;
                case LicCheckResult.Expired:
                    this.ReasonText.Text = StringTable.Lookup020();
                    this.DetailText.Text = StringTable.Lookup021();
                    break;
                case LicCheckResult.WrongVersion:
                    this.ReasonText.Text = StringTable.Lookup022();
                    this.DetailText.Text = StringTable.Lookup023();
                    break;
                case LicCheckResult.NoFreeNetworkLicence:
                    this.ReasonText.Text = StringTable.Lookup024();
                    this.DetailText.Text = StringTable.Lookup025();
                    break;
                case LicCheckResult.NoFreeSingleLicence:
                    this.ReasonText.Text = StringTable.Lookup026();
                    this.DetailText.Text = StringTable.Lookup027();
                    break;
                case LicCheckResult.NotFound:
                    this.ReasonText.Text = StringTable.Lookup028();
                    this.DetailText.Text = StringTable.Lookup029();
                    break;
                case LicCheckResult.WrongDomain:
                    this.ReasonText.Text = StringTable.Lookup030();
                    this.DetailText.Text = StringTable.Lookup031();
                    break;
                case LicCheckResult.HardwareChanged:
                    this.ReasonText.Text = StringTable.Lookup032();
                    this.DetailText.Text = StringTable.Lookup033();
                    break;
                case LicCheckResult.NoInternet:
                    this.ReasonText.Text = StringTable.Lookup034();
                    this.DetailText.Text = StringTable.Lookup035();
                    break;
                default:
                    this.ReasonText.Text = StringTable.Lookup036();
                    this.DetailText.Text = StringTable.Lookup037();
                    break;
            }
        }

        /// <summary>
        /// Passes State.Edition to FolderLauncher; if that throws for any reason, Edition is
        /// formatted into a string-table message instead.
        /// </summary>
        private void CopyButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                FolderLauncher.OpenLocation(State.Edition);
            }
            catch (System.Exception)
            {
                MessageBox.Show(string.Format(StringTable.Lookup038(), State.Edition));
            }
        }

        private void ActivateButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Without a connection only a task dialog appears and no request is sent.
            if (!LicenseManager.IsInternetConnected())
            {
                TaskDialog.Show(StringTable.Lookup039(), StringTable.Lookup040());
            }
            else
            {
                string text = this.KeyTextBox.Text.Trim();
                string url = System.Uri.EscapeUriString(StringTable.Lookup041());
                // dynamic lets string keys index the JObject directly; the body holds the trimmed
                // key, the licence release and the settings key.
                dynamic val = new JObject();
                val[StringTable.Lookup042()] = text;
                val[StringTable.Lookup043()] = State.Release;
                val[StringTable.Lookup044()] = AddinLicense.SettingsKey;
                ApiResponse response = Client.RequestWithRetries(url, val);
                // A response equal to ErrorContent is reported through PostFailedRequest, but
                // processing still goes on with that same text.
                if (response.ErrorMessage == LicenseManager.ErrorContent)
                {
                    Client.PostFailedRequest(State.ActivationCode, StringTable.Lookup046());
                }
                string content = response.ErrorMessage;
                // Three known markers in the response text each show a message and return before
                // any JSON parsing.
                if (content.Contains(StringTable.Lookup047()))
                {
                    MessageBox.Show(StringTable.Lookup048());
                    return;
                }
                if (content.Contains(StringTable.Lookup049()))
                {
                    MessageBox.Show(StringTable.Lookup023());
                    return;
                }
                if (content.Contains(StringTable.Lookup050()))
                {
                    MessageBox.Show(StringTable.Lookup051());
                    return;
                }
                // The remaining text must be a flat JSON object of string values; int.Parse throws
                // if either count field is not an integer.
                dynamic val2 = JObject.Parse(content);
                var dictionary = ((JToken)val2).ToObject<Dictionary<string, string>>();
                int num = int.Parse(dictionary[StringTable.Lookup052()]);
                int num2 = int.Parse(dictionary[StringTable.Lookup053()]);
                string text2 = dictionary[StringTable.Lookup054()];
                string text3 = dictionary[StringTable.Lookup055()];
                // flag is true when the returned settings-key field lacks a marker, ignoring case.
                // It picks which registry path becomes the only search path and deletes the other:
                // with flag true, BasePath plus separator plus SettingsKey is kept and the
                // ProductName path is deleted; with flag false, the roles swap.
                bool flag = !dictionary[StringTable.Lookup044()].ToLower().Contains(StringTable.Lookup056());
                string environment = (flag ? AddinLicense.SettingsKey : State.ProductName);
                AddinLicense.SearchPaths = new List<string> { AddinLicense.BasePath + StringTable.Lookup009() + environment };
                string environment2 = (!flag ? AddinLicense.SettingsKey : State.ProductName);
                RegistryHelper.DeleteRegistryKey(AddinLicense.BasePath + StringTable.Lookup009() + environment2);
                bool result = false;
                if (text2 == StringTable.Lookup057())
                {
                    // For the first licence type, num2 at or above num stops only when flag is
                    // set; for example, num 5 and num2 5 with flag true shows the message and
                    // returns.
                    if ((num2 >= num) & flag)
                    {
                        MessageBox.Show(StringTable.Lookup058());
                        return;
                    }
                    // A hardware value returned by the server must match this machine through
                    // Validator; a match alone counts as success, with no further request.
                    string text4 = dictionary[StringTable.Lookup059()];
                    if (text4 != null)
                    {
                        if (!Validator.MatchesHardware(text4))
                        {
                            MessageBox.Show(StringTable.Lookup060());
                            return;
                        }
                        result = true;
                    }
                    else
                    {
                        // Reads indexes 0 to 4, so GetAllIds must return at least five entries;
                        // these are sent with the key and num2 to request a device licence.
                        var ids = SystemIdentifier.GetAllIds();
                        string id1 = ids[0];
                        string id2 = ids[1];
                        string id3 = ids[2];
                        string id4 = ids[3];
                        string id5 = ids[4];
                        result = Client.RequestDeviceLicence(text, num2, id1, id2, id3, id4, id5);
                    }
                }
                else if (text2 == StringTable.Lookup061())
                {
                    // For the second type the limit holds regardless of flag: num 3 and num2 3
                    // stops here, while num2 2 goes on.
                    if (!(num2 < num))
                    {
                        MessageBox.Show(StringTable.Lookup062());
                        return;
                    }
                    string text5 = Client.GetDomain();
                    // An empty or missing domain from the server takes the local domain; a
                    // different one passes only if it equals a string-table value when lowercased.
                    if (text3 == null || text3.Length == 0)
                    {
                        text3 = text5;
                    }
                    else if (text3 != text5 && text3.ToLower() != StringTable.Lookup063())
                    {
                        MessageBox.Show(StringTable.Lookup064());
                        return;
                    }
                    // The first argument is always true here, and text2, the matched type string,
                    // is passed on unchanged.
                    result = Client.RequestCompanyLicence(true, text, text2, text3, num2);
                }
                // result stays false when text2 matched neither type, so the window stays open
                // with no message.
                if (result)
                {
                    // The window closes before the status and key are written to the shared State.
                    this.Close();
                    State.LicenseStatus = LicCheckResult.ValidLicence;
                    State.SaveActivation(text);
                }
            }
        }

        private void TrialButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!LicenseManager.IsInternetConnected())
            {
                TaskDialog.Show(StringTable.Lookup065(), StringTable.Lookup040());
            }
            else
            {
                string text = this.KeyTextBox.Text.Trim();
                // LastError is filled once with the joined system ids and reused on later clicks;
                // it is sent base64-encoded in the trial body.
                if (State.LastError is null)
                {
                    State.LastError = string.Join(StringTable.Lookup002(), SystemIdentifier.GetAllIds());
                }
                string url = System.Uri.EscapeUriString(StringTable.Lookup066());
                dynamic val = new JObject();
                val[StringTable.Lookup042()] = text;
                val[StringTable.Lookup067()] = Client.EncodeBase64(State.LastError);
                val[StringTable.Lookup044()] = AddinLicense.SettingsKey;
                ApiResponse response = Client.RequestWithRetries(url, val);
                // A 404 and a 500 each show their own message; an ErrorContent response shows the
                // 500 message and also reports the failure.
                if (response.HttpStatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    MessageBox.Show(StringTable.Lookup068());
                }
                else if (response.HttpStatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    MessageBox.Show(StringTable.Lookup069());
                }
                else if (response.ErrorMessage == LicenseManager.ErrorContent)
                {
                    MessageBox.Show(StringTable.Lookup069());
                    Client.PostFailedRequest(State.ActivationCode, StringTable.Lookup070());
                }
                else
                {
                    string content = response.ErrorMessage;
                    if (content.Contains(StringTable.Lookup071()))
                    {
                        MessageBox.Show(StringTable.Lookup072());
                    }
                    else
                    {
                        // Any other non-OK status returns silently; only a 200 shows success,
                        // records the key with SetMasterRecordPath and closes.
                        if (response.HttpStatusCode != System.Net.HttpStatusCode.OK)
                        {
                            return;
                        }
                        MessageBox.Show(StringTable.Lookup073());
                        Client.SetMasterRecordPath(text);
                        this.Close();
                    }
                }
            }
        }

        private void KeyTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Empties the box only when its text equals one string-table value, so a key the user
            // has already typed is kept on refocus.
            if (textBox.Text == StringTable.Lookup074())
            {
                textBox.Text = string.Empty;
            }
        }
    }
}
