namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Class to store app information from Lanbenia data.
    /// </summary>
    public class Application
    {
        /// <summary>
        /// Gets or sets the application id.
        /// </summary>
        public int ApplicationId
        {
            // Holds the numeric identifier given to the application in the scan data; nothing in
            // this class checks it for range or uniqueness.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string ApplicationName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the industrial vertical.
        /// </summary>
        public string IndustrialVertical
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the business criticality.
        /// </summary>
        public string BusinessCriticality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        public string Origin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether true if the application is a COTS application. 
        /// </summary>
        public bool IsCots
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the collection of builds for app.
        /// </summary>
        private Collection<Build> builds;
        
        /// <summary>
        /// Gets the Collection of builds.
        /// </summary>
        public Collection<Build> Builds
        {
            // Stays null until SetBuilds is called, so callers must check for null before
            // iterating.
            get
            {
                // Returns the same collection instance that was passed to SetBuilds, so changes
                // made through either reference are seen by both.
                return this.builds;
            }
        }

        /// <summary>
        /// Holds the Collection of custom fields of lanbenia app.
        /// </summary>
        private Collection<CustomField> customFields;

        /// <summary>
        /// Gets the Collection of CustomFields .
        /// </summary>
        public Collection<CustomField> CustomFields
        {
            // Stays null until SetCustomFields is called, so callers must check for null before
            // iterating.
            get
            {
                return this.customFields;
            }
        }

        /// <summary>
        /// Adds builds to the application data.
        /// </summary>
        /// <param name="appBuilds">Collection of builds.</param>
        public void SetBuilds(Collection<Build> appBuilds)
        {
            // Keeps the caller's reference rather than copying the items, and a later call
            // replaces the whole collection instead of appending to it.
            this.builds = appBuilds;
        }

        /// <summary>
        /// Adds custom fields to the application data.
        /// </summary>
        /// <param name="appCustomFields">Collection of custom fields.</param>
        public void SetCustomFields(Collection<CustomField> appCustomFields)
        {
            // Keeps the caller's reference and replaces any earlier value; passing null leaves
            // CustomFields null.
            this.customFields = appCustomFields;
        }
    }
}
