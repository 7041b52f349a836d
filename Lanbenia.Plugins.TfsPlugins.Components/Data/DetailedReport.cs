namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Class to hold the detail report data
    /// </summary>
    public class DetailedReport
    {
        /// <summary>
        /// Field for Collection of Flaws
        /// </summary>
        private Collection<Flaw> flaws;

        /// <summary>
        /// Field for collection of analysis types
        /// </summary>
        private Collection<Analysis> analyses;

        /// <summary>
        /// Field for collection of severity categories
        /// </summary>
        private Collection<SeverityCategory> severityCategories;

        /// <summary>
        /// Gets or sets the report format version
        /// </summary>
        public string ReportFormatVersion { get; set; }

        /// <summary>
        /// Gets or sets the application id
        /// </summary>
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the Lanbenia application name
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the latest build id for the application
        /// </summary>
        public string BuildId { get; set; }

        /// <summary>
        /// Gets or sets the build version of the application
        /// </summary>
        public string VersionLabel { get; set; }

        /// <summary>
        /// Gets or sets the delivery platform selected for this application 
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the grace period has expired
        /// </summary>
        public string GracePeriodExpired { get; set; }

        /// <summary>
        /// Gets or sets the application policy compliance status
        /// </summary>
        public string PolicyComplianceStatus { get; set; }

        /// <summary>
        /// Gets or sets the criticality this application is set to 
        /// </summary>
        public int BusinessCriticality { get; set; }

        /// <summary>
        /// Gets or sets the report generation date
        /// </summary>
        public string GenerationDate { get; set; }

        /// <summary>
        /// Gets or sets the total flaws identified for this application
        /// </summary>
        public int TotalFlaws { get; set; }

        /// <summary>
        /// Gets the list of flaws
        /// </summary>
        public Collection<Flaw> Flaws
        {
            // Stays null until SetFlaws is called; callers must check for null before iterating.
            get
            {
                return this.flaws;
            }
        }

        /// <summary>
        /// Gets the list of analyses
        /// </summary>
        public Collection<Analysis> Analyses
        {
            // Stays null until SetAnalyses is called.
            get
            {
                return this.analyses;
            }
        }

        /// <summary>
        /// Gets the list of severity categories
        /// </summary>
        public Collection<SeverityCategory> SeverityCategories
        {
            // Stays null until SetSeverityCategories is called.
            get
            {
                return this.severityCategories;
            }
        }

        /// <summary>
        /// Sets the flaws list
        /// </summary>
        /// <param name="appFlaws">The list of flaws</param>
        public void SetFlaws(Collection<Flaw> appFlaws)
        {
            // The collection is stored by reference, so later changes made by the caller show
            // through Flaws.
            this.flaws = appFlaws;
        }

        /// <summary>
        /// Sets the analyses list
        /// </summary>
        /// <param name="appAnalyses">The list of analyses</param>
        public void SetAnalyses(Collection<Analysis> appAnalyses)
        {
            // Stored by reference, as with SetFlaws.
            this.analyses = appAnalyses;
        }

        /// <summary>
        /// Sets the severity categories list
        /// </summary>
        /// <param name="categories">The list of severity categories</param>
        public void SetSeverityCategories(Collection<SeverityCategory> categories)
        {
            // Stored by reference, as with SetFlaws.
            this.severityCategories = categories;
        }
    }
}
