// Stand-in for TapTap's sign-in SDK: the access token of a signed-in user.
using Newtonsoft.Json;

namespace TapTap.Login
{
    public class AccessToken
    {
        public string kid;
        public string accessToken;
        public string tokenType;
        public string macKey;
        public string macAlgorithm;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
