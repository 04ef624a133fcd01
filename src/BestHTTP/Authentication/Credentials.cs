using System;

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Transport class for any kind of authentication
    /// </summary>
    public sealed class Credentials
    {
        /// <summary>
        /// Type of the authentication
        /// </summary>
        public AuthenticationTypes Type { get; private set; }

        /// <summary>
        /// Username
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Leaves Type as Unknown.
        /// </summary>
        public Credentials(string userName, string password)
            :this(AuthenticationTypes.Unknown, userName, password)
        {
        }

        /// <summary>
        /// Stores the values as given, with no checks. Null names or passwords are kept.
        /// </summary>
        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            this.Type = type;
            this.UserName = userName;
            this.Password = password;
        }
    }
}
