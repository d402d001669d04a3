// Stand-in for TapTap's sign-in SDK: signs the local user in with a token and profile derived from the client id.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TapTap.Common;

namespace TapTap.Login
{
    public static class TapLogin
    {
        private static string clientId;
        private static bool cancelNextLogin;
        private static AccessToken currentToken;

        public static void Init(string clientID, bool isCn, bool roundCorner)
        {
            clientId = clientID;
        }

        /// <summary>
        /// Signs in the user of this machine; fails with a TapException before Init or when a test
        /// asked for the next sign-in to be cancelled.
        /// </summary>
        public static async Task<AccessToken> Login()
        {
            if (string.IsNullOrEmpty(clientId))
            {
                throw new TapException((int)TapErrorCode.ERROR_CODE_UNINITIALIZED, "TapLogin is not initialized");
            }
            if (cancelNextLogin)
            {
                cancelNextLogin = false;
                throw new TapException((int)TapErrorCode.ERROR_CODE_LOGIN_CANCEL, "login cancelled");
            }
            currentToken = new AccessToken
            {
                kid = Hash("kid", clientId, User()),
                accessToken = Hash("access", clientId, User()),
                tokenType = "mac",
                macKey = Hash("mac", clientId, User()),
                macAlgorithm = "hmac-sha-1"
            };
            return currentToken;
        }

        public static async Task<AccessToken> GetAccessToken()
        {
            return currentToken;
        }

        public static async Task<Profile> GetProfile()
        {
            if (currentToken == null)
            {
                return null;
            }
            return new Profile
            {
                name = Environment.UserName,
                avatar = "",
                openid = Hash("openid", clientId, User()),
                unionid = Hash("unionid", User()),
                email = "",
                emailVerified = false
            };
        }

        public static void Logout()
        {
            currentToken = null;
        }

        /// <summary>For tests only: the next Login fails as if the user closed the sign-in window.</summary>
        public static void CancelNextLogin()
        {
            cancelNextLogin = true;
        }

        private static string User()
        {
            return Environment.UserName + "@" + Environment.MachineName;
        }

        private static string Hash(params string[] parts)
        {
            using (var sha = SHA256.Create())
            {
                byte[] digest = sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join(":", parts)));
                return BitConverter.ToString(digest, 0, 16).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
