using System.Collections.Generic;
using ThinkingData.Analytics;

namespace Combo.Core
{
    /// <summary>
    /// The SDK's analytics instance: started before setup so that its distinct id travels in the
    /// setup extras; super properties come from the setup result.
    /// </summary>
    internal static class ThinkingDataManager
    {
        private const string AppId = "combo_sdk";
        private const string ServerUrl = "https://analytics.gamesdk.example";

        internal static void Setup()
        {
            TDAnalytics.Init(AppId, ServerUrl);
        }

        internal static void PutExtraWithDistinctId(Dictionary<string, object> extra)
        {
            extra["thinking_data_distinct_id"] = TDAnalytics.GetDistinctId(AppId);
        }

        internal static void SetSuperProperties(Dictionary<string, object> superProperties)
        {
            TDAnalytics.SetSuperProperties(superProperties, AppId);
        }
    }
}
