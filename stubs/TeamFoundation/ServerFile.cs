// Stand-in for the Team Foundation Server itself: its whole state is the file TfsServer.xml in the
// current working folder, read and written here under one lock. Nothing is cached between calls.
namespace Microsoft.TeamFoundation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    /// <summary>
    /// Access to the server's data file.
    /// </summary>
    internal static class ServerFile
    {
        /// <summary>
        /// The one lock every read and write of the file is made under.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Gets the data file's path, resolved at each access.
        /// </summary>
        private static string FilePath => Path.Combine(Environment.CurrentDirectory, "TfsServer.xml");

        /// <summary>
        /// Reads the file and hands its root element to a reader.
        /// </summary>
        /// <typeparam name="T">answer type.</typeparam>
        /// <param name="reader">computes the answer from the root element.</param>
        /// <returns>the reader's answer.</returns>
        internal static T Read<T>(Func<XElement, T> reader)
        {
            lock (FileLock)
            {
                return reader(Load().Root);
            }
        }

        /// <summary>
        /// Reads the file, lets a change alter its root element and writes it back.
        /// </summary>
        /// <param name="change">alters the root element; if it throws, nothing is written.</param>
        internal static void Update(Action<XElement> change)
        {
            lock (FileLock)
            {
                XDocument document = Load();
                change(document.Root);
                document.Save(FilePath);
            }
        }

        /// <summary>
        /// Gives the part of an address below the server's URL: empty for the server itself.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <param name="uri">address asked for.</param>
        /// <returns>the path below the server URL, without slashes at its ends.</returns>
        internal static string RelativePath(XElement root, Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            string server = ((string)root.Attribute("Url")).TrimEnd('/');
            string address = Uri.UnescapeDataString(uri.AbsoluteUri).TrimEnd('/');
            if (address.Equals(server, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            if (address.StartsWith(server + "/", StringComparison.OrdinalIgnoreCase))
            {
                return address.Substring(server.Length).Trim('/');
            }

            throw new TeamFoundationServiceUnavailableException("No Team Foundation Server answers at " + address + ".");
        }

        /// <summary>
        /// Finds the user that the credentials name, checking the password.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <param name="uri">address the credentials are for.</param>
        /// <param name="credentials">credentials given by the caller.</param>
        /// <returns>the user's element.</returns>
        internal static XElement Authenticate(XElement root, Uri uri, ICredentials credentials)
        {
            NetworkCredential credential = credentials?.GetCredential(uri, "Basic");
            XElement user = credential == null ? null : Named(Users(root), "AccountName", credential.UserName);
            if (user == null || (string)user.Attribute("Password") != credential.Password)
            {
                throw new TeamFoundationServerUnauthorizedException("Access to " + uri + " is denied: unknown user or wrong password.");
            }

            return user;
        }

        /// <summary>
        /// Finds the collection an address names (the server's URL alone names the first one),
        /// after checking the credentials.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <param name="uri">collection address.</param>
        /// <param name="credentials">credentials given by the caller.</param>
        /// <param name="user">the authenticated user's element.</param>
        /// <returns>the collection's element.</returns>
        internal static XElement Collection(XElement root, Uri uri, ICredentials credentials, out XElement user)
        {
            string name = RelativePath(root, uri);
            user = Authenticate(root, uri, credentials);
            XElement collection = name.Length == 0 ? Collections(root).FirstOrDefault() : Named(Collections(root), "Name", name);
            if (collection == null)
            {
                throw new TeamFoundationServiceUnavailableException("The server has no project collection " + name + ".");
            }

            return collection;
        }

        /// <summary>
        /// Gives the user elements.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <returns>users.</returns>
        internal static IEnumerable<XElement> Users(XElement root) => root.Elements("Users").Elements("User");

        /// <summary>
        /// Gives the collection elements.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <returns>collections.</returns>
        internal static IEnumerable<XElement> Collections(XElement root) => root.Elements("Collections").Elements("Collection");

        /// <summary>
        /// Finds a group by name.
        /// </summary>
        /// <param name="root">root element.</param>
        /// <param name="name">group name.</param>
        /// <returns>the group's element, or null.</returns>
        internal static XElement Group(XElement root, string name) => Named(root.Elements("Groups").Elements("Group"), "Name", name);

        /// <summary>
        /// Finds the first element whose attribute equals a value, ignoring case.
        /// </summary>
        /// <param name="elements">elements to search.</param>
        /// <param name="attribute">attribute name.</param>
        /// <param name="value">value looked for.</param>
        /// <returns>the element, or null.</returns>
        internal static XElement Named(IEnumerable<XElement> elements, string attribute, string value) =>
            elements.FirstOrDefault(element => string.Equals((string)element.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Loads the data file; a missing file is a server that does not answer.
        /// </summary>
        /// <returns>the document.</returns>
        private static XDocument Load()
        {
            if (!File.Exists(FilePath))
            {
                throw new TeamFoundationServiceUnavailableException("The server's data file " + FilePath + " does not exist.");
            }

            return XDocument.Load(FilePath);
        }
    }
}
