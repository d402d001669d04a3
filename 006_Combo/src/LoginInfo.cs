/*
 * Login details: comboId, identityToken and idp strings, returned by GetLoginInfo and inside
 * LoginResult.
 */
using System;

namespace Combo
{
    [Serializable]
    public class LoginInfo : Serializable
    {
        public string comboId;
        public string identityToken;
        public string idp;
    }
}
