/*
 * Pairs an endpoint's display name with the API action it requests.
 */
namespace BravaLor.Datasources.ActiveCampaign.RUS2015 {
    public class ActiveCampaignEndpoint {
        public string Name { get; set; }
        public string ApiAction { get; set; }
    }
}
