using System;
using System.Reflection;

namespace _Core
{
    /// <summary>
    /// Names the identity provider a credential class belongs to, as the server spells it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IdPAttribute : Attribute
    {
        public string Idp { get; }

        public IdPAttribute(string idp)
        {
            Idp = idp;
        }
    }

    public static class AttributeUtils
    {
        /// <summary>
        /// Null for a null credential or a class without [IdP].
        /// </summary>
        public static string GetIdp(_Combo.Credential credential)
        {
            return credential?.GetType().GetCustomAttribute<IdPAttribute>()?.Idp;
        }
    }
}
