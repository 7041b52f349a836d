namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// POCO structure for analysis unit data
    /// </summary>
    public class AnalysisUnit
    {
        /// <summary>
        /// Gets and sets the <see cref="AnalysisType"/>
        /// </summary>
        public string AnalysisType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the <see cref="Status"/>
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the <see cref="PublishedDate"/> as a datestring
        /// </summary>
        public string PublishedDate
        {
            // Kept as text and never parsed here, so the date format is whatever the producer
            // wrote; callers must parse it themselves.
            get;
            set;
        }
        
    }
}
