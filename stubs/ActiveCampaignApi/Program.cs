// Stand-in for ActiveCampaign's API: answers GET /admin/api.php with api_action=contact_list, 20 contacts a page,
// from the contacts JSON file named by --Contacts, for the key named by --ApiKey.
using System.Text.Json.Nodes;

const int pageLimit = 20;
var app = WebApplication.Create(args);
var contacts = JsonNode.Parse(File.ReadAllText(app.Configuration["Contacts"])).AsArray();
string apiKey = app.Configuration["ApiKey"];

app.MapGet("/admin/api.php", (string api_action, string api_key, int page) => {
    var answer = new JsonObject { ["result_code"] = 0, ["result_output"] = "json" };
    var pageContacts = contacts.Skip(pageLimit * (page - 1)).Take(pageLimit).ToList();
    if (api_key != apiKey) {
        answer["result_message"] = "You are not authorized to access this file: wrong api_key";
    } else if (api_action != "contact_list") {
        answer["result_message"] = $"Unknown api_action \"{api_action}\"";
    } else if (pageContacts.Count == 0) {
        answer["result_message"] = $"Failed: Nothing is returned for page {page}";
    } else {
        for (int i = 0; i < pageContacts.Count; i++) {
            answer[$"{i}"] = pageContacts[i].DeepClone();
        }
        answer["result_code"] = 1;
        answer["result_message"] = "Success: Something is returned";
    }
    return Results.Text(answer.ToJsonString(), "application/json");
});

app.Run();
