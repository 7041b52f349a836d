namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System;
    using System.Collections.ObjectModel;
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    /// <summary>
    /// Stores the information regarding the Flaw WorkItem and its attachments.
    /// </summary>
    public class FlawWorkItem
    {
        /// <summary>
        /// Gets or sets the id of the Flaw WorkItem.
        /// </summary>
        public int WorkItemId
        {
            // WorkItemId identifies the tracking-server item and FlawId identifies the scan
            // finding; this class only stores the pair.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the id of the Flaw
        /// </summary>
        public int FlawId
        {
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the Application Name.
        /// </summary>
        public string ApplicationName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Title of the work item.
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Team Project of the work item.
        /// </summary>
        public string TeamProject
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the User the work item is assigned to.
        /// </summary>
        public string AssignedTo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the reason for the state of the work item.
        /// </summary>
        public string Reason
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the state of the work item.
        /// </summary>
        public string State
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the work item type.
        /// </summary>
        public string WorkItemType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the creation date of the work item.
        /// </summary>
        public DateTime CreatedDate
        {
            // The three dates are separate settable values with no ordering enforced; an unset one
            // stays at DateTime.MinValue.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the revision date of the work item.
        /// </summary>
        public DateTime RevisedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the changed date of the work item.
        /// </summary>
        public DateTime ChangedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the creator of the work item.
        /// </summary>
        public string CreatedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the last history of the work item.
        /// </summary>
        public string History
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the description of the work item.
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the mitigation status of the work item.
        /// </summary>
        public string MitigationStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the tags of the work item.
        /// </summary>
        public string Tags
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the severity of the work item.
        /// </summary>
        public string Severity
        {
            // Severity is kept as text, unlike the numeric counts in ScanModule, so comparisons on
            // it are string comparisons.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the platform of the work item.
        /// </summary>
        public string FoundIn
        {
            // Despite its name, this property holds the platform the flaw was found in.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application link of the work item.
        /// </summary>
        public string ApplicationLink
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the flaw link of the work item.
        /// </summary>
        public string FlawLink
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the labels of the work item.
        /// </summary>
        public string Labels
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Common Weakness Enumeration Id of the work item.
        /// </summary>
        public string CommonWeaknessEnumerationId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Application of the work item.
        /// </summary>
        public string Application
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file path of the work item.
        /// </summary>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the file name of the work item.
        /// </summary>
        public string FileName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the line number of the work item.
        /// </summary>
        public string LineNumber
        {
            // LineNumber is a string, so it may hold text that is not a number and needs parsing
            // before numeric use.
            get;
            set;
        }

        /// <summary>
        /// Flaw Work Item attachments.
        /// </summary>
        private Collection<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment> attachments;

        /// <summary>
        /// Gets the attachments associated with the work item.
        /// </summary>
        public Collection<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment> Attachments
        {
            // Stays null until AddAttachments is called.
            get
            {
                return this.attachments;
            }
        }

        /// <summary>
        /// Adds the attachments.
        /// </summary>
        /// <param name="issueAttachments">List of Attachments.</param>
        internal void AddAttachments(Collection<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment> issueAttachments)
        {
            // Each call starts a fresh collection, so earlier attachments are dropped rather than
            // added to.
            this.attachments = new Collection<Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment>();
            // The items are copied into a new collection, so later changes to the caller's
            // collection do not show here; a null argument throws here after the field has already
            // been reset.
            foreach (Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachment in issueAttachments)
            {
                this.attachments.Add(attachment);
            }
        }
    }
}
