/*
 * Holds login data. Credential subclasses each carry one identity provider's fields, tagged with
 * an IdP name. UserModel holds the signed-in user's state. SetupOptions holds the values supplied
 * at setup. UserModel counts a non-empty comboId as logged in, and Clear resets it to the
 * logged-out defaults.
 */
using System;
using UnityEngine;

namespace _Combo
{
    [_Core.IdP("valtetix")]
    public class ValtetixCredential : Credential
    {
        public String userId;
        public String token;
        public String mobile;
    }

    [_Core.IdP("taptap")]
    public class TaptapCredential : Credential
    {
        public String kid;
        public String macKey;
        public Int32 ageRange;
        public String name;
    }

    [_Core.IdP("lenovo")]
    public class LenovoCredential : Credential
    {
        public String st;
        public Boolean isAuthened;
        public Int32 age;
    }
    public class Credential
    {
        public Credential() { }
    }

    public class UserModel
    {
        public String comboId = "";
        public String idp = "";
        public String identityToken = "";
        public String externalId = "";
        public String externalName = "";
        /// <summary>
        /// Starts as true, and Clear sets it back to true.
        /// </summary>
        public Boolean realNameRequired = true;
        public String realNameTicket = "";
        public Int32 expiresAt;

        /// <summary>
        /// Null means no value; Clear restores null.
        /// </summary>
        public Int32? fangchenmiTtl = null;

        public Boolean IsLogin()
        {
            // Logged in means comboId differs from the empty string it starts as and that Clear
            // restores.
            return comboId != "";
        }

        /// <summary>
        /// Resets every field except idp, which keeps the last provider.
        /// </summary>
        public void Clear()
        {
            comboId = "";
            externalId = "";
            externalName = "";
            identityToken = "";
            expiresAt = 0;
            realNameRequired = true;
            realNameTicket = "";
            fangchenmiTtl = null;
        }
    }

    public class SetupOptions
    {
        public String gameId;
        public String publishableKey;
        public String endpoint;
        public String unitySdkVersion;
        public String unityVersion;
    }
}
