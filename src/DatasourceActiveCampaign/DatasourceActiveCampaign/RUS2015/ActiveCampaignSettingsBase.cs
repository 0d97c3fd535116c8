/*
 * Connection settings: account URL for links, plus API URL and key for requests.
 */
namespace BravaLor.Datasources.ActiveCampaign.RUS2015 {
    public class ActiveCampaignSettingsBase {
        public string AccountUrl { get; set; }
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
    }
}
