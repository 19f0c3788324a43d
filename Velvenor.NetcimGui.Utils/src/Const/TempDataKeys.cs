/*
 * Holds the string keys for TempData entries carried between requests: error and alert messages,
 * the selected action, selected host group and host ids, and a passed-on model.
 */
using System.Web;

namespace Velvenor.NetcimGui.Utils.Const
{
    public static class TempDataKeys
    {
        public const string ErrorMsg = "error_message";
        public const string AlertMsg = "alert_message";
        public const string SelectedAction = "selected_action";
        public const string SelectedHostGroupIds = "selected_host_group_ids";
        public const string SelectedHostIds = "selected_host_ids";
        public const string TransmitedModel = "transmited_model";
    }
}
