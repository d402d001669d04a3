/*
 * Produces Authorization header values, computed anew on every Get call.
 */
using System;
using System.Text;

namespace _Core
{
    /// <summary>
    /// Gives the value of the Authorization header.
    /// </summary>
    public abstract class HttpAuth
    {
        public abstract string Get();
    }

    public class HttpBasicAuth : HttpAuth
    {
        private readonly string username;
        private readonly string password;

        public HttpBasicAuth(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public override string Get()
        {
            // A null username or password joins as empty text, so a null password gives the Base64
            // of "name:".
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }
    }
}
