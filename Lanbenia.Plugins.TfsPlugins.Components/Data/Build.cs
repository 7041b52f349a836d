namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Class to store Build information.
    /// </summary>
    public class Build
    {
        /// <summary>
        /// Holds the Collection of Analysis Units.
        /// </summary>
        private Collection<AnalysisUnit> analysisUnits;

        /// <summary>
        /// Gets or sets the version of the build.
        /// </summary>
        public string Version
        {
            // Version is free text and BuildId is the numeric key; nothing here ties the two
            // together.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the build id of the build.
        /// </summary>
        public int BuildId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the platform of the build.
        /// </summary>
        public string Platform
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Lifecycle Stage of the build.
        /// </summary>
        public string LifecycleStage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the build has results.
        /// </summary>
        public bool ResultsReady
        {
            // Settable flags with no checks between them; a build may, for example, have HasStatic
            // true while ResultsReady is false.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the build is a static build.
        /// </summary>
        public bool HasStatic
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Collection of Analysis Units.
        /// </summary>
        public Collection<AnalysisUnit> AnalysisUnits
        {
            // Stays null until SetAnalysisUnits is called.
            get
            {
                return this.analysisUnits;
            }
        }

        /// <summary>
        /// Adds Analysis Units to the build data.
        /// </summary>
        /// <param name="buildAnalysisUnits">List of Analysis Unit.</param>
        public void SetAnalysisUnits(Collection<AnalysisUnit> buildAnalysisUnits)
        {
            // Keeps the caller's reference and replaces any earlier collection rather than merging
            // with it.
            this.analysisUnits = buildAnalysisUnits;
        }
    }
}
