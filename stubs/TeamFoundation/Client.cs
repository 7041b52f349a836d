// Stand-in for the connection classes of the Team Foundation Server client library
// (Microsoft.TeamFoundation.Client): every call checks the address and the credentials against
// TfsServer.xml in the current working folder.
namespace Microsoft.TeamFoundation.Client
{
    using System;
    using System.Net;
    using System.Xml.Linq;
    using Microsoft.TeamFoundation.Framework.Client;

    /// <summary>
    /// Connection to the server as a whole.
    /// </summary>
    public class TfsConfigurationServer
    {
        /// <summary>
        /// Server address.
        /// </summary>
        private readonly Uri uri;

        /// <summary>
        /// Caller's credentials.
        /// </summary>
        private readonly ICredentials credentials;

        /// <summary>
        /// Initializes a new instance of the TfsConfigurationServer class; nothing is checked yet.
        /// </summary>
        /// <param name="uri">server address.</param>
        /// <param name="credentials">credentials (a NetworkCredential).</param>
        public TfsConfigurationServer(Uri uri, ICredentials credentials)
        {
            this.uri = uri;
            this.credentials = credentials;
        }

        /// <summary>
        /// Gets the server's catalog node: null until EnsureAuthenticated succeeds.
        /// </summary>
        public CatalogNode CatalogNode { get; private set; }

        /// <summary>
        /// Checks the address and the credentials.
        /// </summary>
        public void EnsureAuthenticated()
        {
            this.Read(root => root);
            this.CatalogNode = new CatalogNode();
        }

        /// <summary>
        /// Gives a server service: ITeamProjectCollectionService or IIdentityManagementService.
        /// </summary>
        /// <typeparam name="T">service interface.</typeparam>
        /// <returns>the service, or null for another type.</returns>
        public T GetService<T>()
        {
            bool known = typeof(T) == typeof(ITeamProjectCollectionService) || typeof(T) == typeof(IIdentityManagementService);
            return known ? (T)(object)new ServerServices(this) : default(T);
        }

        /// <summary>
        /// Reads the data file after checking the address and the credentials.
        /// </summary>
        /// <typeparam name="T">answer type.</typeparam>
        /// <param name="reader">computes the answer from the root element.</param>
        /// <returns>the reader's answer.</returns>
        internal T Read<T>(Func<XElement, T> reader)
        {
            return ServerFile.Read(root =>
            {
                if (ServerFile.RelativePath(root, this.uri).Length > 0)
                {
                    throw new TeamFoundationServiceUnavailableException(this.uri + " is not the address of a Team Foundation Server.");
                }

                ServerFile.Authenticate(root, this.uri, this.credentials);
                return reader(root);
            });
        }
    }

    /// <summary>
    /// Builds server connections with the process's default credentials.
    /// </summary>
    public static class TfsConfigurationServerFactory
    {
        /// <summary>
        /// Gives a connection to a server with the default credentials.
        /// </summary>
        /// <param name="uri">server address.</param>
        /// <returns>the connection.</returns>
        public static TfsConfigurationServer GetConfigurationServer(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            return new TfsConfigurationServer(uri, CredentialCache.DefaultCredentials);
        }
    }

    /// <summary>
    /// Connection to one project collection: the server's URL alone means its first collection,
    /// the server's URL followed by "/name" means that collection.
    /// </summary>
    public class TfsTeamProjectCollection
    {
        /// <summary>
        /// Collection address.
        /// </summary>
        private readonly Uri uri;

        /// <summary>
        /// Caller's credentials.
        /// </summary>
        private readonly ICredentials credentials;

        /// <summary>
        /// Initializes a new instance of the TfsTeamProjectCollection class; nothing is checked
        /// until the collection is used.
        /// </summary>
        /// <param name="uri">collection address.</param>
        /// <param name="credentials">credentials (a NetworkCredential).</param>
        public TfsTeamProjectCollection(Uri uri, ICredentials credentials)
        {
            this.uri = uri;
            this.credentials = credentials;
        }

        /// <summary>
        /// Gets the collection's instance id.
        /// </summary>
        public Guid InstanceId => this.Read((collection, user) => Guid.Parse((string)collection.Attribute("InstanceId")));

        /// <summary>
        /// Gets the identity of the credentials' user.
        /// </summary>
        public TeamFoundationIdentity AuthorizedIdentity => this.Read((collection, user) => TeamFoundationIdentity.FromUser(collection.Document.Root, user));

        /// <summary>
        /// Reads the data file after checking the address, the credentials and the collection.
        /// </summary>
        /// <typeparam name="T">answer type.</typeparam>
        /// <param name="reader">computes the answer from the collection and user elements.</param>
        /// <returns>the reader's answer.</returns>
        internal T Read<T>(Func<XElement, XElement, T> reader)
        {
            return ServerFile.Read(root =>
            {
                XElement user;
                XElement collection = ServerFile.Collection(root, this.uri, this.credentials, out user);
                return reader(collection, user);
            });
        }

        /// <summary>
        /// Changes the collection's element in the data file after the same checks as Read.
        /// </summary>
        /// <param name="change">alters the collection element.</param>
        internal void Update(Action<XElement> change)
        {
            ServerFile.Update(root => change(ServerFile.Collection(root, this.uri, this.credentials, out _)));
        }
    }
}
