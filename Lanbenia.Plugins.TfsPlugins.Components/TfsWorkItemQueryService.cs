namespace Lanbenia.Plugins.TfsPlugins.Components 
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.TeamFoundation;
    using Microsoft.TeamFoundation.Client;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Common;

    /// <summary>
    /// Handles all the Query services and methods related to Work Item
    /// within TFS
    /// </summary>
    internal static class TfsWorkItemQueryService
    {
        /// <summary>
        /// Lanbenia logger
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(TfsWorkItemQueryService));

        /// <summary>
        /// Gets or sets the Work Item Store
        /// </summary>
        public static WorkItemStore Store { get; set; }

        /// <summary>
        /// Retrieves the Work Item ids within a give TFS project
        /// </summary>
        /// <param name="project">Name of the TFS project</param>
        /// <returns>Returns the Work Item ids of the project</returns>
        internal static Collection<int> RetrieveWorkItemIdsByProject(string project)
        {
            // Callers get an empty collection, never null, both when the project has no work items
            // and when the query fails with one of the caught exceptions, so an empty result does
            // not tell the two cases apart.
            Collection<int> workItemIds = new Collection<int>();

            // We will provide the team project name as a system filter 
            Dictionary<string, string> systemFilters = new Dictionary<string, string>
                                                       {
                                                           { Constants.TeamProject, project }     
                                                       };

            // Only connection, service-unavailable and validation failures are caught and logged;
            // any other exception, including one raised when Store has not been set, reaches the
            // caller.
            try
            {
                // Set the Work Item query by providing the Work Item store , team project and the system filter               
                Query workItemQuery = new Query(TfsWorkItemQueryService.Store, "SELECT * FROM WorkItems WHERE [System.TeamProject] = @TeamProject ORDER BY [System.Id]", systemFilters);

                // Retrieve all the Work Items id's within the team project
                WorkItemCollection queryResults = workItemQuery.RunQuery();

                // Iterate through the Work Item Collection.
                foreach (WorkItem workItem in queryResults)
                {
                    // Capture all the Work Item Id's
                    workItemIds.Add(workItem.Id);
                }
            }
            catch (ConnectionException exception)
            {
                // Only the message is logged, so the stack trace of a connection failure is lost.
                Logger.Error(exception.Message);
            }
            catch (TeamFoundationServiceUnavailableException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (ValidationException exception)
            {
                Logger.Error(exception.Message);
            }

            return workItemIds;
        }

        /// <summary>
        /// Retrieves the Work Item for a given application link
        /// </summary>
        /// <param name="link">Lanbenia application link to retrive the application details</param>
        /// <param name="project">Name of the TFS project</param>
        /// <returns>Returns the first matching work item or null</returns>
        internal static WorkItem RetrieveWorkItemByLink(string link, string project)
        {
            // The query text always names @TeamProject, so leaving it out of the filters when
            // project is null or empty does not widen the search; how the query treats the missing
            // value is left to the work item store.
            Dictionary<string, string> filters = new Dictionary<string, string>();
            WorkItemCollection workItemCollection = null;
            WorkItem workItem = null;

            // On any caught failure the method falls through and returns null, the same value as
            // when no item matches.
            try
            {
                if (!string.IsNullOrEmpty(project))
                {
                    filters.Add(Constants.TeamProject, project);
                }

                // Add the application link url as a filter               
                filters.Add(Constants.ApplicationLink, link);

                // Initiate the query service and pass the reference
                Query workItemQuery = new Query(TfsWorkItemQueryService.Store, "SELECT * FROM WorkItems WHERE [System.TeamProject] = @TeamProject AND [Lanbenia.ApplicationLink] = @ApplicationLink ORDER BY [System.Id]", filters);

                // obtain all flaw work items for the given application link
                workItemCollection = workItemQuery.RunQuery();

                // Since one flaw work item will be found take only the first entry
                if (workItemCollection.Count > 0)
                {
                    // Results are ordered by System.Id, so when several items share a link this
                    // picks the one with the lowest id.
                    workItem = workItemCollection[0];
                }
            }
            catch (ConnectionException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (TeamFoundationServiceUnavailableException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (ValidationException exception)
            {
                Logger.Error(exception.Message);
            }

            return workItem;
        }

        /// <summary>
        /// Method to check if a given WorkItem is created
        /// </summary>
        /// <param name="link">Lanbenia application link to retrive the application details</param>
        /// <param name="project">Name of the TFS project</param>
        /// <returns>Returns a bool value based on the work items availability in TFS</returns>
        internal static bool CheckWorkItemCreatedByLink(string link, string project)
        {
            // The filter setup matches RetrieveWorkItemByLink, but the query has no ORDER BY
            // because only the count is used.
            Dictionary<string, string> filters = new Dictionary<string, string>();

            try
            {
                if (!string.IsNullOrEmpty(project))
                {
                    filters.Add(Constants.TeamProject, project);
                }

                // Add the application link url as a filter               
                filters.Add(Constants.ApplicationLink, link);

                // Keep this query text in step with RetrieveWorkItemByLink so that both methods
                // agree on whether a link already has a work item.
                Query workItemQuery = new Query(TfsWorkItemQueryService.Store, "SELECT * FROM WorkItems WHERE [System.TeamProject] = @TeamProject AND [Lanbenia.ApplicationLink] = @ApplicationLink", filters);

                // obtain all flaw work items for the given application link
                WorkItemCollection workItemCollection = workItemQuery.RunQuery();

                // Any match counts, so duplicates for one link still read as created.
                if (workItemCollection.Count > 0)
                {
                    return true;
                }
            }
            catch (ConnectionException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (TeamFoundationServiceUnavailableException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (ValidationException exception)
            {
                Logger.Error(exception.Message);
            }

            // A caught query failure also returns false, which callers cannot tell apart from "not
            // created".
            return false;
        }

        /// <summary>
        /// Retrieves Work Item flaw urls for a given application
        /// </summary>
        /// <param name="applicationName">A Lanbenia application name</param>
        /// <returns>Returns a list of urls of the flaws for the application</returns>
        internal static List<string> RetrieveWorkItemFlawLinksByApplication(string applicationName)
        {
            // Unlike the other lookups, this returns null when a caught exception occurs and an
            // empty list when nothing matches, so callers must check for both.
            WorkItemCollection queryResults = null;
            List<string> fieldValues = null;

            // This query has no team project filter, so links come from every project in the
            // store.
            try
            {
                Dictionary<string, string> systemFilters = new Dictionary<string, string>
                                                           {
                                                               { Constants.Application, applicationName }     
                                                           };

                // Set the Work Item query by providing the Work Item store and the application name filter               
                Query workItemQuery = new Query(TfsWorkItemQueryService.Store, "SELECT * FROM WorkItems WHERE [Lanbenia.ApplicationName] = @ApplicationName ORDER BY [System.Id] ", systemFilters);

                // Retrieve all the Work Items of the application
                queryResults = workItemQuery.RunQuery();

                // The cast to string raises an exception at run time if the ApplicationLink field
                // holds a value of another type; a null field value gives a null entry, and such
                // failures are not among the exceptions caught below.
                fieldValues = queryResults.Cast<WorkItem>().Select(workItem => (string)workItem.Fields[Constants.ApplicationLink].Value).ToList();
            }
            catch (ConnectionException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (TeamFoundationServiceUnavailableException exception)
            {
                Logger.Error(exception.Message);
            }
            catch (ValidationException exception)
            {
                Logger.Error(exception.Message);
            }

            return fieldValues;
        }
    }
}
