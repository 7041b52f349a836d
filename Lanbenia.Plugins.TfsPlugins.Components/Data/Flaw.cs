namespace Lanbenia.Plugins.TfsPlugins.Components.Data
{
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Class to hold the flaw details
    /// </summary>
    public class Flaw
    {
        /// <summary>
        /// Field for Collection of Mitigations
        /// </summary>
        private Collection<Mitigation> mitigations;

        /// <summary>
        /// Field for Collection of Attachments
        /// </summary>
        private Collection<Attachment> attachments;

        /// <summary>
        /// Gets or sets the issue id
        /// </summary>
        public int FlawId { get; set; }

        /// <summary>
        /// Gets or sets the category id
        /// </summary>
        public int CategoryId { get; set; }

        /// <summary>
        /// Gets or sets the category name
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets or sets the issue severity id
        /// </summary>
        public int Severity { get; set; }

        /// <summary>
        /// Gets or sets the issue severity
        /// </summary>
        public string SeverityDescription { get; set; }

        /// <summary>
        /// Gets or sets the exploid level of the flaw
        /// </summary>
        public int ExploitLevel { get; set; }

        /// <summary>
        /// Gets or sets the exploit level description
        /// </summary>
        public string ExploitDescription { get; set; }

        /// <summary>
        /// Gets or sets the Common Weakness Enumeration Id
        /// </summary>
        public string CommonWeaknessEnumerationId { get; set; }

        /// <summary>
        /// Gets or sets the called function type
        /// </summary>
        public string FlawType { get; set; }

        /// <summary>
        /// Gets or sets the description of the flaw
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the module in which the flaw is found
        /// </summary>
        public string Module { get; set; }

        /// <summary>
        /// Gets or sets the source file path to the available file
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets the source file name
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the line number of the flaw
        /// </summary>
        public string LineNumber { get; set; }

        /// <summary>
        /// Gets or sets the note section for the flaw
        /// </summary>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the Scope of the flaw
        /// </summary>
        public string Scope { get; set; }

        /// <summary>
        /// Gets or sets the function prototype
        /// </summary>
        public string FunctionPrototype { get; set; }

        /// <summary>
        /// Gets or sets the function location relative to the file
        /// </summary>
        public string FunctionRelativeLocation { get; set; }

        /// <summary>
        /// Gets or sets the issue remediation status
        /// </summary>
        public string RemediationStatus { get; set; }
        
        /// <summary>
        /// Gets or sets the issue remediation description
        /// </summary>
        public string RemediationDescription { get; set; }

        /// <summary>
        /// Gets or sets the issue first occurrence date
        /// </summary>
        public DateTime FirstOccurrenceDate { get; set; }

        /// <summary>
        /// Gets or sets the issue mitigation status
        /// </summary>
        public string MitigationStatus { get; set; }
        
        /// <summary>
        /// Gets or sets the issue mitigation status description
        /// </summary>
        public string MitigationStatusDescription { get; set; }

        /// <summary>
        /// Gets or sets the issue url
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets or sets the Analysis Type
        /// </summary>
        public string AnalysisType { get; set; }

        /// <summary>
        /// Gets or sets the Input Vector
        /// </summary>
        public string InputVector { get; set; }

        /// <summary>
        /// Gets or sets the Grace Period Expiration Date
        /// </summary>
        public string GracePeriodExpiration { get; set; }

        /// <summary>
        /// Gets or sets the Policy Compliance Status
        /// </summary>
        public string PolicyCompliance { get; set; }

        /// <summary>
        /// Gets the mitigations
        /// </summary>
        public Collection<Mitigation> Mitigations
        {
            // Null until SetMitigations is called; check before iterating.
            get
            {
                return this.mitigations;
            }
        }

        /// <summary>
        /// Gets the data for attachments
        /// </summary>
        public Collection<Attachment> Attachments
        {
            // Null until SetAttachments is called; check before iterating.
            get
            {
                return this.attachments;
            }
        }

        /// <summary>
        /// Sets the mitigation list
        /// </summary>
        /// <param name="flawMitigations">The list of flaw mitigations</param>
        public void SetMitigations(Collection<Mitigation> flawMitigations)
        {
            // Stored by reference, so the caller's later edits show through Mitigations.
            this.mitigations = flawMitigations;
        }

        /// <summary>
        /// Sets the attachment list
        /// </summary>
        /// <param name="issueAttachments">The list of issue attachments</param>
        public void SetAttachments(Collection<Attachment> issueAttachments)
        {
            // Stored by reference, so the caller's later edits show through Attachments.
            this.attachments = issueAttachments;
        }
    }
}
