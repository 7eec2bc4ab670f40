using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using App.WpfUtilities;
using GardaTra.Components;
using Licensing;
using LicenseServer;
using Newtonsoft.Json.Linq;
using Resources;
using Xunit;

namespace GardaTra2021.RvLiveCoordinates.Tests.License
{
    // Every test here listens on port 48120 (the StringTable URLs) or changes static licence state:
    // one collection, run alone.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class LicensePort { public const string Name = "License server port 48120"; }

    /// <summary>Jobs 11 and 12: the licence check and the licence requests against the stand-in.</summary>
    [Collection(LicensePort.Name)]
    public class LicenseCheckTests : IDisposable
    {
        private readonly string appData = Directory.CreateTempSubdirectory("lic-tests").FullName;
        private readonly string oldXdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly AddinLicense license;

        public LicenseCheckTests()
        {
            // %APPDATA% (XDG_CONFIG_HOME here) goes to a temporary folder for the licence files.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(appData, "config")).FullName);
            try { license = new AddinLicense("2021", "LicTestAddin", new Version(1, 0, 0), "edition", "vendor", "contact"); }
            catch { Dispose(); throw; }
        }

        public void Dispose()
        {
            if (license != null && File.Exists(license.ConfigPath)) File.Delete(license.ConfigPath);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldXdg);
            Directory.Delete(appData, true);
        }

        // A saved control ID (the master record) sends the check down the validation branch.
        private void SaveControlId(string id)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(license.ConfigPath));
            File.WriteAllText(license.ConfigPath, id);
        }

        private static string PathOf(string url) => new Uri(url).AbsolutePath;

        // Only the validation branch (a saved control ID) runs here: the first-run branch first reads
        // the machine's domain through Active Directory / WMI (GetDomain), which exist on Windows only.
        [Fact]
        public void Check_against_the_stand_in_is_refused()
        {
            using var server = new RefusingLicenseServer();
            server.Start();
            SaveControlId("CTRL-1");

            // Refused (403): the client is left with the error body (ErrorContent), which must read as a
            // refusal, never as the success answer.
            Assert.Equal(LicCheckResult.NotFound, license.Checker.CheckLicense(license.Release));
            Assert.Contains("POST " + PathOf(StringTable.Lookup041()) + " 403", server.Log);
            Assert.NotEqual("CTRL-1", license.ActivationCode);
        }

        [Fact]
        public void Check_with_nothing_listening_is_NoInternet()
        {
            SaveControlId("CTRL-1");
            Assert.False(LicenseManager.IsInternetConnected());
            Assert.Equal(LicCheckResult.NoInternet, license.Checker.CheckLicense(license.Release));
        }

        [Fact]
        public void Requests_are_refused_and_the_failure_is_reported()
        {
            using var server = new RefusingLicenseServer();
            server.Start();

            var body = new JObject { [StringTable.Lookup042()] = "user@example.com", [StringTable.Lookup044()] = AddinLicense.SettingsKey };
            ApiResponse response = license.Activation.RequestWithRetries(StringTable.Lookup246(), body);
            Assert.NotEqual(HttpStatusCode.OK, response.HttpStatusCode);
            Assert.Equal(LicenseManager.ErrorContent, response.ErrorMessage);
            Assert.Equal(3, server.Log.Count(l => l == "POST " + PathOf(StringTable.Lookup246()) + " 403"));

            // Re-request (About window): refused, reported to the failed-request address.
            Assert.False(license.Activation.RequestNewLicence(license));
            Assert.Contains("POST " + PathOf(StringTable.Lookup217()) + " 403", server.Log);
            Assert.Contains("POST " + PathOf(StringTable.Lookup238()) + " 403", server.Log);

            // Latest version: refused, so no newer version is offered even to version 0.1.
            Assert.Null(license.Activation.GetLatestVersion(new Version(0, 1)));
            Assert.Contains("POST " + PathOf(StringTable.Lookup250()) + " 403", server.Log);
        }

        // ---- Rules of the checker, against a test responder that answers every POST with one text ----

        [Fact]
        public void Answer_markers_and_licence_answers_map_to_refusals()
        {
            using var responder = new Responder();
            LicCheckResult Check(string answer) { responder.Body = answer; return license.Checker.CheckLicense(license.Release); }
            SaveControlId("CTRL-1");

            Assert.Equal(LicCheckResult.NotFound, Check(""));
            Assert.Equal(LicCheckResult.WrongVersion, Check("x" + StringTable.Lookup049()));
            Assert.Equal(LicCheckResult.Expired, Check(StringTable.Lookup050()));
            Assert.Equal(LicCheckResult.NotFound, Check(StringTable.Lookup047()));

            string Licence(string type, int seats, int used, string hardware) => new JObject
            {
                [StringTable.Lookup054()] = type, [StringTable.Lookup052()] = seats.ToString(), [StringTable.Lookup053()] = used.ToString(),
                [StringTable.Lookup044()] = AddinLicense.SettingsKey, [StringTable.Lookup055()] = "other.domain", [StringTable.Lookup059()] = hardware,
            }.ToString();
            Assert.Equal(LicCheckResult.NoFreeNetworkLicence, Check(Licence(StringTable.Lookup061(), 2, 2, "")));
            Assert.Equal(LicCheckResult.HardwareChanged, Check(Licence(StringTable.Lookup057(), 2, 1, "00-00-00-00-00-01")));
            Assert.Equal(LicCheckResult.NoFreeSingleLicence, Check(Licence(StringTable.Lookup057(), 2, 2, "00-00-00-00-00-01")));
        }

        [Fact]
        public void MatchesHardware_needs_60_percent_of_the_current_addresses()
        {
            var current = HardwareInfo.GetLocalMac();
            Assert.NotEmpty(current);
            var checker = license.Checker;

            Assert.True(checker.MatchesHardware(StringTable.Lookup063().ToUpper()));
            // The share is of the current addresses; extra saved ones do not dilute it.
            Assert.True(checker.MatchesHardware(string.Join(" ", current.Concat(new[] { "F0", "F1", "F2", "F3", "F4" }).Reverse())));
            Assert.False(checker.MatchesHardware("00-00-00-00-00-01"));

            Assert.Equal(string.Join(StringTable.Lookup002(), current), license.LastError);
        }

        /// <summary>Answers GET (the probes) with "OK" and every POST with Body, both with 200.</summary>
        private sealed class Responder : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            public volatile string Body = "";

            public Responder()
            {
                listener.Prefixes.Add("http://localhost:" + RefusingLicenseServer.DefaultPort + "/");
                listener.Start();
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext c;
                        try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
                        new StreamReader(c.Request.InputStream).ReadToEnd();
                        var bytes = Encoding.UTF8.GetBytes(c.Request.HttpMethod == "GET" ? "OK" : Body);
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }
    }
}
