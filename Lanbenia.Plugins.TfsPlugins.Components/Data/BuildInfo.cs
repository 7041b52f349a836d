namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// Class to store BuildInfo information.
    /// </summary>
    public class BuildInfo
    {
        /// <summary>
        /// Gets or sets the Application Name.
        /// </summary>
        public string ApplicationName
        {
            // ApplicationName and ApplicationId are stored side by side with no check that they
            // refer to the same application.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Application Id.
        /// </summary>
        public int ApplicationId
        {
            // Joins one build to its application's descriptive fields, which are copied here
            // rather than linked to an Application object.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Build Id of the build.
        /// </summary>
        public int BuildId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Version of the build.
        /// </summary>
        public string BuildVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the industrial vertical of the application.
        /// </summary>
        public string IndustrialVertical
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the business criticality of the application.
        /// </summary>
        public string BusinessCriticality
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the origin of the application.
        /// </summary>
        public string Origin
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the flaw is imported in TFS.
        /// </summary>
        public bool IsIssueImported
        {
            // Defaults to false until it is set; nothing in this class changes it.
            get;
            set;
        }
    }
}
