/*
 * Status envelope read from each JSON API reply; result_code 1 marks success.
 */
namespace BravaLor.Datasources.ActiveCampaign.RUS2015.API {
    public class ApiResponse {
        public string result_message { get; set; }
        public int result_code { get; set; }
        public string result_output { get; set; }
    }
}
