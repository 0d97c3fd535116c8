/*
 * Shape of one contact record: identifier, email, phone and name fields.
 */
namespace BravaLor.Datasources.ActiveCampaign.RUS2015.API {
    public class Contact {
        public string id { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string name { get; set; }
    }
}
