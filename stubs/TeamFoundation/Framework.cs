// Stand-in for the framework services of the Team Foundation Server client library
// (Microsoft.TeamFoundation.Framework.Client and .Common): project collections and identities,
// answered from the users, groups and collections in TfsServer.xml.
namespace Microsoft.TeamFoundation.Framework.Common
{
    /// <summary>
    /// What ReadIdentity searches by.
    /// </summary>
    public enum IdentitySearchFactor
    {
        /// <summary>
        /// A user's account name.
        /// </summary>
        AccountName,

        /// <summary>
        /// A group's name (or a user's display name).
        /// </summary>
        DisplayName,

        /// <summary>
        /// The administrators group of the collection with the given instance id.
        /// </summary>
        AdministratorsGroup
    }

    /// <summary>
    /// Which memberships ReadIdentity gives (all are direct here).
    /// </summary>
    public enum MembershipQuery
    {
        /// <summary>
        /// All memberships.
        /// </summary>
        Expanded
    }

    /// <summary>
    /// ReadIdentity options.
    /// </summary>
    public enum ReadIdentityOptions
    {
        /// <summary>
        /// No option.
        /// </summary>
        None
    }
}

namespace Microsoft.TeamFoundation.Framework.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.TeamFoundation.Client;
    using Microsoft.TeamFoundation.Framework.Common;

    /// <summary>
    /// Lists the server's project collections.
    /// </summary>
    public interface ITeamProjectCollectionService
    {
        /// <summary>
        /// Gives all project collections.
        /// </summary>
        /// <returns>the collections.</returns>
        IList<TeamProjectCollection> GetCollections();
    }

    /// <summary>
    /// Reads users and groups.
    /// </summary>
    public interface IIdentityManagementService
    {
        /// <summary>
        /// Finds one identity.
        /// </summary>
        /// <param name="factor">what to search by.</param>
        /// <param name="factorValue">value searched for.</param>
        /// <param name="queryMembership">memberships to give.</param>
        /// <param name="readOptions">options.</param>
        /// <returns>the identity, or null when there is none.</returns>
        TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions);
    }

    /// <summary>
    /// The server's catalog root, present once the connection is authenticated.
    /// </summary>
    public class CatalogNode
    {
        /// <summary>
        /// Initializes a new instance of the CatalogNode class.
        /// </summary>
        internal CatalogNode()
        {
        }
    }

    /// <summary>
    /// One project collection of the server.
    /// </summary>
    public class TeamProjectCollection
    {
        /// <summary>
        /// Initializes a new instance of the TeamProjectCollection class.
        /// </summary>
        /// <param name="name">collection name.</param>
        internal TeamProjectCollection(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the collection's name.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// Names an identity.
    /// </summary>
    public class IdentityDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the IdentityDescriptor class.
        /// </summary>
        /// <param name="identifier">identifier.</param>
        internal IdentityDescriptor(string identifier)
        {
            this.Identifier = identifier;
        }

        /// <summary>
        /// Gets the identifier: a group's id, a user's account name.
        /// </summary>
        public string Identifier { get; }
    }

    /// <summary>
    /// A user or a group.
    /// </summary>
    public class TeamFoundationIdentity
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationIdentity class.
        /// </summary>
        /// <param name="displayName">display name.</param>
        /// <param name="identifier">identifier.</param>
        /// <param name="memberOf">groups it belongs to.</param>
        private TeamFoundationIdentity(string displayName, string identifier, IdentityDescriptor[] memberOf)
        {
            this.DisplayName = displayName;
            this.Descriptor = new IdentityDescriptor(identifier);
            this.MemberOf = memberOf;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        public IdentityDescriptor Descriptor { get; }

        /// <summary>
        /// Gets the descriptors of the groups it belongs to.
        /// </summary>
        public IdentityDescriptor[] MemberOf { get; }

        /// <summary>
        /// Builds a user's identity.
        /// </summary>
        /// <param name="root">root element of the data file.</param>
        /// <param name="user">user element, or null.</param>
        /// <returns>the identity, or null.</returns>
        internal static TeamFoundationIdentity FromUser(XElement root, XElement user)
        {
            if (user == null)
            {
                return null;
            }

            IdentityDescriptor[] groups = user.Elements("MemberOf")
                .Select(membership => ServerFile.Group(root, membership.Value))
                .Where(group => group != null)
                .Select(group => new IdentityDescriptor((string)group.Attribute("Id")))
                .ToArray();
            return new TeamFoundationIdentity((string)user.Attribute("DisplayName"), (string)user.Attribute("AccountName"), groups);
        }

        /// <summary>
        /// Builds a group's identity.
        /// </summary>
        /// <param name="group">group element, or null.</param>
        /// <returns>the identity, or null.</returns>
        internal static TeamFoundationIdentity FromGroup(XElement group)
        {
            return group == null ? null : new TeamFoundationIdentity((string)group.Attribute("Name"), (string)group.Attribute("Id"), new IdentityDescriptor[0]);
        }
    }

    /// <summary>
    /// The services a TfsConfigurationServer gives; each call checks the connection again.
    /// </summary>
    internal class ServerServices : ITeamProjectCollectionService, IIdentityManagementService
    {
        /// <summary>
        /// Server connection.
        /// </summary>
        private readonly TfsConfigurationServer server;

        /// <summary>
        /// Initializes a new instance of the ServerServices class.
        /// </summary>
        /// <param name="server">server connection.</param>
        internal ServerServices(TfsConfigurationServer server)
        {
            this.server = server;
        }

        /// <inheritdoc/>
        public IList<TeamProjectCollection> GetCollections()
        {
            return this.server.Read(root => ServerFile.Collections(root).Select(collection => new TeamProjectCollection((string)collection.Attribute("Name"))).ToList());
        }

        /// <inheritdoc/>
        public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership, ReadIdentityOptions readOptions)
        {
            return this.server.Read(root =>
            {
                switch (factor)
                {
                    case IdentitySearchFactor.AccountName:
                        return TeamFoundationIdentity.FromUser(root, ServerFile.Named(ServerFile.Users(root), "AccountName", factorValue));

                    case IdentitySearchFactor.DisplayName:
                        XElement group = ServerFile.Group(root, factorValue);
                        return group != null ? TeamFoundationIdentity.FromGroup(group) : TeamFoundationIdentity.FromUser(root, ServerFile.Named(ServerFile.Users(root), "DisplayName", factorValue));

                    default:
                        Guid instanceId;
                        XElement collection = Guid.TryParse(factorValue, out instanceId)
                            ? ServerFile.Collections(root).FirstOrDefault(candidate => Guid.Parse((string)candidate.Attribute("InstanceId")) == instanceId)
                            : null;
                        return collection == null ? null : TeamFoundationIdentity.FromGroup(ServerFile.Group(root, (string)collection.Attribute("AdministratorsGroup")));
                }
            });
        }
    }
}
