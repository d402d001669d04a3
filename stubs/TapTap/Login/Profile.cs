// Stand-in for TapTap's sign-in SDK: the profile of a signed-in user.
using Newtonsoft.Json;

namespace TapTap.Login
{
    public class Profile
    {
        public string name;
        public string avatar;
        public string openid;
        public string unionid;
        public string email;
        public bool emailVerified;

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
