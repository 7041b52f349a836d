namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// Class to store Module information.
    /// </summary>
    public class ScanModule
    {
        /// <summary>
        /// Gets or sets the module name.
        /// </summary>
        public string ModuleName
        {
            // Plain data holder for one scanned module; none of its values are checked or derived
            // in this class.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the compiler.
        /// </summary>
        public string Compiler
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the operating system.
        /// </summary>
        public string OperatingSystem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the architecture.
        /// </summary>
        public string Architecture
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the score.
        /// </summary>
        public int Score
        {
            // No range is enforced here, so any int, negative included, can be stored.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 0.
        /// </summary>
        public int NumberOfFlawsSeverity0
        {
            // The six per-severity counts are independent settable fields; nothing keeps them
            // consistent with Score or with each other.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 1.
        /// </summary>
        public int NumberOfFlawsSeverity1
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 2.
        /// </summary>
        public int NumberOfFlawsSeverity2
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 3.
        /// </summary>
        public int NumberOfFlawsSeverity3
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 4.
        /// </summary>
        public int NumberOfFlawsSeverity4
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the number of flaws that are Severity 5.
        /// </summary>
        public int NumberOfFlawsSeverity5
        {
            get;
            set;
        }
    }
}
