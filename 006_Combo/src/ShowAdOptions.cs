/*
 * Options for ShowAd, naming a placement and a scenario by string id.
 */
namespace Combo
{
    public class ShowAdOptions : Serializable
    {
        public string placementId;
        public string scenarioId;
    }
}
