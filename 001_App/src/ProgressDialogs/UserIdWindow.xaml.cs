/*
 * Drives a window where the user can activate the add-in licence with a code, start a trial, open
 * a folder, or send a request tied to this machine's identifiers. The constructor stores the
 * licence object and the two service helpers in static fields, and every button handler reads them
 * from there. Each network handler builds a JObject, posts it through RequestWithRetries, and then
 * branches on text in the returned ErrorMessage or on the HTTP status. A successful activation
 * closes the window, marks the licence valid and saves the code.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GardaTra.Components;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;
using System.Net;

namespace ProgressDialogs
{
    /// <summary>
    /// Логика взаимодействия для UserIdWindow.xaml
    /// </summary>
    public partial class FirstRunWindow : Window
    {
        /// <summary>
        /// These fields are static, so each new window overwrites them, and the handlers depend on
        /// the constructor having assigned them.
        /// </summary>
        public static Licensing.AddinLicense AppSettings;
        public static App.WpfUtilities.LicenseManager LicenceService;
        public static App.WpfUtilities.LicenseChecker LicenceValidator;

        /// <summary>
        /// Инициализация нового окна для вставки и проверки UID для доступа к инструменту
        /// </summary>
        /// <param name="settings">Объект лицензии надстройки для доступа к другим методам библиотеки</param>
        public FirstRunWindow(Licensing.AddinLicense settings, App.WpfUtilities.LicenseManager service, App.WpfUtilities.LicenseChecker validator)
        {
            InitializeComponent();
            AppSettings = settings;
            LicenceService = service;
            LicenceValidator = validator;
            PathText.Text = AppSettings.ProductName;

            var fontFamily = App.Security.UiHelpers.GetFontFamily();
            LabelText.FontFamily = fontFamily;
            PathText.FontFamily = fontFamily;

        }

        /// <summary>
        /// Wraps Close so that a failure to close is shown to the user with the exception message
        /// instead of propagating; TrialButton_Click closes through this method, while the other
        /// handlers call Close directly.
        /// </summary>
        public void CloseWindow()
        {
            try { Close(); }
            catch (Exception ex)
            {
                MessageBox.Show(global::Resources.StringTable.Lookup092() + Environment.NewLine + Environment.NewLine +
                    global::Resources.StringTable.Lookup093() + Environment.NewLine + ex.Message);
            }
        }

        /// <summary>
        /// Определение действия для кнопки "Verify"
        /// </summary>
        private void ActivateButton_Click(object sender, RoutedEventArgs args)
        {
            //Если ключ не был установлен ранее, то пользователь не сможет ввести верный код с сайта
            if (!App.WpfUtilities.LicenseManager.IsInternetConnected())
            {
                // Returns before reading the code, so nothing is sent while offline.
                TaskDialog.Show(global::Resources.StringTable.Lookup039(), global::Resources.StringTable.Lookup040());
                return;
            }

            // Trimmed so that spaces pasted along with the code are not sent as part of it.
            string userCode = CodeBox.Text.Trim();

            // The endpoint comes from the string table and is escaped; the payload carries the
            // code, the release and the settings key.
            string address = Uri.EscapeUriString(global::Resources.StringTable.Lookup041());
            dynamic data = new JObject
            {
                {global::Resources.StringTable.Lookup042(), userCode},
                {global::Resources.StringTable.Lookup043(), AppSettings.Release},
                {global::Resources.StringTable.Lookup044(), Licensing.AddinLicense.SettingsKey}
            };


            //Отправка данных на сервер
            App.WpfUtilities.ApiResponse result = LicenceService.RequestWithRetries(address, data);

            // When the response equals the manager's error marker, the failure is also posted back
            // with the stored activation code, and processing continues below with that same text.
            if (result.ErrorMessage == App.WpfUtilities.LicenseManager.ErrorContent)
            {
                LicenceService.PostFailedRequest(AppSettings.ActivationCode, global::Resources.StringTable.Lookup046());
            }

            //Приём ответа от сервера и обработка полученной информации
            string content = result.ErrorMessage;

            // The response text is compared against three known replies in order, and only a reply
            // matching none of them is parsed as the JSON licence record.
            if (content.Contains(global::Resources.StringTable.Lookup047()))
                MessageBox.Show(global::Resources.StringTable.Lookup048());
            else if (content.Contains(global::Resources.StringTable.Lookup049()))
                MessageBox.Show(global::Resources.StringTable.Lookup023());
            else if (content.Contains(global::Resources.StringTable.Lookup050()))
                MessageBox.Show(global::Resources.StringTable.Lookup051());
            else
            {
                JObject json = JObject.Parse(content);
                // Every field is read as a string from this dictionary, so the two counts are
                // converted with int.Parse.
                Dictionary<string, string> values = json.ToObject<Dictionary<string, string>>();
                int deviceLimit = int.Parse(values[global::Resources.StringTable.Lookup052()]);
                int deviceCount = int.Parse(values[global::Resources.StringTable.Lookup053()]);
                string licenseType = values[global::Resources.StringTable.Lookup054()];
                string deviceId = values[global::Resources.StringTable.Lookup055()];
                // usesSettingsKey is true when the returned settings-key field, lowercased, lacks
                // the Lookup056 string; it decides which of the two registry subkeys is kept.
                bool usesSettingsKey = !values[global::Resources.StringTable.Lookup044()].ToLower().Contains(global::Resources.StringTable.Lookup056());
                string activeKey = usesSettingsKey ? Licensing.AddinLicense.SettingsKey : AppSettings.ProductName;
                // SearchPaths is replaced with a single entry, BasePath plus the Lookup009 string
                // plus the chosen key, so later lookups use only that location.
                Licensing.AddinLicense.SearchPaths = new List<string>
                {
                    Licensing.AddinLicense.BasePath + global::Resources.StringTable.Lookup009() + activeKey
                };
                // staleKey is always the opposite of activeKey: with usesSettingsKey true,
                // SettingsKey stays and the ProductName subkey is deleted, and with it false the
                // reverse happens.
                string staleKey = !usesSettingsKey ? Licensing.AddinLicense.SettingsKey : AppSettings.ProductName;
                App.Registry.RegistryHelper.DeleteRegistryKey(Licensing.AddinLicense.BasePath + global::Resources.StringTable.Lookup009() + staleKey);
                // Stays false unless a licence-type branch succeeds, so an unmatched licence type
                // leaves the window open with the status unchanged.
                bool activated = false;

                if (licenseType == global::Resources.StringTable.Lookup057())
                {
                    //Если у пользователя маскимальное кол-во подключенных ПК, то он заблокируется даже если его ПК авторизован
                    if (deviceCount >= deviceLimit & usesSettingsKey)
                    {
                        // Example: with limit 3, count 3 and usesSettingsKey true, activation
                        // stops here; with usesSettingsKey false the capacity check is skipped and
                        // the hardware check still runs.
                        MessageBox.Show(global::Resources.StringTable.Lookup058());
                        return;
                    }
                    //Чтобы пользователь не смог активировать лицензию "бессмертную", он проходит проверку текущего наличия ПК в списке 
                    string registeredHardware = values[global::Resources.StringTable.Lookup059()];
                    // A non-null hardware value from the server means activation depends only on
                    // MatchesHardware accepting this machine.
                    if (registeredHardware != null)
                    {
                        if (!LicenceValidator.MatchesHardware(registeredHardware))
                        {
                            MessageBox.Show(global::Resources.StringTable.Lookup094());
                            return;
                        }
                        activated = true;
                        
                    }
                    else
                    {
                        //Если не обнаружили, то добавляем текущий ПК к списку разрешенных
                        var ids = App.WpfUtilities.SystemIdentifier.GetAllIds();
                        // The first five identifiers are indexed one by one and passed with the
                        // device count to RequestDeviceLicence, whose result sets activated.
                        string firstId = ids[0];
                        string secondId = ids[1];
                        string thirdId = ids[2];
                        string fourthId = ids[3];
                        string fifthId = ids[4];
                        activated = LicenceService.RequestDeviceLicence(userCode, deviceCount, firstId, secondId, thirdId, fourthId, fifthId);
                    }
                }
                else if (licenseType == global::Resources.StringTable.Lookup061())
                {
                    //Определяем тариф пользователя
                    if (!(deviceCount < deviceLimit))
                    {
                        // This limit check has no settings-key condition: with limit 5 and count
                        // 5, !(5 < 5) is true and activation stops.
                        MessageBox.Show(global::Resources.StringTable.Lookup062());
                        return;
                    }
                    string currentDeviceId = LicenceService.GetDomain();
                    
                    // An empty server value takes the current GetDomain value, so the first
                    // activation binds the licence to this machine's value.
                    if (deviceId == null || deviceId.Length == 0)
                    {
                        deviceId = currentDeviceId;
                    }
                    else if (deviceId != currentDeviceId)
                    {
                        // A differing deviceId is rejected unless its lowercase form equals the
                        // Lookup063 string, in which case the server's value is passed on.
                        if (deviceId.ToLower() != global::Resources.StringTable.Lookup063()) { MessageBox.Show(global::Resources.StringTable.Lookup064()); return; }
                    }
                    // The possibly replaced deviceId is sent along with the code, type and count;
                    // the boolean result decides activation.
                    activated = LicenceService.RequestCompanyLicence(true, userCode, licenseType, deviceId, deviceCount);
                }
                if (activated)
                {
                    // The window closes first, then the status and the saved code are written to
                    // the shared AppSettings object.
                    Close();
                    AppSettings.LicenseStatus = LicCheckResult.ValidLicence;
                    AppSettings.SaveActivation(userCode);
                }
            }
        }

        private void CodeBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
        {
            var textBox = sender as System.Windows.Controls.TextBox;
            // Clears the box only while it still holds the Lookup074 text, so a code the user has
            // typed survives a later refocus.
            if (textBox.Text == global::Resources.StringTable.Lookup074())
            {
                textBox.Text = String.Empty;
            }
        }

        private void TrialButton_Click(object sender, RoutedEventArgs args)
        {
            if (!App.WpfUtilities.LicenseManager.IsInternetConnected())
                MessageBox.Show(global::Resources.StringTable.Lookup095());
            string deviceId = LicenceService.GetDomain();
            // All identifiers are joined with the Lookup002 string, and both this value and the
            // device value are Base64-encoded before sending.
            string systemIds = string.Join(global::Resources.StringTable.Lookup002(), App.WpfUtilities.SystemIdentifier.GetAllIds());
            string address = Uri.EscapeUriString(global::Resources.StringTable.Lookup096());
            dynamic data = new JObject
            {
                {global::Resources.StringTable.Lookup097(), AppSettings.ProductName},
                {global::Resources.StringTable.Lookup055(), LicenceService.EncodeBase64(deviceId)},
                {global::Resources.StringTable.Lookup059(), LicenceService.EncodeBase64(systemIds)}
            };
            App.WpfUtilities.ApiResponse result = LicenceService.RequestWithRetries(address, data);
            string content = result.ErrorMessage;
            // A response matching none of the three checks shows nothing and leaves the window
            // open.
            if (content.Contains(global::Resources.StringTable.Lookup098()))
            {
                MessageBox.Show(global::Resources.StringTable.Lookup099());
                // Only this branch changes LicenseStatus, setting it to ValidTrial, and it closes
                // through CloseWindow.
                AppSettings.LicenseStatus = LicCheckResult.ValidTrial;
                CloseWindow();
            }
            else if (content.Contains(global::Resources.StringTable.Lookup100()))
            {
                MessageBox.Show(global::Resources.StringTable.Lookup101());
            }
            else if (content.Contains(App.WpfUtilities.LicenseManager.ErrorContent))
            {
                MessageBox.Show(global::Resources.StringTable.Lookup102());
            }
        }
        private void OpenButton_Click(object sender, RoutedEventArgs args)
        {
            try
            {
                // Any exception from opening the Edition location is caught and reported with that
                // value formatted into the message.
                App.WpfUtilities.FolderLauncher.OpenLocation(AppSettings.Edition);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format(global::Resources.StringTable.Lookup038(), AppSettings.Edition));
            }
        }

        private void RequestButton_Click(object sender, RoutedEventArgs args)
        {
            if (!App.WpfUtilities.LicenseManager.IsInternetConnected())
            {
                TaskDialog.Show(global::Resources.StringTable.Lookup065(), global::Resources.StringTable.Lookup040());
                return;
            }
            
            string userCode = CodeBox.Text.Trim();
            // LastError is filled with the joined identifiers only when it is null, so an existing
            // value is sent as it is, Base64-encoded.
            if (AppSettings.LastError == null)
            {
                AppSettings.LastError = string.Join(global::Resources.StringTable.Lookup002(), App.WpfUtilities.SystemIdentifier.GetAllIds());
            }
            string address = Uri.EscapeUriString(global::Resources.StringTable.Lookup066());
            dynamic data = new JObject
            {
                {global::Resources.StringTable.Lookup042(), userCode},
                {global::Resources.StringTable.Lookup067(), LicenceService.EncodeBase64(AppSettings.LastError)},
                {global::Resources.StringTable.Lookup044(), Licensing.AddinLicense.SettingsKey}
            };
            App.WpfUtilities.ApiResponse result = LicenceService.RequestWithRetries(address, data);

            // Status codes are checked before the body: NotFound and InternalServerError each show
            // a message, and the error-marker case also posts a failed-request report.
            if (result.HttpStatusCode == HttpStatusCode.NotFound)
            {
                MessageBox.Show(global::Resources.StringTable.Lookup068());
            }
            else if (result.HttpStatusCode == HttpStatusCode.InternalServerError)
            {
                MessageBox.Show(global::Resources.StringTable.Lookup069());
            }
            else if (result.ErrorMessage == App.WpfUtilities.LicenseManager.ErrorContent)
            {
                MessageBox.Show(global::Resources.StringTable.Lookup069());
                LicenceService.PostFailedRequest(AppSettings.ActivationCode, global::Resources.StringTable.Lookup070());
            }
            else
            {
                string content = result.ErrorMessage;
                // The Lookup071 text takes priority even with an OK status; otherwise only OK
                // stores the code through SetMasterRecordPath and closes the window.
                if (content.Contains(global::Resources.StringTable.Lookup071()))
                    MessageBox.Show(global::Resources.StringTable.Lookup072());
                else if (result.HttpStatusCode == HttpStatusCode.OK)
                {
                    MessageBox.Show(global::Resources.StringTable.Lookup073());
                    LicenceService.SetMasterRecordPath(userCode);
                    Close();
                }
            }
        }
    }
}
