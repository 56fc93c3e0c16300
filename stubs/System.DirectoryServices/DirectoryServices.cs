// Stand-in for System.DirectoryServices (Windows-only ADSI): DirectoryEntry, its NativeObject bind,
// AuthenticationTypes and DirectoryServicesCOMException, as far as ADHelperCmdlet uses them.
// The bind is a real LDAP simple bind of the entry's user (by DN) through System.DirectoryServices.Protocols, also for
// AuthenticationTypes.Secure (Negotiate under ADSI); Encryption asks for LDAPS.
namespace System.DirectoryServices
{
    using System.DirectoryServices.Protocols;
    using System.Net;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Only two flags exist here. System.DirectoryServices also defines None, SecureSocketsLayer,
    /// ReadonlyServer and more.
    /// </summary>
    [Flags]
    public enum AuthenticationTypes
    {
        Secure = 1,
        Encryption = 2,
    }

    public class DirectoryEntry : IDisposable
    {
        private readonly string path;
        private readonly string username;
        private readonly string password;
        private readonly AuthenticationTypes authenticationType;
        private LdapConnection connection;

        public DirectoryEntry(string path, string username, string password)
            : this(path, username, password, AuthenticationTypes.Secure)
        {
        }

        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            this.path = path;
            this.username = username;
            this.password = password;
            this.authenticationType = authenticationType;
        }

        // Binds "LDAP://host[:port][/...]" as the entry's user (LDAPS when Encryption is asked for) and returns the bound connection, which Dispose closes.
        public object NativeObject
        {
            get
            {
                var uri = new Uri(this.path);
                bool ssl = this.authenticationType.HasFlag(AuthenticationTypes.Encryption);
                int port = uri.Port > 0 ? uri.Port : ssl ? 636 : 389;
                var connection = new LdapConnection(new LdapDirectoryIdentifier(uri.Host, port), new NetworkCredential(this.username, this.password), AuthType.Basic);
                connection.SessionOptions.ProtocolVersion = 3;
                connection.SessionOptions.SecureSocketLayer = ssl;

                try
                {
                    connection.Bind();
                    return this.connection = connection;
                }
                catch (LdapException exception) when (exception.ErrorCode < 81)
                {
                    // Result codes below 81 come from the server (81 and up are the client's own, e.g. server down).
                    connection.Dispose();
                    throw new DirectoryServicesCOMException($"{exception.ErrorCode}: {exception.Message} {exception.ServerErrorMessage}".TrimEnd(), exception);
                }
            }
        }

        // Closes the bound connection, as disposing an ADSI entry releases its bind.
        public void Dispose()
        {
            this.connection?.Dispose();
            this.connection = null;
        }
    }

    public class DirectoryServicesCOMException : COMException
    {
        public DirectoryServicesCOMException(string extendedErrorMessage, Exception inner)
            : base(extendedErrorMessage, inner)
        {
            this.ExtendedErrorMessage = extendedErrorMessage;
        }

        public string ExtendedErrorMessage { get; }
    }
}
