/*
 * Connects the plugin to a Team Foundation Server. It checks the connection settings, opens a work
 * item store for one project collection and project, files scan findings as work items of the type
 * named by Constants.IssueType, and moves existing items between states. All methods share static
 * fields: ServerUri, the configuration server, the team project collection, the WorkItemStore and
 * the current Project. The order of calls therefore matters: ServerUri must be set before a
 * configuration server is built, and ConfigureWorkItemStore or ValidateProject must fill store and
 * project before CreateFlawWorkItem can create anything. The validation methods return a
 * KeyValuePair whose key is a message for the user (empty on success) and whose value is the pass
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Lanbenia.Plugins.TfsPlugins.Common;
using Lanbenia.Plugins.TfsPlugins.Components.Data;
using Attachment = Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment;
using TeamFoundationException = Lanbenia.Plugins.TfsPlugins.Common.TeamFoundationException;

namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// TfsApiWrapper class. To interact with the Team Foundation Server
    /// </summary>
    public static class TfsApiWrapper
    {
        /// <summary>
        /// Logger Hook.
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(TfsApiWrapper));

        /// <summary>
        /// Team foundation server.
        /// </summary>
        private static TfsConfigurationServer teamFoundationServer;

        /// <summary>
        /// Store.
        /// </summary>
        private static WorkItemStore store;

        /// <summary>
        /// Project.
        /// </summary>
        private static Project project;

        /// <summary>
        /// Team Project Collection.
        /// </summary>
        private static TfsTeamProjectCollection teamProjectCollection;

        /// <summary>
        /// Project Collection Uri.
        /// </summary>
        private static Uri projectCollectionUri;

        /// <summary>
        /// Gets or sets server Uri.
        /// </summary>
        /// <value>Server Uri.</value>
        public static Uri ServerUri { get; set; }

        /// <summary>
        /// configure the team foundation server
        /// </summary>
        /// <param name="credentials">credentials which needs to be validated</param>
        public static void ConfigureTeamFoundationServer(ICredentials credentials)
        {
            // RetrieveTeamFoundationServer reads ServerUri, so ServerUri has to be set before this
            // call. The server it returns is kept in the shared field, and
            // ValidateProjectCollection reuses it instead of reconnecting.
            try
            {
                // On an unauthorized error the exception is logged and swallowed, and the server
                // RetrieveTeamFoundationServer assigned before EnsureAuthenticated threw is
                // dropped. Callers cannot tell success from failure here.
                teamFoundationServer = RetrieveTeamFoundationServer(credentials);
            }
            catch (TeamFoundationServerUnauthorizedException exception)
            {
                // Clearing the field sends ValidateProjectCollection back to opening a fresh
                // connection with the credentials it is given, rather than reusing the server
                // whose authentication just failed.
                teamFoundationServer = null;
                Logger.Error(exception.Message);
            }
        }

        /// <summary>
        /// configure the work item store
        /// </summary>
        /// <param name="credentials">credentials which needs to be validated</param>
        /// <param name="projectCollection">user input project collection</param>
        /// <param name="teamProject">user input team project</param>
        /// <param name="application">application name</param>
        public static void ConfigureWorkItemStore(ICredentials credentials, string projectCollection, string teamProject, string application)
        {
            // Any exception from building the URI, the collection, the store or the project lookup
            // is rethrown as the plugin's own TeamFoundationException, the Common type named by
            // the using alias. Only the message is carried over, so callers see neither the
            // original exception type nor its stack.
            try
            {
                if (!string.IsNullOrEmpty(projectCollection))
                {
                    // The collection URI is the text of ServerUri with a slash and the collection
                    // name appended. For example, a server URI whose path ends in tfs plus the
                    // collection DefaultCollection gives a path ending in tfs/DefaultCollection.
                    projectCollectionUri = new Uri(ServerUri + "/" + projectCollection);
                    // The collection is kept in the shared field, and RetrieveWorkItemStore and
                    // RetrieveLoggedInUser later build on it.
                    teamProjectCollection = new TfsTeamProjectCollection(projectCollectionUri, credentials);
                }
                else
                {
                    // With no collection name, the shared field is not replaced, so a collection
                    // left by an earlier call, if any, is still used below to open the store.
                    Logger.Error(Resource.UnableToFindProjectCollectionMessage + application);
                }

                if (teamProjectCollection != null)
                {
                    // The store is opened with WorkItemStoreFlags.BypassRules. The same flag is
                    // used in RetrieveWorkItemStore, so every store this class creates is opened
                    // the same way.
                    store = new WorkItemStore(teamProjectCollection, WorkItemStoreFlags.BypassRules);
                    if (store != null)
                    {
                        if (!string.IsNullOrEmpty(teamProject))
                        {
                            // Sets the shared project field that CreateFlawWorkItem reads to find
                            // the flaw work item type.
                            project = store.Projects[teamProject];
                        }
                        else
                        {
                            Logger.Error(Resource.UnableToFindProjectMessage + application);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new TeamFoundationException(exception.Message);
            }
        }

        /// <summary>
        /// To create Flaw WorkItem
        /// </summary>
        /// <param name="issue">Issue Work Item.</param>
        /// <returns>MessageStatus.</returns>
        public static string CreateFlawWorkItem(FlawWorkItem issue)
        {
            WorkItemType workItemType = null;
            var statusMessage = string.Empty;
            // Collects the local paths of the attached image files so they can be deleted once the
            // work item is saved.
            var fileName = new Collection<string>();

            // Only the four exception types caught below are logged and turned into an empty
            // status message. Any other exception propagates to the caller.
            try
            {
                // A null issue returns the empty status message without contacting the server.
                if (issue != null)
                {
                    Logger.Info(Resource.RetrieveTeamFoundationServerProjectMessage);

                    // Retrieving work item is Lanbenia flaw
                    if (project != null)
                    {
                        // Only projects whose template defines the "Lanbenia Scan Flaw" type can
                        // receive findings. If project is null, no work item is created and an
                        // empty status message is returned.
                        workItemType = project.WorkItemTypes[Constants.IssueType];
                    }

                    // Add work item fields to created work item
                    if (workItemType != null)
                    {
                        var workItem = new WorkItem(workItemType);
                        // Each value is copied from the issue as it stands. Whether the values are
                        // acceptable is decided by Validate below, not here.
                        workItem.Fields[CoreFieldReferenceNames.AssignedTo].Value = issue.AssignedTo;
                        workItem.Fields[CoreFieldReferenceNames.Description].Value = issue.Description;
                        workItem.Fields[CoreFieldReferenceNames.State].Value = issue.State;
                        workItem.Fields[CoreFieldReferenceNames.Reason].Value = issue.Reason;
                        workItem.Fields[CoreFieldReferenceNames.Title].Value = issue.Title;
                        workItem.Fields[CoreFieldReferenceNames.History].Value = issue.History;
                        // Besides the core fields, these custom field names must exist in the
                        // "Lanbenia Scan Flaw" type. Any field missing from it makes the indexer
                        // throw.
                        workItem.Fields[Constants.Severity].Value = issue.Severity;
                        workItem.Fields[Constants.FoundIn].Value = issue.FoundIn;
                        workItem.Fields[Constants.Application].Value = issue.ApplicationName;
                        workItem.Fields[Constants.ApplicationLink].Value = issue.ApplicationLink;
                        workItem.Fields[Constants.FlawLink].Value = issue.FlawLink;
                        workItem.Fields[Constants.Label].Value = issue.Labels;

                        // to add attachment files to a work item
                        Collection<Attachment> attachments = issue.Attachments;
                        // A null collection counts as zero attachments, and that zero also stops
                        // the file deletion after saving.
                        var numberOfAttachments = attachments != null ? attachments.Count : 0;
                        if (attachments != null && numberOfAttachments > 0)
                        {
                            foreach (Attachment attachment in issue.Attachments)
                            {
                                // These Attachment objects come from RetrieveAttachment, which
                                // wrote each image to a local file. The file name is recorded so
                                // the file can be removed later.
                                workItem.Attachments.Add(attachment);
                                fileName.Add(attachment.Name);
                            }
                        }

                        // Validate returns the fields that break the type's rules. An empty result
                        // means the item is saved; otherwise nothing is written and the "not
                        // created" message is returned.
                        if (workItem.Validate().Count < 1)
                        {
                            Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemCreationStartedMessage, workItem.Title));
                            workItem.Save(SaveFlags.MergeAll);
                            if (numberOfAttachments > 0)
                            {
                                // Deletion follows Save so that the files still exist on disk
                                // while the attachments are uploaded with the work item.
                                FileUtility.DeleteAttachments(fileName);
                            }

                            // The status message includes the work item title. An empty return
                            // tells the caller that nothing was created, either because the
                            // project, type or issue was missing or because a caught exception
                            // occurred.
                            statusMessage = string.Format(CultureInfo.InvariantCulture, Resource.WorkItemCreatedMessage, workItem.Title);
                            Logger.Info(statusMessage);
                        }
                        else
                        {
                            statusMessage = Resource.WorkItemNotCreatedMessage;
                            Logger.Info(statusMessage);
                        }
                    }
                }
            }
            catch (NotSupportedException notSupportedException)
            {
                Logger.Error(notSupportedException.Message);
            }
            catch (ValidationException validationException)
            {
                Logger.Error(validationException.Message);
            }
            catch (WorkItemTypeDeniedOrNotExistException workItemTypeDeniedOrNotExistException)
            {
                Logger.Error(workItemTypeDeniedOrNotExistException.Message);
            }
            catch (TeamFoundationServiceUnavailableException teamFoundationServerServiceUnavailableException)
            {
                Logger.Error(teamFoundationServerServiceUnavailableException.Message);
            }

            return statusMessage;
        }

        /// <summary>
        /// To retrieve Logged In User
        /// </summary>
        /// <returns>user name</returns>
        public static string RetrieveLoggedInUser()
        {
            // Returns the display name of the identity the collection authenticated as. It returns
            // an empty string when there is no store, collection or identity.
            var userName = string.Empty;
            if (store != null)
            {
                // This local shadows the shared field and is read from the store itself, so the
                // name reflects whichever collection the current store was opened on.
                TfsTeamProjectCollection teamProjectCollection = store.TeamProjectCollection;
                if (teamProjectCollection != null)
                {
                    TeamFoundationIdentity authorizedIdentity = teamProjectCollection.AuthorizedIdentity;
                    if (authorizedIdentity != null)
                    {
                        userName = authorizedIdentity.DisplayName;
                    }
                }
            }
            else
            {
                // With no store yet, one is built from the shared teamProjectCollection and the
                // method calls itself once. That second call takes the first branch because store
                // is now set. If there is no collection either, store stays null and the empty
                // string is returned.
                store = RetrieveWorkItemStore();
                if (store != null)
                {
                    userName = RetrieveLoggedInUser();
                }
            }

            return userName;
        }

        /// <summary>
        /// To retrieve Project by Name
        /// </summary>
        /// <param name="projectName">project name</param>
        /// <returns>TeamFoundation Project</returns>
        public static Project RetrieveProjectByName(string projectName)
        {
            // The looked-up project is stored in the shared project field as well as returned.
            try
            {
                if (store != null)
                {
                    project = store.Projects[projectName];
                }
            }
            catch (ApplicationException applicationException)
            {
                Logger.Error(applicationException.Message);
            }

            // If store is null or the lookup threw an ApplicationException, the field is
            // unchanged, so whatever project an earlier call left (possibly null) is returned.
            return project;
        }

        /// <summary>
        /// To retrieve Team Foundation Issue Severity
        /// </summary>
        /// <param name="severity">issue severity</param>
        /// <returns>Severity Level</returns>
        public static string RetrieveTeamFoundationIssueSeverity(string severity)
        {
            // Maps the scanner's numeric severity codes to TFS severity names: One becomes
            // VeryLow, rising to Five as VeryHigh, and Zero becomes Information. Any other string,
            // including null, matches no case and returns the empty string.
            var severityLevel = string.Empty;
            switch (severity)
            {
                case Constants.One:
                    severityLevel = Constants.VeryLow;
                    break;

                case Constants.Two:
                    severityLevel = Constants.Low;
                    break;

                case Constants.Three:
                    severityLevel = Constants.Medium;
                    break;

                case Constants.Four:
                    severityLevel = Constants.High;
                    break;

                case Constants.Five:
                    severityLevel = Constants.VeryHigh;
                    break;

                case Constants.Zero:
                    severityLevel = Constants.Information;
                    break;
            }

            return severityLevel;
        }

        /// <summary>
        /// To check if work item is already created in TFS
        /// </summary>
        /// <param name="link">flaw link</param>
        /// <param name="project">project name</param>
        /// <returns>status flag</returns>
        public static bool CheckFlawWorkItemCreated(string link, string project)
        {
            // TfsWorkItemQueryService keeps its own static Store. It is refreshed from this
            // class's store on every call, so the query runs against the store configured most
            // recently.
            TfsWorkItemQueryService.Store = store;
            return TfsWorkItemQueryService.CheckWorkItemCreatedByLink(link, project);
        }

        /// <summary>
        /// Retrieve Work Items Attachments
        /// </summary>
        /// <param name="attachmentCollection">attachmentcollection</param>
        /// <param name="fileName">screen shot identifier as filename</param>
        /// <returns>attachment collection</returns>
        public static Collection<Attachment> RetrieveAttachment(Collection<Data.Attachment> attachmentCollection, string fileName)
        {
            // Turns the scanner's attachment data into TFS attachments by writing each one to a
            // local image file first, because a TFS Attachment is created from a file path.
            var attachments = new Collection<Attachment>();

            string sampleFileName = string.Empty;
            // Numbering starts at 1 and rises per attachment. For a base name S, the second
            // attachment's file name is S, Underscore, 2, FileExtensionSeparator and its
            // AttachmentFormat joined in that order.
            var count = 1;

            // If decoding or writing throws one of the two caught types, the loop stops. The
            // attachments built so far are returned and the remaining ones are skipped.
            try
            {
                // A null input gives an empty collection, not null.
                if (attachmentCollection != null)
                {
                    foreach (Data.Attachment flawAttachment in attachmentCollection)
                    {
                        var attachmentFileName = fileName + Constants.Underscore + count + Constants.FileExtensionSeparator + flawAttachment.AttachmentFormat;
                        // The raw data is decoded into an image, which WriteImageToFile saves
                        // under the built name. The path it returns is what the Attachment is
                        // created from.
                        System.Drawing.Image bitmap = FileUtility.ProcessAttachment(flawAttachment.AttachmentData);
                        sampleFileName = FileUtility.WriteImageToFile(bitmap, attachmentFileName);
                        var attachment = new Attachment(sampleFileName);
                        attachments.Add(attachment);
                        count++;
                    }
                }
            }
            catch (ArgumentNullException argumentException)
            {
                Logger.Error(argumentException.Message + argumentException.Source);
                Logger.Error(argumentException.StackTrace);
            }
            catch (ExternalException externalException)
            {
                Logger.Error(externalException.Message + externalException.Source);
                Logger.Error(externalException.StackTrace);
            }

            return attachments;
        }

        /// <summary>
        /// To retrieve work item ids by project
        /// </summary>
        /// <param name="project">project name</param>
        /// <returns>list of work item ids</returns>
        public static Collection<int> RetrieveWorkItemIdsByProject(string project)
        {
            // Refreshes the query service's store before querying, as in CheckFlawWorkItemCreated.
            TfsWorkItemQueryService.Store = store;
            return TfsWorkItemQueryService.RetrieveWorkItemIdsByProject(project);
        }

        /// <summary>
        /// To Update Work Item Status
        /// </summary>
        /// <param name="link">flaw link</param>
        /// <param name="status">flaw status</param>
        /// <param name="mitigationStatusDescription">mitigation status description</param>
        /// <param name="project">project name</param>
        /// <param name="isMitigated">flag indicating is mitigated</param>
        /// <returns>status message</returns>
        public static string UpdateWorkItemStatus(string link, string status, string mitigationStatusDescription, string project, bool isMitigated)
        {
            // A status message is returned only when a save happened. An empty link or status, no
            // matching work item, a failed validation, a status with no branch, or the Proposed
            // branch all return the empty string.
            var workItemStatusMessage = string.Empty;
            TfsWorkItemQueryService.Store = store;

            if (!string.IsNullOrEmpty(link) && !string.IsNullOrEmpty(status))
            {
                // Finds the work item whose flaw link matches. Null means the finding was never
                // filed, and then nothing is changed.
                WorkItem workItem = TfsWorkItemQueryService.RetrieveWorkItemByLink(link, project);
                // Mitigated findings follow the mitigation statuses Accepted and Proposed. All
                // other findings follow the scan statuses Open, Fixed and Reopen.
                if (isMitigated)
                {
                    // update work item fields as FIXED - Won't Fix
                    if (workItem != null)
                    {
                        if (status == Constants.Accepted)
                        {
                            // The item is opened for editing before any field is written and
                            // closed afterwards on each path of this branch.
                            workItem.Open();
                            // If either value is already set, the change is skipped. An item whose
                            // state is already Fixed, or whose reason is already Won't Fix, keeps
                            // its values; for example, state Fixed with reason Resolved is left as
                            // it is.
                            if (!workItem.State.Equals(Constants.Fixed, StringComparison.Ordinal) &&
                                !workItem.Reason.Equals(Constants.WillNotFix, StringComparison.Ordinal))
                            {
                                workItem.State = Constants.Fixed;
                                workItem.Reason = Constants.WillNotFix;
                                workItem.Fields[Constants.ReproSteps].Value = mitigationStatusDescription;
                                workItem.History = Resource.StateWontFixChangeMessage;
                            }

                            // Unlike the non-mitigated path, validation and save run even when
                            // nothing above changed, so an item that was already Fixed still
                            // produces the updated message.
                            if (workItem.Validate().Count < 1)
                            {
                                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemExistUpdatingStateMessage, link));
                                workItem.Save(SaveFlags.MergeAll);
                                workItemStatusMessage = string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State);

                                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State));
                            }
                            else
                            {
                                Logger.Info(Resource.WorkItemNotUpdatedMessage);
                            }

                            workItem.Close();
                        }
                        else if (status == Constants.Proposed)
                        {
                            // A Proposed mitigation only copies the description into ReproSteps.
                            // The state stays as it is, and no status message is returned even
                            // when the save succeeds.
                            workItem.Open();
                            workItem.Fields[Constants.ReproSteps].Value = mitigationStatusDescription;
                            if (workItem.Validate().Count < 1)
                            {
                                workItem.Save(SaveFlags.MergeAll);
                            }
                            else
                            {
                                Logger.Info(Resource.WorkItemNotUpdatedMessage);
                            }

                            workItem.Close();
                        }
                    }
                }
                else
                {
                    if (workItem != null)
                    {
                        workItem.Open();
                        // A status matching no case leaves the item untouched, so IsDirty stays
                        // false and nothing is saved.
                        switch (status)
                        {
                            case Constants.Open:
                                // Open keeps the current state and only sets the reason to
                                // Unsolved, if it is not already Unsolved.
                                if (!workItem.Reason.Equals(Constants.Unsolved, StringComparison.Ordinal))
                                {
                                    workItem.Reason = Constants.Unsolved;
                                }

                                break;

                            case Constants.Fixed:
                                // The item is written only when both checks pass: an item already
                                // in the Fixed state, or already carrying reason Resolved, is left
                                // alone. Equals with no comparison argument compares ordinally.
                                if (!workItem.State.Equals(status) && !workItem.Reason.Equals(Constants.Resolved))
                                {
                                    workItem.State = status;
                                    workItem.Reason = Constants.Resolved;
                                }

                                break;

                            case Constants.Reopen:
                                // Reopen writes the state named by status, reason Unsolved and a
                                // history note, again only when neither the state nor the reason
                                // is already set.
                                if (!workItem.State.Equals(status) && !workItem.Reason.Equals(Constants.Unsolved))
                                {
                                    workItem.State = status;
                                    workItem.Reason = Constants.Unsolved;
                                    workItem.History = Resource.StateReOpenChangeMessage;
                                }

                                break;
                        }

                        // Checking IsDirty avoids a validate-and-save round trip when no field
                        // changed.
                        if (workItem.IsDirty)
                        {
                            if (workItem.Validate().Count < 1)
                            {
                                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemExistUpdatingStateMessage, link));
                                workItem.Save(SaveFlags.MergeAll);
                                workItemStatusMessage = string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State);

                                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State));
                            }
                            else
                            {
                                Logger.Info(Resource.WorkItemNotUpdatedMessage);
                            }
                        }

                        workItem.Close();
                    }
                }
            }

            return workItemStatusMessage;
        }

        /// <summary>
        /// Update Cannot Reproduce Work Items
        /// </summary>
        /// <param name="flawLinks">flawLinks</param>
        /// <param name="project">project name</param>
        /// <param name="applicationName">application name</param>
        /// <returns>status message collection</returns>
        public static Collection<string> UpdateCannotReproduceWorkItems(IReadOnlyCollection<string> flawLinks, string project, string applicationName)
        {
            // A null list returns null rather than an empty collection.
            if (flawLinks == null)
            {
                return null;
            }

            TfsWorkItemQueryService.Store = store;
            string workItemStatusMessage = string.Empty;
            Collection<string> workItemStatusMessages = new Collection<string>();

            // Fetches every flaw link stored on work items for this application, so each one can
            // be matched against the links the scan reports now.
            List<string> workItemFlawLinks = TfsWorkItemQueryService.RetrieveWorkItemFlawLinksByApplication(applicationName);

            // Keeps the stored links that are missing from flawLinks and looks each one up in the
            // project, dropping links with no work item. The query is lazy, so the lookups happen
            // one at a time while the foreach runs. For example, current links {A, B} and stored
            // links {A, B, C} leave only C to update.
            var workItems =
                (from workItemFlawLink in
                     from workItemFlawLink in workItemFlawLinks
                     select new { workItemFlawLink, flawExists = flawLinks.Contains(workItemFlawLink) }
                 where !workItemFlawLink.flawExists
                 select TfsWorkItemQueryService.RetrieveWorkItemByLink(workItemFlawLink.workItemFlawLink, project)).Where(workItem => workItem != null);

            foreach (var workItem in workItems)
            {
                // Reset for each item so that a message from an earlier item is not added again
                // for an item that was skipped or failed validation.
                workItemStatusMessage = string.Empty;
                workItem.Open();
                // Items whose reason is already Cannot Reproduce are only opened and closed. All
                // others move to Fixed with that reason and a history note, whatever their current
                // state.
                if (!workItem.Reason.Equals(Constants.CannotReproduce, StringComparison.Ordinal))
                {
                    workItem.State = Constants.Fixed;
                    workItem.Reason = Constants.CannotReproduce;
                    workItem.History = Resource.StateCannotReproduceChangeMessage;

                    if (workItem.Validate().Count < 1)
                    {
                        // The link that is logged is read back from the work item's own FlawLink
                        // field.
                        Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemExistUpdatingStateMessage, workItem.Fields[Constants.FlawLink].Value));
                        workItem.Save(SaveFlags.MergeAll);
                        workItemStatusMessage = string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State);

                        Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemUpdatedStatusMessage, workItem.Title, workItem.State));
                    }
                    else
                    {
                        Logger.Info(Resource.WorkItemNotUpdatedMessage);
                    }
                }

                workItem.Close();

                // Only items that were actually saved add a message, so the returned collection
                // may be shorter than the number of items found.
                if (!string.IsNullOrEmpty(workItemStatusMessage))
                {
                    workItemStatusMessages.Add(workItemStatusMessage);
                }
            }

            return workItemStatusMessages;
        }

        /// <summary>
        /// To validate team foundation server connection
        /// </summary>
        /// <param name="userName">network user name</param>
        /// <param name="password">password</param>
        /// <param name="serverUri">server uri</param>
        /// <returns>error message</returns>
        public static KeyValuePair<string, bool> ValidateTeamFoundationServerConnection(string userName, string password, Uri serverUri)
        {
            // Starts as the default pair, a null message with false. That pair is what is returned
            // if the catalog node is null.
            KeyValuePair<string, bool> result = new KeyValuePair<string, bool>();

            try
            {
                var networkCredential = new NetworkCredential(userName, password);
                // The collection is built from the server URI itself and kept in the shared field.
                // ValidateTeamFoundationUserPermissions later opens its WorkItemStore from it.
                teamProjectCollection = new TfsTeamProjectCollection(serverUri, networkCredential);
                // ServerUri must be set before RetrieveTeamFoundationServer, which reads it.
                ServerUri = serverUri;
                // This local shadows the field, but RetrieveTeamFoundationServer stores the same
                // instance in the field, so a successful check leaves it cached for
                // ValidateProjectCollection. The EnsureAuthenticated call inside raises the
                // unauthorized exception handled below.
                TfsConfigurationServer teamFoundationServer = RetrieveTeamFoundationServer(networkCredential);
                CatalogNode catalogNode = teamFoundationServer.CatalogNode;
                if (catalogNode != null)
                {
                    result = new KeyValuePair<string, bool>(Resource.TeamFoundationServerConnectionSuccessfullMessage, true);
                }

                // On a working connection, the connection message is replaced by the permission
                // check's result, which has an empty message and true only when all three
                // memberships hold.
                if (result.Value)
                {
                    result = ValidateTeamFoundationUserPermissions(userName, teamFoundationServer);
                }
            }
            catch (TeamFoundationServerUnauthorizedException)
            {
                // Each listed exception becomes a failed pair with its own message. Exception
                // types not listed here propagate to the caller.
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationServerUnauthorizedMessage, false);
            }
            catch (TeamFoundationServiceUnavailableException)
            {
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationServerNotAvailableMessage, false);
            }
            catch (TeamFoundationServerInvalidRequestException)
            {
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationInvalidRequestMessage, false);
            }
            catch (TeamFoundationInvalidServerNameException)
            {
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationInvalidServerName, false);
            }
            catch (TeamFoundationServerException)
            {
                // Catches the remaining server exceptions of this family after the more specific
                // ones have been handled.
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationServerErrorMessage, false);
            }
            catch (NotSupportedException)
            {
                // A NotSupportedException is reported with the same message as an invalid request.
                result = new KeyValuePair<string, bool>(Resource.TeamFoundationInvalidRequestMessage, false);
            }

            return result;
        }

        /// <summary>
        /// To validate project collection
        /// </summary>
        /// <param name="userInputProjectCollection">user input project collection</param>
        /// <param name="inputUri">server uri</param>
        /// <param name="userName">network user name</param>
        /// <param name="password">password</param>
        /// <returns>error message</returns>
        public static KeyValuePair<string, bool> ValidateProjectCollection(string userInputProjectCollection, Uri inputUri, string userName, string password)
        {
            // An empty collection name returns the default pair, a null message with false,
            // without contacting the server.
            var result = new KeyValuePair<string, bool>();

            try
            {
                // The shared ServerUri is set before anything else, and stays set even when
                // validation fails.
                ServerUri = inputUri;
                var networkCredential = new NetworkCredential(userName, password);

                if (!string.IsNullOrEmpty(userInputProjectCollection))
                {
                    ITeamProjectCollectionService service;
                    // Reuses the configuration server cached by an earlier connection check or by
                    // ConfigureTeamFoundationServer. Otherwise it connects with the given
                    // credentials, which also caches the new server in the shared field.
                    if (teamFoundationServer != null)
                    {
                        service = teamFoundationServer.GetService<ITeamProjectCollectionService>();
                    }
                    else
                    {
                        TfsConfigurationServer configurationServer = RetrieveTeamFoundationServer(networkCredential);
                        service = configurationServer.GetService<ITeamProjectCollectionService>();
                    }

                    IList<TeamProjectCollection> collections = service.GetCollections();
                    // Names are compared ordinally and ignoring case, so an input of
                    // defaultcollection matches a collection named DefaultCollection.
                    bool isValid = collections.Any(collection => collection.Name.Equals(userInputProjectCollection, StringComparison.OrdinalIgnoreCase));
                    result = isValid ? new KeyValuePair<string, bool>(string.Empty, true) : new KeyValuePair<string, bool>(string.Format(CultureInfo.InvariantCulture, Resource.InvalidDefaultProjectCollectionMessage, userInputProjectCollection), false);
                }
            }
            catch
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// To validate project
        /// </summary>
        /// <param name="project">project name</param>
        /// <param name="projectCollection">project collection name</param>
        /// <param name="inputUri">server uri</param>
        /// <param name="userName">network user name</param>
        /// <param name="password">password</param>
        /// <returns>error message</returns>
        public static KeyValuePair<string, bool> ValidateProject(string project, string projectCollection, Uri inputUri, string userName, string password)
        {
            // Starts as the default pair, a null message with false, which is what an empty
            // project name returns.
            KeyValuePair<string, bool> result = new KeyValuePair<string, bool>();

            try
            {
                var networkCredential = new NetworkCredential(userName, password);

                // The collection URI is built the same way as in ConfigureWorkItemStore.
                projectCollectionUri = new Uri(inputUri + "/" + projectCollection);
                try
                {
                    if (!string.IsNullOrEmpty(project))
                    {
                        // Replaces the shared collection, store and project fields, so a
                        // successful validation also leaves the class pointed at this project for
                        // later work item calls.
                        teamProjectCollection = new TfsTeamProjectCollection(projectCollectionUri, networkCredential);
                        store = RetrieveWorkItemStore();
                        Project projectInstance = RetrieveProjectByName(project);

                        // A project that exists is accepted even when it lacks the "Lanbenia Scan
                        // Flaw" type, because the type check below can only set the same success
                        // result.
                        result = projectInstance != null ? new KeyValuePair<string, bool>(string.Empty, true) : new KeyValuePair<string, bool>(string.Format(CultureInfo.InvariantCulture, Resource.InvalidProjectMessage, project), false);
                        if (projectInstance != null)
                        {
                            WorkItemType workItemType = projectInstance.WorkItemTypes[Constants.IssueType];
                            if (workItemType != null)
                            {
                                result = new KeyValuePair<string, bool>(string.Empty, true);
                            }
                        }
                    }
                }
                catch (TeamFoundationException)
                {
                    // TeamFoundationException here is the plugin's Common type named by the using
                    // alias. RetrieveWorkItemStore throws it when the store cannot be opened, and
                    // it is reported as an invalid project.
                    result = new KeyValuePair<string, bool>(string.Format(CultureInfo.InvariantCulture, Resource.InvalidProjectMessage, project), false);
                }
                catch (WorkItemTypeDeniedOrNotExistException)
                {
                    // A WorkItemTypeDeniedOrNotExistException from the project or type lookup is
                    // reported as an invalid template rather than an invalid project.
                    result = new KeyValuePair<string, bool>(string.Format(CultureInfo.InvariantCulture, Resource.InvalidTemplateMessage, project), false);
                }
            }
            catch (TeamFoundationException exception)
            {
                Logger.Error(exception.Message);
            }

            return result;
        }

        /// <summary>
        /// To retrieve Work ItemStore
        /// </summary>
        /// <returns>WorkItemStore</returns>
        private static WorkItemStore RetrieveWorkItemStore()
        {
            // Builds a new store from the shared collection on each call and saves it in the store
            // field as well as returning it. With no collection, the existing store, possibly
            // null, is returned unchanged.
            try
            {
                if (teamProjectCollection != null)
                {
                    store = new WorkItemStore(teamProjectCollection, WorkItemStoreFlags.BypassRules);
                }
            }
            catch (Exception exception)
            {
                // Any failure is rethrown as the plugin's TeamFoundationException carrying only
                // the message, which ValidateProject catches.
                throw new TeamFoundationException(exception.Message);
            }

            return store;
        }

        /// <summary>
        /// To retrieve team foundation server
        /// </summary>
        /// <param name="credentials">credentils to authenticate</param>
        /// <returns>TFsConfigurationServer</returns>
        private static TfsConfigurationServer RetrieveTeamFoundationServer(ICredentials credentials)
        {
            // Writes the shared teamFoundationServer field as a side effect, so a caller that
            // keeps only the return value still leaves the server cached.
            try
            {
                if (ServerUri != null && credentials != null)
                {
                    teamFoundationServer = new TfsConfigurationServer(ServerUri, credentials);
                    if (teamFoundationServer != null)
                    {
                        // EnsureAuthenticated contacts the server immediately, so bad credentials
                        // fail here with TeamFoundationServerUnauthorizedException rather than on
                        // a later call. By then the field has already been assigned.
                        teamFoundationServer.EnsureAuthenticated();
                    }
                    else
                    {
                        teamFoundationServer = TfsConfigurationServerFactory.GetConfigurationServer(ServerUri);
                    }
                }
                else
                {
                    // With no ServerUri or no credentials, the server comes from
                    // TfsConfigurationServerFactory and is not authenticated here.
                    teamFoundationServer = TfsConfigurationServerFactory.GetConfigurationServer(ServerUri);
                }
            }
            catch (TeamFoundationServiceUnavailableException)
            {
                // Rethrown unchanged, so the caller's own handling decides the message. Other
                // exceptions propagate as well.
                throw;
            }

            return teamFoundationServer;
        }

        /// <summary>
        /// Retrieve Group Security Service
        /// </summary>
        /// <param name="teamFoundationServer">TFS Configuration Server</param>
        /// <returns>IIdentityManagementService</returns>
        private static IIdentityManagementService RetrieveGroupSecurityService(TfsConfigurationServer teamFoundationServer)
        {
            // A null server gives a null service, and ValidateTeamFoundationUserPermissions then
            // returns its default failed pair.
            IIdentityManagementService groupSecurityService = null;

            if (teamFoundationServer != null)
            {
                try
                {
                    groupSecurityService = teamFoundationServer.GetService<IIdentityManagementService>();
                }
                catch (TeamFoundationServiceUnavailableException teamFoundationServiceUnavailableException)
                {
                    // Converted to the plugin's TeamFoundationException, keeping only the message.
                    throw new TeamFoundationException(teamFoundationServiceUnavailableException.Message);
                }
            }

            return groupSecurityService;
        }

        /// <summary>
        /// To validate team foundation user permissions
        /// </summary>
        /// <param name="userName">network user name</param>
        /// <param name="teamFoundationServer">team foundation server</param>
        /// <returns>error message</returns>
        private static KeyValuePair<string, bool> ValidateTeamFoundationUserPermissions(string userName, TfsConfigurationServer teamFoundationServer)
        {
            // Starts as a null message with false. That pair is returned when no identity service
            // is available.
            KeyValuePair<string, bool> result = new KeyValuePair<string, bool>();

            bool isValidEligibility = false;
            var isProjectCollectionAdministrator = false;
            var isTfsServiceAccount = false;
            var isTfsAdministrator = false;
            IIdentityManagementService groupSecurityService = null;
            TfsTeamProjectCollection projectCollection = null;

            try
            {
                if (teamFoundationServer != null)
                {
                    groupSecurityService = RetrieveGroupSecurityService(teamFoundationServer);
                }

                if (groupSecurityService != null)
                {
                    // Reads the user by account name with expanded membership, so MemberOf also
                    // includes groups reached through other groups.
                    TeamFoundationIdentity teamFoundationIdentity = groupSecurityService.ReadIdentity(IdentitySearchFactor.AccountName, userName, MembershipQuery.Expanded, ReadIdentityOptions.None);

                    // Opens the store from the shared teamProjectCollection set by
                    // ValidateTeamFoundationServerConnection. This also replaces the shared store
                    // field.
                    WorkItemStore workItemStore = RetrieveWorkItemStore();
                    if (workItemStore != null)
                    {
                        projectCollection = workItemStore.TeamProjectCollection;
                    }

                    if (projectCollection != null)
                    {
                        string id = projectCollection.InstanceId.ToString();
                        // The collection's administrators group is found through the collection's
                        // InstanceId rendered as a string.
                        TeamFoundationIdentity projectCollectionAdminIdentity = groupSecurityService.ReadIdentity(IdentitySearchFactor.AdministratorsGroup, id, MembershipQuery.Expanded, ReadIdentityOptions.None);

                        // Membership is tested against the expanded MemberOf list, so indirect
                        // group membership also counts. A user or group the server lacks is no
                        // membership.
                        if (teamFoundationIdentity != null && projectCollectionAdminIdentity != null && teamFoundationIdentity.MemberOf.Any(member => member.Identifier.Equals(projectCollectionAdminIdentity.Descriptor.Identifier, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            isProjectCollectionAdministrator = true;
                        }

                        // The service account and administrator groups are looked up by the
                        // display names held in Constants. A lookup that returns null makes that
                        // membership count as false.
                        TeamFoundationIdentity teamFoundationServiceIdentity = groupSecurityService.ReadIdentity(IdentitySearchFactor.DisplayName, Constants.TeamFoundationServiceAccountDisplayName, MembershipQuery.Expanded, ReadIdentityOptions.None);

                        if (teamFoundationIdentity != null && teamFoundationServiceIdentity != null && teamFoundationIdentity.MemberOf.Any(member => member.Identifier.Equals(teamFoundationServiceIdentity.Descriptor.Identifier, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            isTfsServiceAccount = true;
                        }

                        TeamFoundationIdentity teamFoundationAdminIdentity = groupSecurityService.ReadIdentity(IdentitySearchFactor.DisplayName, Constants.TeamFoundationAdministrativeAccountDisplayName, MembershipQuery.Expanded, ReadIdentityOptions.None);

                        if (teamFoundationIdentity != null && teamFoundationAdminIdentity != null && teamFoundationIdentity.MemberOf.Any(member => member.Identifier.Equals(teamFoundationAdminIdentity.Descriptor.Identifier, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            isTfsAdministrator = true;
                        }
                    }

                    // The user qualifies only when all three memberships hold. For example, a
                    // collection administrator who is also a server administrator but is not in
                    // the service accounts group gets the privilege message with false.
                    if (isProjectCollectionAdministrator)
                    {
                        if (isTfsServiceAccount)
                        {
                            if (isTfsAdministrator)
                            {
                                isValidEligibility = true;
                            }
                        }
                    }

                    result = isValidEligibility ? new KeyValuePair<string, bool>(string.Empty, true) : new KeyValuePair<string, bool>(Resource.TeamFoundationAdministrativePrivilegeMessage, false);
                }
            }
            catch (TeamFoundationServiceUnavailableException teamFoundationServiceUnavailableException)
            {
                // Service outages during the identity reads surface as the plugin's
                // TeamFoundationException with only the message kept.
                throw new TeamFoundationException(teamFoundationServiceUnavailableException.Message);
            }

            return result;
        }
    }
}
