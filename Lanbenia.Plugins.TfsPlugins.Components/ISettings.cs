namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// Interface for specifying any settings storage
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Reads one setting by key as text, while saving takes any object.
        /// </summary>
        string RetrieveSettings(string key);

        void SaveSettings(string key, object value);
    }
}
