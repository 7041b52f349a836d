/*
 * Declares the import contract: an immediate import that returns a collection of strings, an
 * import handed to a scheduler with an integer option, and a check of single settings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lanbenia.Plugins.TfsPlugins.Service
{
    public interface ITeamFoundationImportService
    {
        /// <summary>
        /// OnetimeImportService returns null when settings hold fewer than two entries, when the
        /// import is scheduled instead, or when it catches an exception.
        /// </summary>
        Collection<string> ImportFlaws(IDictionary<string, object> settings);

        void ExecuteScheduledImport(int schedulerTimeSpanOption, IDictionary<string, object> settings);

        KeyValuePair<string, bool> Validate(string key, object value);
    }
}
