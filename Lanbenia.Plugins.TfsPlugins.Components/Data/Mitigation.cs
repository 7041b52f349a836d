/*
 * Holds one mitigation record as five plain text properties, with no validation or conversion.
 */
namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    /// <summary>
    /// Summary description for Mitigations.
    /// </summary>
    public class Mitigation
    {
        public string Status { get; set; }

        public string Description { get; set; }

        public string User { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// Kept as a string, so no date format is enforced here.
        /// </summary>
        public string Date { get; set; }
    }
}
