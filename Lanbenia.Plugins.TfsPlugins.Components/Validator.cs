namespace Lanbenia.Plugins.TfsPlugins.Components
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Handles all validation tasks for the components library.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Validates the provided url is a Team Foundation Server data source.
        /// </summary>
        /// <param name="userName">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="serverUri">Team Foundation Server URI.</param>
        /// <returns>Validation result of the connection.</returns>
        public static KeyValuePair<string, bool> ValidateTeamFoundationServerConnection(string userName, string password, Uri serverUri)
        {
            // Only delegates, so the message text and result come entirely from TfsApiWrapper.
            return TfsApiWrapper.ValidateTeamFoundationServerConnection(userName, password, serverUri);
        }

        /// <summary>
        /// Validates the provided username and password.
        /// </summary>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <param name="isApiCredential">Boolean value which indicates whether the credentials are api credentials or not.</param>
        /// <returns>Validation results of the user credentials.</returns>
        public static KeyValuePair<string, bool> ValidatePlatformConnection(string userName, string password, bool isApiCredential)
        {
            // A new wrapper is created for each call, so no connection state is kept between
            // validations.
            return new LanbeniaApiWrapper(userName, password, isApiCredential).ValidatePlatformConnection();
        }

        /// <summary>
        /// Validates the flaw threshold number.
        /// </summary>
        /// <param name="thresholdNumber">The threshold number to validate.</param>
        /// <returns>Result of the validation.</returns>
        public static KeyValuePair<string, bool> ValidateThresholdNumber(string thresholdNumber)
        {
            // The default pair (null, false) is overwritten on every path below.
            KeyValuePair<string, bool> validationResult = new KeyValuePair<string, bool>();

            int thresholdNumberValue = 0;
            if (!string.IsNullOrEmpty(thresholdNumber))
            {
                // TryParse rejects non-numeric text and values beyond int range, for example
                // "3000000000", and those get the same message as an empty input.
                if (int.TryParse(thresholdNumber, out thresholdNumberValue))
                {
                    // Zero and negative values are rejected, so "1" is the smallest accepted
                    // threshold.
                    if (thresholdNumberValue > 0)
                    {
                        validationResult = new KeyValuePair<string, bool>(string.Empty, true);
                    }
                    else
                    {
                        validationResult = new KeyValuePair<string, bool>(Resource.InvalidIntegerValueMessage, false);
                    }
                }
                else
                {
                    validationResult = new KeyValuePair<string, bool>(Resource.InvalidIntegerValueMessage, false);
                }
            }
            else
            {
                validationResult = new KeyValuePair<string, bool>(Resource.InvalidIntegerValueMessage, false);
            }

            return validationResult;
        }

        /// <summary>
        /// Validates the custom field input.
        /// </summary>
        /// <param name="customField">Custom field input.</param>
        /// <param name="previousCustomField">Stores previous custom field.</param>
        /// <returns>KeyValuePair containing the response message and true (if validated) or false.</returns>
        public static KeyValuePair<string, bool> ValidateCustomField(string customField, string previousCustomField)
        {
            // Starts as invalid with an empty message; the one path that keeps this is a previous
            // field set while the new field is empty.
            KeyValuePair<string, bool> validationResult = new KeyValuePair<string, bool>(string.Empty, false);
            if (!string.IsNullOrEmpty(previousCustomField))
            {
                if (!string.IsNullOrEmpty(customField))
                {
                    // A new value equal to the previous field is refused because it is already
                    // taken; the comparison is ordinal and case-sensitive.
                    if (customField.Equals(previousCustomField))
                    {
                        validationResult = new KeyValuePair<string, bool>(Resource.AvailableProjectCollectionCustomFieldMessage, false);
                    }
                    else
                    {
                        // Accepts only "Custom", one whitespace character, then a digit from 1 to
                        // 5, so "Custom 3" passes while "custom 3" and "Custom 6" fail.
                        Regex fieldIndex = new Regex("^Custom\\s[1-5]$");
                        Match fieldMatch = fieldIndex.Match(customField);
                        if (fieldMatch.Success)
                        {
                            validationResult = new KeyValuePair<string, bool>(string.Empty, true);
                        }
                        else
                        {
                            validationResult = new KeyValuePair<string, bool>(Resource.ValidCustomFieldMessage, false);
                        }
                    }
                }
            }
            else
            {
                // With no previous field, an empty input is an error with a message rather than a
                // silent failure.
                if (!string.IsNullOrEmpty(customField))
                {
                    Regex fieldIndex = new Regex("^Custom\\s[1-5]$");
                    Match fieldMatch = fieldIndex.Match(customField);
                    if (fieldMatch.Success)
                    {
                        validationResult = new KeyValuePair<string, bool>(string.Empty, true);
                    }
                    else
                    {
                        validationResult = new KeyValuePair<string, bool>(Resource.ValidCustomFieldMessage, false);
                    }
                }
                else
                {
                    validationResult = new KeyValuePair<string, bool>(Resource.ValidCustomFieldMessage, false);
                }
            }

            return validationResult;
        }

        /// <summary>
        /// Validates provided Team Project is present in TFS project collection and it is valid.
        /// </summary>
        /// <param name="project">project name</param>
        /// <param name="projectCollection">project collection</param>
        /// <param name="inputUri">TFS server uri.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Validation results of the project.</returns>
        public static KeyValuePair<string, bool> ValidateProject(string project, string projectCollection, Uri inputUri, string userName, string password)
        {
            // Only delegates; whether the project exists in the collection is decided by
            // TfsApiWrapper.
            return TfsApiWrapper.ValidateProject(project, projectCollection, inputUri, userName, password);
        }

        /// <summary>
        /// Validates provided Team Foundation Server Project Collection.
        /// </summary>
        /// <param name="projectCollection">Project Collection name</param>
        /// <param name="inputUri">TFS server URI.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <returns>Validation result of the project collection.</returns>
        public static KeyValuePair<string, bool> ValidateProjectCollection(string projectCollection, Uri inputUri, string userName, string password)
        {
            // Only delegates to TfsApiWrapper.
            return TfsApiWrapper.ValidateProjectCollection(projectCollection, inputUri, userName, password);
        }

        /// <summary>
        /// Validates the flaw import settings input.
        /// </summary>
        /// <param name="value">Input value to be validated.</param>
        /// <returns>KeyValuePair containing the response message and true (if validated) or false.</returns>
        public static KeyValuePair<string, bool> ValidateFlawImportSetting(string value)
        {
            // An empty or null value leaves the default pair (null, false), so it fails with no
            // message.
            KeyValuePair<string, bool> validationResult = new KeyValuePair<string, bool>();

            // Validate user input
            if (!string.IsNullOrEmpty(value))
            {
                bool projectImportValue;
                // bool.TryParse accepts "true" or "false" in any letter case; "yes" or "1" are
                // rejected.
                bool isBool = bool.TryParse(value, out projectImportValue);
                validationResult = isBool ? new KeyValuePair<string, bool>(string.Empty, true) : new KeyValuePair<string, bool>(Resource.InvalidFlawImportSettingsMessage, false);
            }

            return validationResult;
        }

        /// <summary>
        /// Validates the confirmation user input.
        /// </summary>
        /// <param name="userInput">Input value to be validated.</param>
        /// <returns>KeyValuePair containing the response message and true (if validated) or false.</returns>
        public static KeyValuePair<string, bool> ValidateConfirmationUserInput(string userInput)
        {
            KeyValuePair<string, bool> validationResult = new KeyValuePair<string, bool>();

            // Validate user input
            if (!string.IsNullOrEmpty(userInput))
            {
                // Case-insensitive through the invariant culture, so "yes", "Yes" and "NO" all
                // pass, but a value with surrounding spaces does not.
                if (userInput.ToUpper(CultureInfo.InvariantCulture).Equals("YES") || userInput.ToUpper(CultureInfo.InvariantCulture).Equals("NO"))
                {
                    validationResult = new KeyValuePair<string, bool>(string.Empty, true);
                }
                else
                {
                    validationResult = new KeyValuePair<string, bool>(Resource.InvalidResponseMessage, false);
                }
            }
            else
            {
                validationResult = new KeyValuePair<string, bool>(Resource.InvalidResponseMessage, false);
            }

            return validationResult;
        }
    }
}
