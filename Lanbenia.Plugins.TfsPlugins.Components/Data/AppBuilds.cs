namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Class to hold the application builds of an account
    /// </summary>
    public class AppBuilds
    {
        /// <summary>
        /// Field for collection of application builds
        /// </summary>
        private Collection<Application> applications;

        /// <summary>
        /// Gets or sets the account id for the currently logged in user
        /// </summary>
        public int AccountId { get; set; }

        /// <summary>
        /// Gets the applications list
        /// </summary>
        public Collection<Application> Applications
        {
            // Null until SetApplications is called.
            get
            {
                return this.applications;
            }
        }

        /// <summary>
        /// Sets the application list 
        /// </summary>
        /// <param name="apps">The list of applications</param>
        public void SetApplications(Collection<Application> apps)
        {
            // Stored by reference; the caller's later edits show through Applications.
            this.applications = apps;
        }
    }
}
