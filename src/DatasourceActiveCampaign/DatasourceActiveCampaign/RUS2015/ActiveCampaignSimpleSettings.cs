/*
 * Settings type for the simple datasource; adds nothing to the base settings.
 */
namespace BravaLor.Datasources.ActiveCampaign.RUS2015 {
    class ActiveCampaignSimpleSettings : ActiveCampaignSettingsBase {
    }
}
