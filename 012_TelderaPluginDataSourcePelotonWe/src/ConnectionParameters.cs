/*
 * Holds the settings for reaching a WellView database through one of several connection types,
 * keeping each password as an encrypted byte array that is turned back into text only when its
 * property is read. Setters pass new values to ArgumentValidator, and IsValid checks that the
 * fields the chosen type needs are filled in. The class serializes itself through GetObjectData
 * and the protected constructor under fixed string keys. The constructor reads each key on its own
 * and keeps the field's default when a key cannot be read, so data lacking some keys still loads.
 * GetDeepCopy reuses this round trip to clone an instance.
 */
using System;
using System.Runtime.Serialization;
using Teldera.Utility;

namespace Teldera.Plugin.DataSource.PelotonWellView
{
    [Serializable]
    public class ConnectionParameters : ISerializable
    {
        /// <summary>
        /// These key names are shared by GetObjectData and the deserializing constructor; renaming
        /// one makes values saved under the old name load as the field default.
        /// </summary>
        private const string CONNECTION_TYPE_KEY = "connectionType";
        private const string CONNECTION_STRING_KEY = "connectionString";
        private const string FILENAME_KEY = "filename";
        private const string SQL_SERVER_KEY = "sqlServer";
        private const string SQL_SERVER_DATABASE_KEY = "sqlServerDatabase";
        private const string TRUSTED_CONNECTION_KEY = "trustedConnection";
        private const string USERNAME_KEY = "username";
        private const string PASSWORD_KEY = "password";
        private const string LIBRARY_FILENAME_KEY = "libraryFilename";
        private const string LIBRARY_PASSWORD_KEY = "libraryPassword";
        private const string UDL_FILENAME_KEY = "udlFilename";
        private const string UDL_PASSWORD_KEY = "udlPassword";

        /// <summary>
        /// These defaults apply both to a fresh instance and to any key the deserializing
        /// constructor cannot read, so a new instance is Oracle with every string empty and is not
        /// valid until a connection string is set.
        /// </summary>
        private ConnectionType connectionType = ConnectionType.Oracle;
        private string connectionString = string.Empty;
        private string filename = string.Empty;
        private string sqlServer = string.Empty;
        private string sqlServerDatabase = string.Empty;
        private bool trustedConnection = false;
        private string username = string.Empty;
        /// <summary>
        /// This holds the encrypted form of the password; an empty array stands for no password,
        /// and the getter returns that as an empty string without calling DecryptData.
        /// </summary>
        private byte[] password = new byte[0];
        private string libraryFilename = string.Empty;
        private byte[] libraryPassword = new byte[0];
        private string udlFilename = string.Empty;
        private byte[] udlPassword = new byte[0];

        public ConnectionParameters()
        {
        }

        /// <summary>
        /// Chaining to the parameterless constructor runs every field initializer first. Each read
        /// below then overwrites one default inside its own try, so a single absent or mistyped
        /// entry does not stop the rest from loading.
        /// </summary>
        protected ConnectionParameters(SerializationInfo info, StreamingContext context) : this()
        {
            // The type is first read as the enum; if that throws, it is read as an Int32 and cast,
            // so a value stored as a plain integer is still accepted, and if both reads fail the
            // Oracle default stays.
            try
            {
                connectionType = (ConnectionType)info.GetValue(CONNECTION_TYPE_KEY, typeof(ConnectionType));
            }
            catch (Exception)
            {
                try
                {
                    connectionType = (ConnectionType)info.GetInt32(CONNECTION_TYPE_KEY);
                }
                catch (Exception)
                {
                }
            }

            try
            {
                connectionString = info.GetString(CONNECTION_STRING_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                filename = info.GetString(FILENAME_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                sqlServer = info.GetString(SQL_SERVER_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                sqlServerDatabase = info.GetString(SQL_SERVER_DATABASE_KEY);
            }
            catch (Exception)
            {
            }

            // A missing or unreadable entry leaves trustedConnection at false.
            try
            {
                trustedConnection = info.GetBoolean(TRUSTED_CONNECTION_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                username = info.GetString(USERNAME_KEY);
            }
            catch (Exception)
            {
            }

            // The stored value is the encrypted bytes, so nothing is decrypted on load; GetType of
            // the current field simply supplies typeof(byte[]).
            try
            {
                password = (byte[])info.GetValue(PASSWORD_KEY, password.GetType());
            }
            catch (Exception)
            {
            }

            try
            {
                libraryFilename = info.GetString(LIBRARY_FILENAME_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                libraryPassword = (byte[])info.GetValue(LIBRARY_PASSWORD_KEY, libraryPassword.GetType());
            }
            catch (Exception)
            {
            }

            try
            {
                udlFilename = info.GetString(UDL_FILENAME_KEY);
            }
            catch (Exception)
            {
            }

            try
            {
                udlPassword = (byte[])info.GetValue(UDL_PASSWORD_KEY, libraryPassword.GetType());
            }
            catch (Exception)
            {
            }
        }

        public ConnectionType ConnectionType
        {
            get { return connectionType; }
            set
            {
                ArgumentValidator.ValidateEnumConstant(value, "ConnectionType");
                connectionType = value;
            }
        }

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "ConnectionString");
                connectionString = value;
            }
        }

        public string Filename
        {
            get { return filename; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "Filename");
                filename = value;
            }
        }

        public string SqlServer
        {
            get { return sqlServer; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "SqlServer");
                sqlServer = value;
            }
        }

        public string SqlServerDatabase
        {
            get { return sqlServerDatabase; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "SqlServerDatabase");
                sqlServerDatabase = value;
            }
        }

        public bool TrustedConnection
        {
            get { return trustedConnection; }
            set { trustedConnection = value; }
        }

        public string Username
        {
            get { return username; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "Username");
                username = value;
            }
        }

        public string Password
        {
            // Only a non-empty encrypted array is decrypted. This matches the setter, which stores
            // an empty array for an empty value instead of encrypting it.
            get
            {
                if (password.Length > 0)
                {
                    return CryptUtility.DecryptData(password);
                }
                return string.Empty;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "Password");
                // For example, setting "abc" stores the output of CryptData, while setting ""
                // stores a zero-length array, so the getter later returns "" with no decrypt call.
                if (value.Length > 0)
                {
                    password = CryptUtility.CryptData(value);
                }
                else
                {
                    password = new byte[0];
                }
            }
        }

        public string LibraryFilename
        {
            get { return libraryFilename; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "LibraryFilename");
                libraryFilename = value;
            }
        }

        /// <summary>
        /// This uses the same encrypt-on-set, decrypt-on-get scheme as Password, over its own byte
        /// array.
        /// </summary>
        public string LibraryPassword
        {
            get
            {
                if (libraryPassword.Length > 0)
                {
                    return CryptUtility.DecryptData(libraryPassword);
                }
                return string.Empty;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "LibraryPassword");
                if (value.Length > 0)
                {
                    libraryPassword = CryptUtility.CryptData(value);
                }
                else
                {
                    libraryPassword = new byte[0];
                }
            }
        }

        public string UdlFilename
        {
            get { return udlFilename; }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "UdlFilename");
                udlFilename = value;
            }
        }

        /// <summary>
        /// This follows the same encrypt-on-set, decrypt-on-get scheme as Password, with an empty
        /// value stored as a zero-length array.
        /// </summary>
        public string UdlPassword
        {
            get
            {
                if (udlPassword.Length > 0)
                {
                    return CryptUtility.DecryptData(udlPassword);
                }
                return string.Empty;
            }
            set
            {
                ArgumentValidator.ValidateNotNull(value, "UdlPassword");
                if (value.Length > 0)
                {
                    udlPassword = CryptUtility.CryptData(value);
                }
                else
                {
                    udlPassword = new byte[0];
                }
            }
        }

        /// <summary>
        /// Every field is written under its key, with passwords as their encrypted bytes and the
        /// connection type as the enum value that the constructor's first read expects.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(CONNECTION_TYPE_KEY, connectionType);
            info.AddValue(CONNECTION_STRING_KEY, connectionString);
            info.AddValue(FILENAME_KEY, filename);
            info.AddValue(SQL_SERVER_KEY, sqlServer);
            info.AddValue(SQL_SERVER_DATABASE_KEY, sqlServerDatabase);
            info.AddValue(TRUSTED_CONNECTION_KEY, trustedConnection);
            info.AddValue(USERNAME_KEY, username);
            info.AddValue(PASSWORD_KEY, password);
            info.AddValue(LIBRARY_FILENAME_KEY, libraryFilename);
            info.AddValue(LIBRARY_PASSWORD_KEY, libraryPassword);
            info.AddValue(UDL_FILENAME_KEY, udlFilename);
            info.AddValue(UDL_PASSWORD_KEY, udlPassword);
        }

        /// <summary>
        /// Only the fields the chosen connection type uses are checked: Access needs filename,
        /// Oracle needs connectionString, and SqlServer needs both sqlServer and sqlServerDatabase.
        /// For example, SqlServer with a server but an empty database gives false, and any other
        /// connection type gives false.
        /// </summary>
        public bool IsValid()
        {
            return (connectionType == ConnectionType.Access && !StringUtility.IsNullOrEmpty(filename)) || (connectionType == ConnectionType.Oracle && !StringUtility.IsNullOrEmpty(connectionString)) || (connectionType == ConnectionType.SqlServer && !StringUtility.IsNullOrEmpty(sqlServer) && !StringUtility.IsNullOrEmpty(sqlServerDatabase));
        }

        /// <summary>
        /// The copy comes from a serialize-and-deserialize round trip, which for this ISerializable
        /// class goes through GetObjectData and the protected constructor. A new field must
        /// therefore be handled in both, or the copy will hold its default. Encrypted passwords
        /// carry over as bytes.
        /// </summary>
        public ConnectionParameters GetDeepCopy()
        {
            return SerializationUtility.SerializeAndDeserialize(this);
        }
    }
}
