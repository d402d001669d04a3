/*
 * Payload for Login callbacks, wrapping a single LoginInfo.
 */
using System;

namespace Combo
{
    [Serializable]
    public class LoginResult : Serializable
    {
        public LoginInfo loginInfo;
    }
}
