namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// Attachment class.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Gets or sets the attachment format.
        /// </summary>
        public string AttachmentFormat
        {
            // Both properties are plain strings with no format checks here, so any encoding or
            // format rules belong to whoever reads or writes them.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the attachment data.
        /// </summary>
        public string AttachmentData
        {
            get;
            set;
        }
    }
}
