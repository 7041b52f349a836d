using System.Collections.Generic;
using System.Configuration;
using Lanbenia.Plugins.TfsPlugins.Common;
using Lanbenia.Plugins.TfsPlugins.Xml;

namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// Class for accessing all of the applications custom settings
    /// </summary>
    public static class ApplicationSettings
    {
        private static readonly Logger Logger = new Logger(typeof(ApplicationSettings));

        /// <summary>
        /// Saves the application settings via the XML Manager
        /// </summary>
        public static bool SaveApplicationSettings(IDictionary<string, object> settings)
        {
            // Stays false when settings is null or one of the caught settings exceptions is
            // thrown, so callers can only tell that nothing was saved, not why.
            bool settingsPersisted = false;
            try
            {
                // A null dictionary is skipped instead of being passed on to the XML store.
                if (settings != null)
                {
                    settingsPersisted = XmlManager.SaveSettings(settings);
                }
            }
            catch (SettingsPropertyNotFoundException settingsPropertyNotFound)
            {
                Logger.Error(settingsPropertyNotFound.Message);
            }
            catch (SettingsPropertyIsReadOnlyException propertyIsReadOnlyException)
            {
                Logger.Error(propertyIsReadOnlyException.Message);
            }
            catch (SettingsPropertyWrongTypeException wrongTypeException)
            {
                Logger.Error(wrongTypeException.Message);
            }

            // Exceptions other than the three caught settings types are not caught here and reach
            // the caller.
            return settingsPersisted;
        }

        /// <summary>
        /// Retrieves a specific setting
        /// </summary>
        public static string RetrieveSetting(string key)
        {
            string retVal = string.Empty;

            // A null or empty key returns an empty string without reading the XML store.
            if (!string.IsNullOrEmpty(key))
            {
                // The store is read again on every call; an absent key or a null value returns
                // empty.
                object value;
                if (XmlManager.RetrieveSettings().TryGetValue(key, out value) && value != null)
                {
                    retVal = value.ToString();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Retrieves all application settings via the XMLManager
        /// </summary>
        public static IDictionary<string, object> RetrieveApplicationSettings()
        {
            return XmlManager.RetrieveSettings();
        }

        /// <summary>
        /// Saves the various settings with the XML Manager
        /// </summary>
        private static void SaveSettings(IDictionary<string, object> settings)
        {
            // Only TeamFoundationException is logged here; the result of the save is discarded.
            try
            {
                if (settings != null)
                {
                    XmlManager.SaveSettings(settings);
                }
            }
            catch (TeamFoundationException teamFoundationException)
            {
                Logger.Error(teamFoundationException.Message);
            }
        }
    }
}
