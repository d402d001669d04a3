/*
 * Data shapes for TapTap's login token and user profile. Newtonsoft.Json fills them from the JSON
 * that TapTapLogin gets by calling ToJson on the SDK's objects, so each JsonProperty name must
 * match a key in that JSON. [Preserve] keeps Unity's code stripping from removing these types.
 */
using UnityEngine.Scripting;
using Newtonsoft.Json;

[Preserve]
public class TapTapLoginResult : _Core.Serializable
{
    [JsonProperty("kid")]
    public string kid;

    [JsonProperty("accessToken")]
    public string accessToken;

    [JsonProperty("tokenType")]
    public string tokenType;

    [JsonProperty("macKey")]
    public string macKey;

    [JsonProperty("macAlgorithm")]
    public string macAlgorithm;

}
[Preserve]
public class TapTapProfile : _Core.Serializable
{
    [JsonProperty("name")]
    public string name;

    [JsonProperty("avatar")]
    public string avatar;

    [JsonProperty("openid")]
    public string openid;

    [JsonProperty("unionid")]
    public string unionid;

    [JsonProperty("email")]
    public string email;

    [JsonProperty("emailVerified")]
    public string emailVerified;
}
