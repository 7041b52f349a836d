// Stand-in for the exception types of the Team Foundation Server client library that the
// project's catch clauses name. Every one derives from ApplicationException through
// TeamFoundationServerException; siblings never derive from each other.
namespace Microsoft.TeamFoundation
{
    using System;

    /// <summary>
    /// Base of the errors raised by the server stand-in.
    /// </summary>
    public class TeamFoundationServerException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationServerException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public TeamFoundationServerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for an unknown user or a wrong password.
    /// </summary>
    public class TeamFoundationServerUnauthorizedException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationServerUnauthorizedException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public TeamFoundationServerUnauthorizedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for an address that is not the server's or one of its collections.
    /// </summary>
    public class TeamFoundationServiceUnavailableException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationServiceUnavailableException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public TeamFoundationServiceUnavailableException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Invalid request to the server (named by the callers' catch clauses; never raised here).
    /// </summary>
    public class TeamFoundationServerInvalidRequestException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationServerInvalidRequestException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public TeamFoundationServerInvalidRequestException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Invalid server name (named by the callers' catch clauses; never raised here).
    /// </summary>
    public class TeamFoundationInvalidServerNameException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the TeamFoundationInvalidServerNameException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public TeamFoundationInvalidServerNameException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>
    /// Lost connection to the work item store (named by the callers' catch clauses; never raised here).
    /// </summary>
    public class ConnectionException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the ConnectionException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public ConnectionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for a query that cannot be run and for saving a work item with invalid fields.
    /// </summary>
    public class ValidationException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the ValidationException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public ValidationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for a project or work item that does not exist.
    /// </summary>
    public class DeniedOrNotExistException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the DeniedOrNotExistException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public DeniedOrNotExistException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for a work item type the project does not have.
    /// </summary>
    public class WorkItemTypeDeniedOrNotExistException : DeniedOrNotExistException
    {
        /// <summary>
        /// Initializes a new instance of the WorkItemTypeDeniedOrNotExistException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public WorkItemTypeDeniedOrNotExistException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Raised for a field the work item type does not have.
    /// </summary>
    public class FieldDefinitionNotExistException : TeamFoundationServerException
    {
        /// <summary>
        /// Initializes a new instance of the FieldDefinitionNotExistException class.
        /// </summary>
        /// <param name="message">exception message.</param>
        public FieldDefinitionNotExistException(string message)
            : base(message)
        {
        }
    }
}
