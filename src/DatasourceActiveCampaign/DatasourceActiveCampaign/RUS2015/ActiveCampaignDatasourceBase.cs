/*
 * Pages through an ActiveCampaign JSON API action over HTTPS and hands the records out in portions
 * of the caller's size. A subclass calls Initialize with settings and an endpoint, then calls
 * ReadNextData repeatedly until FinishedReadingEndpoint turns true. ReadNextData fetches pages
 * through ApiGetRequest and apiRequest into a shared buffer and returns records from its front.
 * Fetching stops at a short page or an error. Page number, progress count and buffer are
 * per-endpoint state, and each Initialize resets them.
 */
using BravaLor.Datasources.ActiveCampaign.RUS2015.API;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace BravaLor.Datasources.ActiveCampaign.RUS2015 {
    public abstract class ActiveCampaignDatasourceBase : DatasourceBase {

        #region Constructor
        /// <summary>
        /// Contacts is the only endpoint registered; its API action is contact_list.
        /// </summary>
        public ActiveCampaignDatasourceBase() {
            _endpoints = new List<ActiveCampaignEndpoint>();
            _endpoints.Add(new ActiveCampaignEndpoint {
                Name = "Contacts",
                ApiAction = "contact_list"
            });
        }
        #endregion

        #region Properties
        public IEnumerable<ActiveCampaignEndpoint> Endpoints {
            get { return _endpoints; }
        }

        protected bool FinishedReadingEndpoint {
            get { return _finishedReadingEndpoint; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Must be called before ReadNextData, and again for each endpoint; it discards any
        /// buffered records and restarts paging at page 1.
        /// </summary>
        protected void Initialize(ActiveCampaignSettingsBase Settings, ActiveCampaignEndpoint Endpoint) {
            _unprocessedData = new List<JToken>();
            _finishedReadingEndpoint = false;
            _finishedDownloading = false;
            _settings = Settings;
            _endpoint = Endpoint;
            _page = 1;
            _progress = 0;
        }

        protected IEnumerable<JToken> ReadNextData(int Portion) {

            // Keeps fetching whole pages until the buffer can fill the requested portion or no
            // more pages will come.
            while (_unprocessedData.Count < Portion && !_finishedDownloading) {

                List<JToken> receivedData = new List<JToken>();
                System.Threading.Thread.Sleep(200); // to avoid to much traffic in a certain time

                JToken response = ApiGetRequest(
                        DomainUrl: _settings.ApiUrl,
                        ApiAction: _endpoint.ApiAction,
                        ApiKey: _settings.ApiKey,
                        Page: _page,
                        PageSize: constApiPageLimit);
                if (response != null) {
                    if (response.Type == JTokenType.Object) {

                        ApiResponse apiResponse = response.ToObject<ApiResponse>();
                        if (apiResponse.result_code == 1) {
                            // Records arrive as object properties named "0", "1", and so on.
                            // Reading stops at the first missing index, so a page gives at most 20
                            // records.
                            for (int i = 0; i < constApiPageLimit; i++) {
                                JToken record = response[$"{i}"];
                                if (record == null) {
                                    break;
                                }
                                receivedData.Add(record);

                                _progress++;
                            }
                            fireDatasourceEndpointProgressInfo(
                                Progress: _progress,
                                TotalRecords: null);
                        } else {
                            // A non-success code ends downloading for this endpoint; records
                            // already buffered are still returned.
                            fireLog(DatasourceLogLevel.Error, $"API responds with message \"{apiResponse.result_message}\"");
                            _finishedDownloading = true;
                        }
                    } else {
                        fireLog(DatasourceLogLevel.Error, $"Unexpected results from API");
                        _finishedDownloading = true;
                    }
                } else {
                    fireLog(DatasourceLogLevel.Error, $"No result from API");
                    _finishedDownloading = true;
                    // Leaves the loop at once, so the short-page check below is skipped.
                    break;
                }

                // A page with fewer than 20 records is taken as the last one; e.g. pages of 20, 20
                // and then 7 records mean three requests and 47 records in total.
                if (receivedData.Count() < constApiPageLimit) {
                    _finishedDownloading = true;
                } else {
                    _page++;
                }

                _unprocessedData.AddRange(receivedData);
            }

            int total = _unprocessedData.Count();
            int count = Portion;
            // Example: with 47 buffered and Portion 50, all 47 are returned, and because
            // downloading has finished the endpoint is marked finished. With 60 buffered, 50 are
            // returned and 10 stay for the next call.
            if (total <= Portion) {
                count = total;
                if (_finishedDownloading) {
                    _finishedReadingEndpoint = true;
                }
            }

            List<JToken> returnList = _unprocessedData.GetRange(0, count);
            _unprocessedData.RemoveRange(0, count);

            return returnList;
        }
        #endregion

        #region private class variables
        private const int constApiPageLimit = 20;
        private const string constApiEndpoint = "/admin/api.php";

        private ActiveCampaignSettingsBase _settings;
        private ActiveCampaignEndpoint _endpoint;

        private List<ActiveCampaignEndpoint> _endpoints;
        private List<JToken> _unprocessedData;
        private int _page = 1;
        private int _progress;
        private bool _finishedDownloading;
        private bool _finishedReadingEndpoint;

        /// <summary>
        /// Returns the parsed JSON body. Every failure is rethrown as InvalidOperationException, so
        /// errors leave ReadNextData as exceptions rather than as a null response.
        /// </summary>
        private JToken ApiGetRequest(string DomainUrl, string ApiAction, string ApiKey, int Page, int PageSize) {
            try {
                var request = apiRequest(DomainUrl, ApiAction, ApiKey, Page, PageSize);
                request.Method = "GET";

                using (var httpsResponseStream = request.GetResponse().GetResponseStream())
                using (var streamReader = new System.IO.StreamReader(httpsResponseStream)) {

                    var data = streamReader.ReadToEnd();
                    fireLog(DatasourceLogLevel.Debug, $"Response from json API: {data}");
                    return JToken.Parse(data);
                }
            } catch (WebException e) {
                fireLog(DatasourceLogLevel.Error, $"API request failed with message:{e.Message}");
                var errorResponse = e.Response;
                // An HTTP error status can still carry a body, which is logged and put into the
                // exception message.
                if (errorResponse != null) {
                    using (var streamReader = new System.IO.StreamReader(errorResponse.GetResponseStream())) {

                        var data = streamReader.ReadToEnd();
                        fireLog(DatasourceLogLevel.Error, $"Response from json API: {data}");
                        throw new InvalidOperationException($"API request failed with response: {data}");
                    }
                }
                throw new InvalidOperationException($"API request failed with message: {e.Message}");
            } catch (Exception e) {
                throw new InvalidOperationException($"API Request failed with exception: {e.Message}");
            }
        }

        /// <summary>
        /// Keeps DomainUrl's host but forces https on port 443 and replaces any path with
        /// /admin/api.php. Any query already in DomainUrl is kept, and the API parameters are added
        /// to it.
        /// </summary>
        private HttpWebRequest apiRequest(string DomainUrl, string ApiAction, string ApiKey, int Page, int PageSize) {
            UriBuilder url = new UriBuilder(DomainUrl) {
                Scheme = "https",
                Port = 443,
                Path = constApiEndpoint
            };

            var query = HttpUtility.ParseQueryString(url.Query);
            query["api_action"] = ApiAction;
            query["api_key"] = ApiKey;
            query["api_output"] = "json";
            query["ids"] = "ALL";
            query["full"] = "1";
            query["page"] = Page.ToString();
            url.Query = query.ToString();

            return (HttpWebRequest)WebRequest.Create(url.Uri);
        }
        #endregion
    }
}
