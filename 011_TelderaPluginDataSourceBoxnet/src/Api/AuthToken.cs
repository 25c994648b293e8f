namespace Teldera.Plugin.DataSource.Boxnet.Api
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Authorisation token that is needed to call the Box.net api functions.
    /// </summary>
    [Serializable]
    public class AuthToken : ISerializable
    {
        private const string TOKEN_SERIALIZATION_KEY = "token";
        private const string USER_SERIALIZATION_KEY = "user";

        /// <summary>
        /// Authorisation token (you should store it in your application and pass it in every api call)
        /// </summary>
        private string token;

        /// <summary>
        /// User
        /// </summary>
        private User user;

        /// <summary>
        /// The default AuthToken constructor.
        /// </summary>
        /// <remarks>Used by the serializer.</remarks>
        public AuthToken()
        {
        }

        /// <summary>
        /// An AuthToken constructor that restores the token and the user.
        /// </summary>
        /// <param name="info">The serilization info parameters.</param>
        /// <param name="context">The streaming context.</param>
        /// <remarks>Used by the serializer.</remarks>
        protected AuthToken(SerializationInfo info, StreamingContext context)
        {
            // The keys read here must match those written in GetObjectData. Changing either side
            // stops previously serialized tokens from being restored.
            this.token = info.GetString(Strings.Get(977128340));
            // The user is stored as an object rather than as text, so User has to be serializable
            // as well for the round trip to work.
            this.user = (User) info.GetValue(Strings.Get(977128433), typeof (User));
        }

        /// <summary>
        /// Initializes a new instance of the AuthToken class.
        /// </summary>
        /// <param name="authToken">The AuthToken.</param>
        /// <param name="user">The user.</param>
        public AuthToken(string authToken, User user)
        {
            this.token = authToken;
            this.user = user;
        }

        /// <summary>
        /// Gets or sets the authToken used to do authorised api calls.
        /// </summary>
        public string Token
        {
            get { return this.token; }
            set { this.token = value; }
        }

        /// <summary>
        /// Gets or sets the logged in user.
        /// </summary>
        public User User
        {
            get { return this.user; }
            set { this.user = value; }
        }

        /// <summary>
        /// Converts a XML structure into an Authorisation Token.
        /// </summary>
        /// <param name="node">A valid XML structure.</param>
        /// <returns>An Authorisation Token object.</returns>
        /// <exception cref="BoxnetFormatException">When the structure of the XML is wrong.</exception>
        internal static AuthToken ParseFromXml(XmlNode node)
        {
            // The token is filled only after both nodes are found. A missing node throws
            // BoxnetFormatException, so a half-filled token is never returned.
            AuthToken token = new AuthToken();

            // Get auth_token.
            XmlNode auth_token = node.SelectSingleNode(Strings.Get(977128390));
            // An auth_token node that is present but empty is accepted and gives an empty Token.
            if (auth_token == null)
                throw new BoxnetFormatException(Strings.Get(977128407));
            token.Token = auth_token.InnerText;

            // Get user.
            XmlNode user = node.SelectSingleNode(Strings.Get(977128433));
            if (user == null)
                throw new BoxnetFormatException(Strings.Get(977128444));
            // The user element is looked up with the same string id that GetObjectData uses as the
            // user's serialization key.
            token.User = User.Deserialize(user);

            return token;
        }

        /// <summary>
        /// The method called when serializing an Authorisation Token.
        /// </summary>
        /// <param name="info">The serialization info parameters.</param>
        /// <param name="context">The streaming context.</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keep these keys in step with the serialization constructor, or stored tokens can no
            // longer be read back.
            info.AddValue(Strings.Get(977128340), this.token);
            info.AddValue(Strings.Get(977128433), this.user);
        }
    }
}
