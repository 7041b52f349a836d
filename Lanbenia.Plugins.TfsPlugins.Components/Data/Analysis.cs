using System.Collections.ObjectModel;

namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// POCO structure for analysis data
    /// </summary>
    public class Analysis
    {
        /// <summary>
        /// Null until SetScanModules runs, so anything reading Modules must handle null.
        /// </summary>
        private Collection<ScanModule> modules = null;

        /// <summary>
        /// Gets and sets the <see cref="AnalysisType"/>
        /// </summary>
        public string AnalysisType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the <see cref="Rating"/>
        /// </summary>
        public string Rating
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the <see cref="Score"/>
        /// </summary>
        public int Score
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only <see cref="ScanModule"/> collection
        /// </summary>
        public Collection<ScanModule> Modules
        {
            get
            {
                // Hands out the stored collection itself, so edits through it change this
                // Analysis.
                return modules;    
            }            
        }

        /// <summary>
        /// Method for setting the <see cref="Lanbenia.Plugins.TfsPlugins.Components.Data.ScanModule"/> collection
        /// </summary>
        /// <param name="scanModules"></param>
        public void SetScanModules (Collection<ScanModule> scanModules)
        {
            // The reference is stored as is; passing null sets Modules back to null.
            modules = scanModules;
        }
    }
}
