// Stand-in for the scan platform's API wrapper library: the credential, proxy and data-reading
// part shared by ResultsAPIWrapper and UploadAPIWrapper. Nothing goes over a network; every call
// reads the XML files in the "PlatformData" folder of the current working folder.
namespace com.lanbenia.apiwrapper
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Credentials, proxy and data access shared by the platform API wrappers.
    /// </summary>
    public abstract class ApiWrapperBase
    {
        /// <summary>
        /// Name of the data folder, looked up in the current working folder at each call.
        /// </summary>
        private const string DataFolderName = "PlatformData";

        /// <summary>
        /// User name or API id set by the last SetUp*Credentials call.
        /// </summary>
        private string credentialName;

        /// <summary>
        /// Password or API key set by the last SetUp*Credentials call.
        /// </summary>
        private string credentialSecret;

        /// <summary>
        /// True when the credentials are an API id and key, false for a user name and password.
        /// </summary>
        private bool isApiCredential;

        /// <summary>
        /// Gets the proxy set by the last SetUpProxy call. Kept only; no request is ever sent.
        /// </summary>
        protected IWebProxy Proxy { get; private set; }

        /// <summary>
        /// Sets user credentials (a user name and password of the account).
        /// </summary>
        /// <param name="user">The user name</param>
        /// <param name="password">The password</param>
        public void SetUpCredentials(string user, string password)
        {
            this.credentialName = user;
            this.credentialSecret = password;
            this.isApiCredential = false;
        }

        /// <summary>
        /// Sets user credentials from the network credential that <paramref name="credentials"/> gives.
        /// </summary>
        /// <param name="credentials">The credentials</param>
        public void SetUpCredentials(ICredentials credentials)
        {
            NetworkCredential credential = credentials == null ? null : credentials.GetCredential(new Uri("https://localhost/"), "Basic");
            this.SetUpCredentials(credential == null ? null : credential.UserName, credential == null ? null : credential.Password);
        }

        /// <summary>
        /// Sets API credentials (an API id and key of the account).
        /// </summary>
        /// <param name="id">The API id</param>
        /// <param name="key">The API key</param>
        public void SetUpApiCredentials(string id, string key)
        {
            this.credentialName = id;
            this.credentialSecret = key;
            this.isApiCredential = true;
        }

        /// <summary>
        /// Sets a proxy with credentials.
        /// </summary>
        /// <param name="host">The proxy host</param>
        /// <param name="port">The proxy port</param>
        /// <param name="user">The proxy user name</param>
        /// <param name="password">The proxy password</param>
        public void SetUpProxy(string host, string port, string user, string password)
        {
            this.SetUpProxy(host, port);
            this.Proxy.Credentials = new NetworkCredential(user, password);
        }

        /// <summary>
        /// Sets a proxy without credentials.
        /// </summary>
        /// <param name="host">The proxy host</param>
        /// <param name="port">The proxy port</param>
        public void SetUpProxy(string host, string port)
        {
            this.Proxy = new WebProxy(host, int.Parse(port, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Sets the proxy.
        /// </summary>
        /// <param name="webProxy">The proxy</param>
        public void SetUpProxy(IWebProxy webProxy)
        {
            this.Proxy = webProxy;
        }

        /// <summary>
        /// Reads Account.xml, checks the credentials against its users (user credentials) or its
        /// API ids (API credentials) and returns the account id.
        /// </summary>
        /// <returns>The account id</returns>
        /// <exception cref="WebException">Without inner exception when the credentials match
        /// none; with the cause as inner exception when the data can't be read.</exception>
        protected string Authenticate()
        {
            XElement account = LoadData("Account.xml").Root;
            string accountId = (string)account.Attribute("account_id");
            if (account.Name.LocalName != "account" || string.IsNullOrEmpty(accountId))
            {
                throw DataError("Account.xml", new InvalidDataException("Expected <account account_id=...>."));
            }

            bool matches = this.isApiCredential
                ? account.Elements("apicredential").Any(c => this.Matches(c, "id", "key"))
                : account.Elements("user").Any(u => this.Matches(u, "name", "password"));
            if (!matches)
            {
                throw new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
            }

            return accountId;
        }

        /// <summary>
        /// Loads AppBuilds.xml, the account's application builds, with the account id set on its root.
        /// </summary>
        /// <param name="accountId">The account id from <see cref="Authenticate"/></param>
        /// <returns>The root element, &lt;applicationbuilds&gt;</returns>
        protected static XElement LoadAppBuilds(string accountId)
        {
            XElement appBuilds = LoadData("AppBuilds.xml").Root;
            if (appBuilds.Name.LocalName != "applicationbuilds")
            {
                throw DataError("AppBuilds.xml", new InvalidDataException("Expected <applicationbuilds>."));
            }

            appBuilds.SetAttributeValue("account_id", accountId);
            return appBuilds;
        }

        /// <summary>
        /// Loads one file of the data folder.
        /// </summary>
        /// <param name="fileName">File name inside the data folder</param>
        /// <returns>The parsed document</returns>
        /// <exception cref="WebException">With the cause as inner exception when the file can't be read.</exception>
        protected static XDocument LoadData(string fileName)
        {
            string path = Path.Combine(Environment.CurrentDirectory, DataFolderName, fileName);
            try
            {
                return XDocument.Load(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                throw DataError(fileName, ex);
            }
        }

        /// <summary>
        /// Builds the exception for platform data that can't be read.
        /// </summary>
        /// <param name="fileName">The data file</param>
        /// <param name="cause">The cause, kept as inner exception</param>
        /// <returns>The exception to throw</returns>
        protected static WebException DataError(string fileName, Exception cause)
        {
            return new WebException("Platform data " + fileName + " can't be read: " + cause.Message, cause);
        }

        /// <summary>
        /// Whether a credential element carries the configured name and secret.
        /// </summary>
        private bool Matches(XElement element, string nameAttribute, string secretAttribute)
        {
            return this.credentialName != null && this.credentialSecret != null
                && string.Equals((string)element.Attribute(nameAttribute), this.credentialName, StringComparison.Ordinal)
                && string.Equals((string)element.Attribute(secretAttribute), this.credentialSecret, StringComparison.Ordinal);
        }
    }
}
