namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// POCO structure for custom field data
    /// </summary>
    public class CustomField
    {
        /// <summary>
        /// Gets and sets the <see cref="Name"/>
        /// </summary>
        public string Name
        {
            // Not validated: null and empty names are accepted, and nothing here stops two fields
            // from sharing a name.
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the <see cref="Value"/>
        /// </summary>
        public string Value
        {
            get;
            set;
        }
    }
}
