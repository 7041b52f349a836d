namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// Class to store severity category information from Lanbenia data.
    /// </summary>
    public class SeverityCategory
    {
        /// <summary>
        /// Gets or sets the category id.
        /// </summary>
        public string CategoryId
        {
            // Both the id and the name are held as strings, so any numeric meaning of the id is
            // left to the code that reads it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the category name.
        /// </summary>
        public string CategoryName
        {
            get;
            set;
        }
    }
}
