/*
 * These tests drive the ActiveCampaign COM class only through IDatasourceDelphiComDll, against a
 * local API serving 25 sample contacts. The constructor collects log and progress events into
 * lists of formatted strings, so tests can assert on exact messages. xUnit creates a new instance
 * for each test, so both lists start empty. readAll runs Initialize, PrepareForRead and
 * ReadNextData in the order the datasource needs, and joins the JSON portions into one array.
 */
using BravaLor.Datasources.ActiveCampaign.DelphiComDll;
using BravaLor.Datasources.DelphiComDll.Interface;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BravaLor.Datasources.ActiveCampaign.Tests {
    // Runs against the stand-in for ActiveCampaign's API that stubs/run-with-api.sh starts with its sample contacts.
    public class ActiveCampaignDelphiComDllTests {
        private const string constAccountUrl = "https://bravalor.activehosted.com";
        /// <summary>
        /// ApiUrl points at localhost while AccountUrl is used only for record links. The key must
        /// match the one the local API accepts, or reads fail as in the refusal test.
        /// </summary>
        private const string constSettings = "{\"AccountUrl\":\"" + constAccountUrl + "\",\"ApiUrl\":\"localhost\",\"ApiKey\":\"stand-in-api-key\"}";

        private readonly IDatasourceDelphiComDll _datasource;
        private readonly List<string> _log = new List<string>();
        private readonly List<string> _progress = new List<string>();

        public ActiveCampaignDelphiComDllTests() {
            var activeCampaign = new ActiveCampaignDelphiComDll();
            activeCampaign.OnLog += (LogLevel, Message) => _log.Add($"{LogLevel}: {Message}");
            activeCampaign.OnProgressInfo += (Message, Progress, TotalRecords) => _progress.Add($"{Message}: {Progress} of {TotalRecords}");
            _datasource = activeCampaign;
        }

        /// <summary>
        /// The loop stops only when the datasource sets FinishedReading, so a datasource that never
        /// does hangs the test. Merge with default settings concatenates arrays, so portions of 10
        /// add up in order.
        /// </summary>
        private JArray readAll(string Settings) {
            _datasource.Initialize(Settings, true);
            _datasource.PrepareForRead();
            var records = new JArray();
            while (!_datasource.FinishedReading) {
                records.Merge(JArray.Parse(_datasource.ReadNextData(10)));
            }
            return records;
        }

        [Fact]
        public void GetInfoListsTheContactsEndpoint() {
            Assert.Equal("[\"Contacts\"]", _datasource.GetInfo(null));
        }

        [Fact]
        public void InitializeCompletesTheSettings() {
            // Only AccountUrl and ApiKey are given; the test expects ApiUrl to be filled in from
            // AccountUrl.
            JObject settings = JObject.Parse(_datasource.Initialize("{\"AccountUrl\":\"https://account.example\",\"ApiKey\":\"key\"}", true));
            Assert.Equal("https://account.example", (string)settings["ApiUrl"]);
        }

        [Theory]
        [InlineData("{\"AccountUrl\":\"https://account.example\"}", "ApiKey")]
        [InlineData("{\"ApiKey\":\"key\"}", "AccountUrl")]
        public void InitializeRefusesIncompleteSettings(string Settings, string Missing) {
            // ParamName must name the missing setting, which pins the exception to the right key.
            Assert.Equal(Missing, Assert.Throws<ArgumentNullException>(() => _datasource.Initialize(Settings, true)).ParamName);
        }

        [Fact]
        public void AutoCreateFieldsGivesSixTypedFields() {
            // FieldType arrives as an integer, so it is cast back to the enum to compare by name.
            var fields = JArray.Parse(_datasource.AutoCreateFields()).Select(f => $"{f["Identifier"]}: {(DatasourceFieldType)(int)f["FieldType"]}");
            Assert.Equal(new[] { "Identifier: String", "DisplayName: Unicode", "PhoneNumber: Telephone", "PhoneLabel: String", "Type: String", "PopUpUri: UniformResourceLocator" }, fields);
        }

        [Fact]
        public void ReadNextDataReadsTheContactsWithAPhoneOverAllPages() {
            JArray records = readAll(constSettings);

            // the sample has 25 contacts, of which 4, 13 and 22 have no phone
            Assert.Equal(Enumerable.Range(1, 25).Except(new[] { 4, 13, 22 }).Select(i => $"{i}"), records.Select(r => (string)r["Identifier"]));
            // The last record is contact 25. Its PopUpUri is built from AccountUrl plus
            // /app/contacts/ and the identifier.
            Assert.True(JToken.DeepEquals(JObject.Parse("{\"Identifier\":\"25\",\"PhoneLabel\":\"phone\",\"PhoneNumber\":\"+31 20 555 1175\",\"DisplayName\":\"Zoe Bakker\",\"Type\":\"Contact\",\"PopUpUri\":\"" + constAccountUrl + "/app/contacts/25\"}"), records.Last()));
            // Progress is 20 then 25, which counts contacts fetched in API pages of 20, including
            // the three without a phone. It does not count the 22 records returned or the portions
            // of 10. The total is -1 because it is unknown.
            Assert.Equal(new[] { "Reading Data from Contacts: 20 of -1", "Reading Data from Contacts: 25 of -1" }, _progress);
        }

        [Fact]
        public void ReadNextDataLogsTheApiRefusalAndEndsWithoutRecords() {
            // A wrong key yields no records, yet reading must still finish, or readAll would loop
            // forever.
            Assert.Empty(readAll(constSettings.Replace("stand-in-api-key", "wrong-key")));
            Assert.Contains("Error: API responds with message \"You are not authorized to access this file: wrong api_key\"", _log);
        }

        [Fact]
        public void PrepareForReadStartsUnfinished() {
            readAll(constSettings);
            // A second PrepareForRead after a completed read has to reset FinishedReading.
            _datasource.PrepareForRead();
            Assert.False(_datasource.FinishedReading);
        }

        [Fact]
        public void PrepareForPreviewIsRefused() {
            // This datasource refuses preview mode outright.
            Assert.Throws<NotSupportedException>(() => _datasource.PrepareForPreview(10));
        }
    }
}
