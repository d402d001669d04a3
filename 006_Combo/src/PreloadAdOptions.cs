/*
 * Options for PreloadAd, naming a placement and a scenario by string id.
 */
namespace Combo
{
    public class PreloadAdOptions : Serializable
    {
        public string placementId;
        public string scenarioId;
    }
}
