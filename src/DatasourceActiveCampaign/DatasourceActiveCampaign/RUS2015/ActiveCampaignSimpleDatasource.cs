/*
 * Turns ActiveCampaign contacts into flat phone records for the host datasource framework.
 * DatasourceInitialize validates and completes the JSON settings, and DatasourcePrepareForRead
 * starts at the first endpoint. Each DatasourceReadNextData call pulls raw records through the
 * base class, converts them, drops those without a phone number and returns one portion. Endpoints
 * are walked with an enumerator, which moves to the next endpoint once the base reports the
 * current one finished. Progress from the base is forwarded through an event handler that adds
 * per-endpoint counts to running totals.
 */
using BravaLor.Datasources.ActiveCampaign.RUS2015.API;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Events;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BravaLor.Datasources.ActiveCampaign.RUS2015 {
    public class ActiveCampaignSimpleDatasource : ActiveCampaignDatasourceBase {
        
        #region constant variables
        private const string constIdentifier = "Identifier";
        private const string constDisplayName = "DisplayName";
        private const string constPhoneNumber = "PhoneNumber";
        private const string constPhoneLabel = "PhoneLabel";
        private const string constType = "Type";
        private const string constPopUpUri = "PopUpUri";
        #endregion

        #region private class variables
        private ActiveCampaignSimpleSettings _settings;
        /// <summary>
        /// Current endpoint; valid only after DatasourcePrepareForRead has moved it onto the first
        /// item.
        /// </summary>
        private IEnumerator<ActiveCampaignEndpoint> _endpointEnumerator;
        private List<ActiveCampaignSimplePhoneRecord> _data;
        private bool _endpointsDone;
        private int _endpointProgress;
        /// <summary>
        /// Nullable; adding a null endpoint total, which is what the base reports, makes the sum
        /// null.
        /// </summary>
        private int? _endpointTotalRecords;
        private int _progress;
        private int? _totalRecords;
        #endregion

        /// <summary>
        /// Builds a record from a contact token. PhoneKey names both the JSON property read as the
        /// number and the label, and the pop-up link points at the contact's page under Url.
        /// </summary>
        private class ActiveCampaignContactSimplePhoneRecord : ActiveCampaignSimplePhoneRecord {
            #region Constructor
            public ActiveCampaignContactSimplePhoneRecord(JToken Contact, string PhoneKey, string Url) : base(Contact) {
                PhoneLabel = PhoneKey;
                JToken phone = Contact[PhoneKey];
                if (phone != null) {
                    PhoneNumber = phone.ToString();
                }
                JToken name = Contact[$"name"];
                if (name != null) {
                    DisplayName = name.ToString();
                }

                Type = "Contact";
                UriBuilder popupUri = new UriBuilder(Url);
                // Identifier is already set here because the base constructor runs first; if the
                // contact had no id, the path ends in an empty segment.
                popupUri.Path = $"app/contacts/{Identifier}";
                PopUpUri = popupUri.Uri.ToString();
            }
            #endregion
        }
        /// <summary>
        /// Holds the id read from the token; a missing id leaves Identifier null.
        /// </summary>
        private class ActiveCampaignSimplePhoneRecord {
            #region Constructor
            public ActiveCampaignSimplePhoneRecord(JToken Entity) {
                JToken id = Entity[$"id"];
                if (id != null) {
                    identifier = id.ToString();
                }
            }
            #endregion

            #region Poperties
            public string Identifier { get { return identifier; } }
            public string PhoneLabel { get; set; }
            public string PhoneNumber { get; set; }
            public string DisplayName { get; set; }
            public string Type { get; set; }
            public string PopUpUri { get; set; }
            #endregion

            #region internal class variables
            private readonly string identifier;
            #endregion
        }

        #region Datasource
        /// <summary>
        /// Returns the endpoint names as a string array.
        /// </summary>
        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest) {
            return Endpoints.Select(e => e.Name).ToArray();
        }

        /// <summary>
        /// AccountUrl and ApiKey are required, and a missing ApiUrl falls back to AccountUrl. The
        /// completed settings are serialized and returned, so the caller gets the defaulted ApiUrl.
        /// </summary>
        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport) {
            #region Deserialize JSON and check Settings
            _settings = JsonConvert.DeserializeObject<ActiveCampaignSimpleSettings>(JsonDatasourceSettings);
            if (_settings == null) {
                throw new ArgumentException($"Invalid ActiveCampaign settings.");
            }
            if (_settings.AccountUrl == null) {
                throw new ArgumentNullException($"AccountUrl");
            }
            if (_settings.ApiUrl == null) {
                _settings.ApiUrl = _settings.AccountUrl;
            }
            if (_settings.ApiKey == null) {
                throw new ArgumentNullException($"ApiKey");
            }

            #endregion

            // Progress events raised by the base during ReadNextData go to the handler that
            // combines them into overall progress.
            OnEndpointProgressInfo += ActiveCampaignSimpleDatasource_OnEndpointProgressInfo;

            return JsonConvert.SerializeObject(_settings);
        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields() {
            return createDatasourceFields();
        }

        protected override void DatasourcePrepareForPreview(int PreviewSize) {
            throw new NotSupportedException("Preview is not supported.");
        }

        protected override void DatasourcePrepareForRead() {
            #region Initialize progress variables
            _data = new List<ActiveCampaignSimplePhoneRecord>();
            _endpointProgress = 0;
            _endpointTotalRecords = 0;
            _progress = 0;
            _totalRecords = 0;
            #endregion
            _endpointsDone = false;
            // Positions on the first endpoint and initializes it; DatasourceReadNextData relies on
            // this because it reads Current without moving first.
            _endpointEnumerator = Endpoints.GetEnumerator();
            _endpointEnumerator.MoveNext();
            initializeEndpoint(_endpointEnumerator.Current);
        }

        protected override int DatasourceGetTotalRecords() {
            return -1;
        }

        protected override IEnumerable<object> DatasourceReadNextData(int Portion) {
            // Loops because records without a phone number are dropped, so one base read may yield
            // fewer than Portion usable records.
            while (_data.Count < Portion && !_endpointsDone) {
                string endpointName = _endpointEnumerator.Current.Name;
                IEnumerable<JToken> endpointData = ReadNextData(Portion);

                // Only Contacts data is converted; records read under any other endpoint name are
                // discarded.
                if (endpointData != null && endpointName == "Contacts") {
                    foreach (var item in endpointData) {
                        addIfValidRecord(new ActiveCampaignContactSimplePhoneRecord(item, "phone", _settings.AccountUrl));
                    }
                }

                // Moving on runs Initialize in the base again for the next endpoint; when none
                // remain, the outer loop stops.
                if (FinishedReadingEndpoint) {
                    if (_endpointEnumerator.MoveNext()) {
                        initializeEndpoint(_endpointEnumerator.Current);
                    } else {
                        _endpointsDone = true;
                    }
                }
            }

            int total = _data.Count();
            int count = Portion;
            // Same slicing as in the base: at most Portion records are returned. Reading is marked
            // finished only when all endpoints are done and the buffer has shrunk to within one
            // portion.
            if (total <= Portion) {
                count = total;
                if (_endpointsDone) {
                    FinishedReading = true;
                }
            }

            List<ActiveCampaignSimplePhoneRecord> returnList = _data.GetRange(0, count);
            _data.RemoveRange(0, count);

            return returnList;
        }

        /// <summary>
        /// After this, DatasourcePrepareForRead must run again before any further read.
        /// </summary>
        protected override void DatasourceFinalize() {
            _data = null;
        }
        #endregion

        #region internal class methods
        private void addIfValidRecord(ActiveCampaignSimplePhoneRecord record) {
            if (!string.IsNullOrEmpty(record.PhoneNumber)) {
                _data.Add(record);
            }
        }

        /// <summary>
        /// Overall progress is the records from finished endpoints plus the current endpoint's
        /// count; e.g. 40 done earlier and 15 now reports 55. The total is null whenever either
        /// part is null.
        /// </summary>
        private void ActiveCampaignSimpleDatasource_OnEndpointProgressInfo(object sender, DatasourceEndpointProgressInfoEventArgs e) {
            _endpointProgress = e.Progress;
            _endpointTotalRecords = e.TotalRecords;
            fireProgressInfo($"Reading Data from {_endpointEnumerator.Current.Name}", _progress + _endpointProgress, _totalRecords + _endpointTotalRecords);
        }

        /// <summary>
        /// Each field's identifier and label are the same constant, equal to the name of a record
        /// property. The phone number is typed as Telephone and the pop-up link as a URL.
        /// </summary>
        private IEnumerable<DatasourceField> createDatasourceFields() {
            return new List<DatasourceField> {
                new DatasourceField {
                    Identifier = constIdentifier,
                    FieldLabel = constIdentifier,
                    FieldType = DatasourceFieldType.String
                },
                new DatasourceField {
                    Identifier = constDisplayName,
                    FieldLabel = constDisplayName,
                    FieldType = DatasourceFieldType.Unicode
                },
                new DatasourceField {
                    Identifier = constPhoneNumber,
                    FieldLabel = constPhoneNumber,
                    FieldType = DatasourceFieldType.Telephone
                },
                new DatasourceField {
                    Identifier = constPhoneLabel,
                    FieldLabel = constPhoneLabel,
                    FieldType = DatasourceFieldType.String
                },
                new DatasourceField {
                    Identifier = constType,
                    FieldLabel = constType,
                    FieldType = DatasourceFieldType.String
                },
                new DatasourceField {
                    Identifier = constPopUpUri,
                    FieldLabel = constPopUpUri,
                    FieldType = DatasourceFieldType.UniformResourceLocator
                }
            };
        }

        /// <summary>
        /// Folds the previous endpoint's last progress and total into the running sums before the
        /// next endpoint reports. On the first call both are still zero from
        /// DatasourcePrepareForRead.
        /// </summary>
        private void initializeEndpoint(ActiveCampaignEndpoint ActiveCampaignEndpoint) {
            fireLog(DatasourceLogLevel.Trace, $"Read data from Endpoint \"{ActiveCampaignEndpoint.Name}\"");
            Initialize(_settings, ActiveCampaignEndpoint);

            _progress += _endpointProgress;
            _totalRecords += _endpointTotalRecords;
        }
        #endregion
    }
}
