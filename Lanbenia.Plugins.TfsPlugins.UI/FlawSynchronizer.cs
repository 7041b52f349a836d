namespace Lanbenia.Plugins.TfsPlugins.UI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Security;
    using System.Text;
    using System.Threading;
    using Lanbenia.Plugins.TfsPlugins.Common;

    /// <summary>
    /// Defines the FlawSynchronizer class.
    /// </summary>
    public class FlawSynchronizer : IDisposable
    {
        /// <summary>
        /// Defines the Logger.
        /// </summary>
        private static readonly Common.Logger Logger = new Common.Logger(typeof(FlawSynchronizer));

        /// <summary>
        /// Defines the isSettingsAvailable.
        /// </summary>
        private static bool isSettingsAvailable = false;

        /// <summary>
        /// Defines the tfs.
        /// </summary>
        private static Service.OnetimeImportService tfs;

        /// <summary>
        /// Defines the isFlawImportInitiated.
        /// </summary>
        private static bool isFlawImportInitiated = false;

        /// <summary>
        /// Defines the isApplicationExitRequested.
        /// </summary>
        private static bool isApplicationExitRequested = false;

        /// <summary>
        /// Defines the settings.
        /// </summary>
        private static Dictionary<string, object> settings;

        /// <summary>
        /// Defines the scheduleTimeOption.
        /// </summary>
        private static int scheduleTimeOption;

        /// <summary>
        /// Defines the projectCollectionCustomFieldResponse.
        /// </summary>
        private static string projectCollectionCustomFieldResponse;

        /// <summary>
        /// Defines the thresholdNumberResponse.
        /// </summary>
        private static string thresholdNumberResponse;

        /// <summary>
        /// Defines the projectCustomFieldResponse.
        /// </summary>
        private static string projectCustomFieldResponse;

        /// <summary>
        /// Defines the serverUrlResponse.
        /// </summary>
        private static string serverUrlResponse;

        /// <summary>
        /// Defines the labelResponses.
        /// </summary>
        private static string labelResponses;

        /// <summary>
        /// Defines the allFlawImportResponse.
        /// </summary>
        private static string allFlawImportResponse;

        /// <summary>
        /// Defines the isAllFlawsImport.
        /// </summary>
        private static bool isAllFlawsImport;

        /// <summary>
        /// Defines the isAllFlawImportEnabled.
        /// </summary>
        private static bool isAllFlawImportEnabled;

        /// <summary>
        /// Defines the isFlawsEffectingPolicyImport.
        /// </summary>
        private static bool isFlawsEffectingPolicyImport;

        /// <summary>
        /// Defines the isAllUnmitigatedFlawsImport.
        /// </summary>
        private static bool isAllUnmitigatedFlawsImport;

        /// <summary>
        /// Defines the isAllUnmitigatedFlawsEffectingPolicyImport.
        /// </summary>
        private static bool isAllUnmitigatedFlawsEffectingPolicyImport;

        /// <summary>
        /// Defines the isFlawImportScheduled.
        /// </summary>
        private static bool isFlawImportScheduled;

        /// <summary>
        /// Defines the apiCredentialType.
        /// </summary>
        private string apiCredentialType;

        /// <summary>
        /// Defines the teamFoundationServerUserNameResponse.
        /// </summary>
        private SecureString teamFoundationServerUserNameResponse;

        /// <summary>
        /// Defines the teamFoundationServerPasswordResponse.
        /// </summary>
        private SecureString teamFoundationServerPasswordResponse;

        /// <summary>
        /// Defines the platformPasswordResponse.
        /// </summary>
        private SecureString platformPasswordResponse;

        /// <summary>
        /// Defines the platformUserNameResponse.
        /// </summary>
        private SecureString platformUserNameResponse;

        /// <summary>
        /// Defines the watch.
        /// </summary>
        private Stopwatch watch;

        /// <summary>
        /// Defines the connectionAttempts.
        /// </summary>
        private int connectionAttempts = 0;

        /// <summary>
        /// Defines the defaultConnectionAttempts.
        /// </summary>
        private int defaultConnectionAttempts = 0;

        /// <summary>
        /// Defines the validationResults.
        /// </summary>
        private KeyValuePair<string, bool> validationResults;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlawSynchronizer"/> class.
        /// </summary>
        public FlawSynchronizer()
        {
        }

        /// <summary>
        /// Main method.
        /// </summary>
        /// <param name="args">The arguments<see cref="string[]"/>.</param>
        private static void Main(string[] args)
        {
            // The mutex name is a fixed string, so a second process that opens the same name finds
            // it already held.
            const String AppGuid = "FlawSynchronizer";
            using (Mutex mutex = new Mutex(false, AppGuid))
            {
                // WaitOne with a zero timeout returns at once. False means another process holds
                // the mutex, and this instance then returns without showing anything.
                bool isApplicationRunning = !mutex.WaitOne(0, false);
                if (isApplicationRunning)
                {
                    return;
                }

                // An exception that escapes the prompt chain ends up here, for example a
                // FormatException from int.Parse or bool.Parse on a saved setting. Its message
                // goes to the logger, the console waits for a key, and the program then exits.
                try
                {
                    // The title is set before the window is resized, so a SetWindowSize exception
                    // still leaves the title in place, and Main's catch reports the exception.
                    Console.Title = Resource.ConsoleTitleDescription;
                    // A 90-column window fits the 89-column banner. The size is kept within the
                    // largest the console allows, as SetWindowSize throws beyond it.
                    Console.SetWindowSize(Math.Min(90, Console.LargestWindowWidth), Math.Min(52, Console.LargestWindowHeight));
                    // Disposing the instance releases the SecureString answers it holds, once the
                    // whole recursive run has unwound back to here.
                    using (FlawSynchronizer flawSynchronizer = new FlawSynchronizer())
                    {
                        flawSynchronizer.StartApplication();
                    }
                }
                catch (Exception ex)
                {
                    // The colour is set before logging and reset after it, so any console output
                    // the logger writes in between appears in red.
                    Console.ForegroundColor = ConsoleColor.Red;
                    Logger.Error(ex.Message);
                    Console.ResetColor();

                    // Waits for a key so the error stays on screen until the program exits.
                    Console.WriteLine(Resource.ApplicationContinueMessage);
                    Console.ReadKey();
                }
            }

            // Reached after both normal and failed runs, and after a second instance gives up on
            // the mutex; the exit code is 0 in every case.
            Environment.Exit(0);
        }

        /// <summary>
        /// The SaveSettings.
        /// </summary>
        private void SaveSettings()
        {
            // Packs every answer gathered by the prompt methods into one dictionary of eighteen
            // string entries and asks the import service to persist it. Booleans are written with
            // the invariant culture, so they read back as True or False, which the bool.Parse
            // calls in FormatUserSavedImportSettings accept. The SecureString answers are turned
            // back into plain strings here. Fields not set during this run keep their earlier
            // values: on a first run scheduleTimeOption stays 0 when scheduling is declined, and
            // thresholdNumberResponse stays null when all-flaw import is chosen.
            bool status;

            // Dictionary.Add throws on a repeated key, so each Constants key used below must be
            // distinct.
            Dictionary<string, object> userInput = new Dictionary<string, object>();
            userInput.Add(Constants.AppSettingAvailable, bool.TrueString);
            userInput.Add(Constants.AppSettingsServerUrl, serverUrlResponse);
            userInput.Add(Constants.AppSettingsTeamFoundationProjectCollectionKey, projectCollectionCustomFieldResponse);
            userInput.Add(Constants.AppSettingsApiCredentialType, apiCredentialType);
            userInput.Add(Constants.AppSettingsPlatformUserNameKey, Encryption.SecureStringToString(platformUserNameResponse));
            userInput.Add(Constants.AppSettingsPlatformPasswordKey, Encryption.SecureStringToString(platformPasswordResponse));
            userInput.Add(Constants.AppSettingsThresholdNumberKey, thresholdNumberResponse);
            userInput.Add(Constants.AppSettingsTeamFoundationProjectKey, projectCustomFieldResponse);
            userInput.Add(Constants.AppSettingsTeamFoundationUserNameKey, Encryption.SecureStringToString(teamFoundationServerUserNameResponse));
            userInput.Add(Constants.AppSettingsTeamFoundationPasswordKey, Encryption.SecureStringToString(teamFoundationServerPasswordResponse));
            userInput.Add(Constants.AppSettingsAllFlawsKey, isAllFlawsImport.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsFlawsEffectingPolicyKey, isFlawsEffectingPolicyImport.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsAllUnmitigatedFlawsKey, isAllUnmitigatedFlawsImport.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsAllUnmitigatedFlawsEffectingPolicyKey, isAllUnmitigatedFlawsEffectingPolicyImport.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsUserSpecifiedLabels, labelResponses);
            userInput.Add(Constants.AppSettingsAllFlawImport, isAllFlawImportEnabled.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsSchedulerTimeSpan, scheduleTimeOption.ToString(CultureInfo.InvariantCulture));
            userInput.Add(Constants.AppSettingsImportScheduled, isFlawImportScheduled.ToString(CultureInfo.InvariantCulture));

            // The dictionary is stored in the static field because InitiateFlawImport passes this
            // same object to ImportFlaws when new settings were entered. It must be set before
            // that call.
            settings = userInput;

            status = Service.OnetimeImportService.SaveSettings(settings);
            // A failed save restarts the whole program through a nested StartApplication call.
            // When that call returns, the caller's remaining steps are skipped only if the nested
            // run left one of the two static flags set.
            if (!status)
            {
                Console.WriteLine(string.Empty);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Resource.SaveSettingsNotSuccessFulMessage);
                Console.ResetColor();

                Console.WriteLine(string.Empty);
                Console.WriteLine(Resource.ApplicationContinueMessage);
                Console.ReadKey();

                Console.Clear();

                this.StartApplication();
            }
            else
            {
                Console.WriteLine(Resource.SavedSettingsMessage);
            }
        }

        /// <summary>
        /// The ReadPassword.
        /// </summary>
        /// <param name="password">The password<see cref="string"/>.</param>
        private static void ReadPassword(ref string password)
        {
            // Reads keys without echoing them, writes one mask string for each accepted key, and
            // returns the text through the ref parameter once Enter is pressed. Backspace removes
            // the last character only when there is one. Unlike PerformKeyOperations, this method
            // does not filter keys that carry no character, such as arrows, so those keys add a
            // '\0' character. Example: the keys a, b, Backspace, c, Enter give "ac".
            ConsoleKeyInfo key;
            string response = string.Empty;
            do
            {
                key = Console.ReadKey(true);
                if (!(key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.Enter))
                {
                    response = response + key.KeyChar;
                    Console.Write(Resource.FlawSynchronizerReadPassword);
                }
                else
                {
                    if ((key.Key == ConsoleKey.Backspace) && (response.Length > 0))
                    {
                        response = response.Substring(0, (response.Length - 1));
                        Console.Write(Resource.Backspace);
                    }
                }
            }
            while (key.Key != ConsoleKey.Enter);
            password = response;
            response = string.Empty;
        }

        /// <summary>
        /// The PrintApplicationInformation.
        /// </summary>
        private static void PrintApplicationInformation()
        {
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            // The middle banner line is the product name, the word ver and the version; a name of
            // Sync with version 2.1 gives "Sync ver 2.1".
            string information = string.Format(CultureInfo.InvariantCulture, "{0} ver {1}", fileVersionInfo.ProductName, fileVersionInfo.ProductVersion);

            string copyRightStatement = string.Format(CultureInfo.InvariantCulture, "{0}", fileVersionInfo.LegalCopyright);
            string applicationInformation = FormatApplicationInformation(information, copyRightStatement);

            Console.Write(applicationInformation);
        }

        /// <summary>
        /// The FormatApplicationInformation.
        /// </summary>
        /// <param name="applicationInformation">The applicationInformation<see cref="string"/>.</param>
        /// <param name="copyRightStatement">The copyRightStatement<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string FormatApplicationInformation(string applicationInformation, string copyRightStatement)
        {
            StringBuilder reportTemplate = new StringBuilder();
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(89, false));
            // PrintSpecialCharacters(0, true) returns an empty string, so this row is six
            // asterisks, 77 spaces and six asterisks, 89 columns in all.
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(6, false) + FlawSynchronizer.PrintSpecialCharacters(0, true));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(77, true));
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(6, false));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(6, false) + FlawSynchronizer.PrintSpecialCharacters(22, true));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(0, true) + applicationInformation + FlawSynchronizer.PrintSpecialCharacters(17, true));
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(6, false));

            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(6, false) + FlawSynchronizer.PrintSpecialCharacters(0, true));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(77, true));
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(6, false));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(6, false) + FlawSynchronizer.PrintSpecialCharacters(13, true));
            reportTemplate.Append(copyRightStatement);
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(10, true) + FlawSynchronizer.PrintSpecialCharacters(6, false));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(6, false) + FlawSynchronizer.PrintSpecialCharacters(0, true));
            reportTemplate.Append(FlawSynchronizer.PrintSpecialCharacters(77, true));
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(6, false));

            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(89, false));
            // A line holding one space, which leaves an empty-looking line under the frame.
            reportTemplate.AppendLine(FlawSynchronizer.PrintSpecialCharacters(1, true));
            return reportTemplate.ToString();
        }

        /// <summary>
        /// The PrintSpecialCharacters.
        /// </summary>
        /// <param name="numberOfTimes">The numberOfTimes<see cref="int"/>.</param>
        /// <param name="isSpace">The isSpace<see cref="bool"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string PrintSpecialCharacters(int numberOfTimes, bool isSpace)
        {
            // Returns numberOfTimes asterisks when isSpace is false and numberOfTimes spaces
            // otherwise, so (3, false) gives "***" and (3, true) gives three spaces. Zero gives an
            // empty string in both modes. A negative count gives an empty string for asterisks,
            // but PadLeft throws ArgumentOutOfRangeException for spaces.
            StringBuilder printPattern = new StringBuilder();
            if (!isSpace)
            {
                for (int index = 0; index < numberOfTimes; index++)
                {
                    printPattern.Append("*");
                }
            }
            else
            {
                printPattern.Append(string.Empty.PadLeft(numberOfTimes));
            }

            return printPattern.ToString();
        }

        /// <summary>
        /// The ReadLine.
        /// </summary>
        /// <param name="defaultValue">The defaultValue<see cref="string"/>.</param>
        /// <param name="isMaskedtext">The isMaskedtext<see cref="bool"/>.</param>
        /// <param name="isSettingsAvailable">The isSettingsAvailable<see cref="bool"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string ReadLine(string defaultValue, bool isMaskedtext, bool isSettingsAvailable)
        {
            // Shows a prompt's starting value, lets the user edit it through PerformKeyOperations
            // and returns the final text. Masked input starts from defaultValue whenever it is
            // non-empty, showing one mask per character, whatever isSettingsAvailable is; callers
            // pass an empty string when no settings are saved. Plain input starts from
            // defaultValue only when isSettingsAvailable is true; otherwise the default is ignored
            // and input starts empty. Example with saved settings and default "abc": the keys
            // Backspace, d, Enter return "abd".
            string response = string.Empty;
            char[] defaultCharacters;
            if (isMaskedtext)
            {
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    defaultCharacters = defaultValue.ToCharArray();
                    Console.ForegroundColor = ConsoleColor.White;
                    foreach (char character in defaultCharacters)
                    {
                        response = response + character;
                        Console.Write(Resource.FlawSynchronizerReadPassword);
                    }

                    Console.ResetColor();
                    // The characters collected in the loop above already equal defaultValue, so
                    // this assignment leaves response unchanged. The loop's effect is the masks it
                    // writes.
                    response = defaultValue;

                    // The return value is discarded because response is passed by ref and is
                    // updated in place with the same text; the call in the plain branch works the
                    // same way.
                    FlawSynchronizer.PerformKeyOperations(isMaskedtext, ref response);
                }
                else
                {
                    response = FlawSynchronizer.PerformKeyOperations(isMaskedtext, ref response);
                }
            }
            else
            {
                if (isSettingsAvailable)
                {
                    Console.ForegroundColor = ConsoleColor.White;
                    // The default is written in white as if it had been typed, so Backspace can
                    // erase into it. Console.Write with a null string writes nothing.
                    Console.Write(defaultValue);
                    Console.ResetColor();
                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        response = defaultValue;
                    }

                    FlawSynchronizer.PerformKeyOperations(isMaskedtext, ref response);
                }
                else
                {
                    response = FlawSynchronizer.PerformKeyOperations(isMaskedtext, ref response);
                }
            }

            return response;
        }

        /// <summary>
        /// The PerformKeyOperations.
        /// </summary>
        /// <param name="isMaskedtext">The isMaskedtext<see cref="bool"/>.</param>
        /// <param name="response">The response<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string PerformKeyOperations(bool isMaskedtext, ref string response)
        {
            // Enter ends input and echoes a newline. Backspace on empty input is ignored. Other
            // keys with no character, such as arrows and function keys, are ignored (a terminal's
            // Backspace may come with none). Any other key appends its KeyChar.
            ConsoleKeyInfo key = default(ConsoleKeyInfo);
            // ReadKey(true) suppresses the console's own echo, so this method decides what
            // appears: a mask string for masked input, or the typed character in white otherwise.
            // The text is kept in the ref parameter and also returned, so callers may use either.
            do
            {
                key = Console.ReadKey(true);
                if (key.KeyChar == '\0' && key.Key != ConsoleKey.Backspace)
                {
                    continue;
                }

                if (!(key.Key == ConsoleKey.Backspace || key.Key == ConsoleKey.Enter))
                {
                    if (isMaskedtext)
                    {
                        response = response + key.KeyChar;
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.Write(Resource.FlawSynchronizerReadPassword);
                        Console.ResetColor();
                    }
                    else
                    {
                        response = response + key.KeyChar;
                        Console.ForegroundColor = ConsoleColor.White;
                        Console.Write(key.KeyChar);
                        Console.ResetColor();
                    }
                }
                else
                {
                    // Backspace on empty input matches neither test here and is ignored.
                    if ((key.Key == ConsoleKey.Backspace) && (response.Length > 0))
                    {
                        response = response.Substring(0, (response.Length - 1));
                        Console.Write(Resource.Backspace);
                    }
                    else if (key.Key == ConsoleKey.Enter)
                    {
                        // Enter is not added to the text; only a newline is echoed, and the loop
                        // stops here before the while test is reached.
                        Console.Write(Environment.NewLine);
                        break;
                    }
                }
            }
            while (key.Key != ConsoleKey.Enter);
            return response;
        }

        /// <summary>
        /// The ReadImportSettingsForScheduler.
        /// </summary>
        private void ReadImportSettingsForScheduler()
        {
            // Asks whether imports should be scheduled and, if so, which of three schedule options
            // to store in scheduleTimeOption. Like the other prompt methods, it does nothing once
            // an import has started or exit was requested. That matters because it can be reached
            // again after a nested restart has finished.
            if (!isFlawImportInitiated)
            {
                if (!isApplicationExitRequested)
                {
                    Console.WriteLine(string.Empty);
                    int option = 0;
                    Console.Write(Resource.ScheduleflawImportConfirmMessage);
                    // The default answer comes from the saved settings and is shown only when
                    // settings exist. Without them the prompt starts empty, which counts as yes
                    // below.
                    string response = ReadLine(tfs.ImportSettings[Constants.DefaultScheduleImport].ToString(), false, isSettingsAvailable);
                    this.validationResults = tfs.Validate(Constants.DefaultScheduleImport, response);
                    if (this.validationResults.Value)
                    {
                        // An empty answer counts as yes. Any other answer that passes validation
                        // turns scheduling off.
                        isFlawImportScheduled = false;
                        // The answer is trimmed and upper-cased before the comparison, so it
                        // matches only if ConsoleResponseYes is itself upper-case.
                        if (Resource.ConsoleResponseYes.Equals(response.Trim().ToUpperInvariant()) || string.IsNullOrEmpty(response))
                        {
                            isFlawImportScheduled = true;

                            Console.WriteLine(string.Empty);
                            Console.WriteLine(Resource.SelectScheduleOptionMessage);
                            Console.WriteLine(string.Empty);
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 1, Resource.ScheduleOptionOne));
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 2, Resource.ScheduleOptionTwo));
                            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 3, Resource.ScheduleOptionThree));
                            Console.WriteLine(string.Empty);
                            Console.Write(Resource.SpecifyScheduleOptionMesssage);

                            Console.ForegroundColor = ConsoleColor.White;
                            string stringOptionResponse = ReadLine(tfs.ImportSettings[Constants.DefaultScheduleImportOption].ToString(), false, isSettingsAvailable);
                            Console.ResetColor();

                            // Only the integers 1, 2 and 3 are kept: "2" sets scheduleTimeOption
                            // to 2, while "0", "4" or "x" fail the check.
                            bool results = int.TryParse(stringOptionResponse, out option);
                            if (results && 0 < option && option < 4)
                            {
                                scheduleTimeOption = option;
                            }
                            else
                            {
                                Console.WriteLine(string.Empty);
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine(Resource.InvalidSelectionMessage);
                                Console.ResetColor();

                                Console.WriteLine(string.Empty);
                                // A bad option re-enters this method from the yes/no question
                                // instead of repeating only the option prompt.
                                this.ReadImportSettingsForScheduler();
                            }
                        }
                    }
                    else
                    {
                        // When validation fails, the message from the service is shown and, after
                        // a key press, the whole program restarts through a nested
                        // StartApplication call.
                        Console.WriteLine(string.Empty);
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(validationResults.Key);
                        Console.ResetColor();

                        Console.WriteLine(string.Empty);
                        Console.WriteLine(Resource.ApplicationContinueMessage);
                        Console.ReadKey();

                        Console.Clear();

                        this.StartApplication();
                    }
                }
            }
        }

        /// <summary>
        /// The InitiateSaveSettingOptions.
        /// </summary>
        private void InitiateSaveSettingOptions()
        {
            // Offers two choices once all answers are gathered: 1 saves and goes on to the import,
            // and 2 saves and sets isApplicationExitRequested. That flag makes InitiateFlawImport
            // and the other guarded steps skip their work, so the call chain unwinds to Main,
            // which exits.
            int option = 0;
            if (!isFlawImportInitiated)
            {
                if (!isApplicationExitRequested)
                {
                    try
                    {
                        Console.WriteLine(string.Empty);
                        Console.WriteLine(Resource.SelectSaveOptionMessage);
                        Console.WriteLine(string.Empty);
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 1, Resource.SaveOptionOne));
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 2, Resource.SaveOptionTwo));
                        Console.WriteLine(string.Empty);
                        Console.Write(Resource.SpecifySaveOptionMessage);

                        // The save option's default comes from the saved settings and is prefilled
                        // only when settings exist.
                        string stringOptionResponse = ReadLine(tfs.ImportSettings[Constants.DefaultSaveOption].ToString(), false, isSettingsAvailable);
                        bool results = false;

                        // An empty answer counts as option 1. Without saved settings ReadLine
                        // ignores the default, so pressing Enter alone saves and continues.
                        if (string.IsNullOrEmpty(stringOptionResponse))
                        {
                            option = 1;
                            results = true;
                        }
                        else
                        {
                            results = int.TryParse(stringOptionResponse, out option);
                        }

                        if (results)
                        {
                            // Other integers, such as 0 or 3, reach the default branch and restart
                            // the program. Text that is not a number does the same in the else
                            // branch below.
                            switch (option)
                            {
                                case 1:
                                    Console.WriteLine(Resource.SavingSettingsMessage);
                                    this.SaveSettings();
                                    break;

                                case 2:
                                    Console.WriteLine(Resource.SavingSettingsMessage);
                                    this.SaveSettings();
                                    // The flag is set after SaveSettings returns. If that save
                                    // failed, SaveSettings has already run a nested restart before
                                    // this line is reached.
                                    isApplicationExitRequested = true;
                                    // Pauses for a key before the call chain unwinds to the exit.
                                    Console.ReadKey();
                                    break;

                                default:
                                    Console.WriteLine(string.Empty);
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(Resource.InvalidSelectionMessage);
                                    Console.ResetColor();

                                    Console.WriteLine(string.Empty);
                                    Console.WriteLine(Resource.ApplicationContinueMessage);
                                    Console.ReadKey();

                                    Console.Clear();

                                    this.StartApplication();
                                    break;
                            }
                        }
                        else
                        {
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine(Resource.InvalidSelectionMessage);
                            Console.ResetColor();

                            Console.WriteLine(string.Empty);
                            Console.WriteLine(Resource.ApplicationContinueMessage);
                            Console.ReadKey();

                            Console.Clear();

                            this.StartApplication();
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // An exception of one of these three types is only logged, for example an
                        // InvalidOperationException from Console.ReadKey when input is redirected.
                        // The method then returns, and AcquireUserSettings hands back to
                        // StartApplication, which calls InitiateFlawImport.
                        Logger.Error(ex.Message);
                    }
                    catch (SecurityException ex)
                    {
                        Logger.Error(ex.Message);
                    }
                    catch (IOException ex)
                    {
                        Logger.Error(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The StartApplication.
        /// </summary>
        private void StartApplication()
        {
            // Starts each run and every restart. A new import service is created each time, so its
            // ImportSettings reflect whatever was last saved. Restarts call this method
            // recursively from inside the prompt chain, so the static fields and flags carry over
            // from the run that made the call.
            tfs = new Service.OnetimeImportService();
            // The retry budget used by both connection loops. int.Parse throws FormatException if
            // the saved count is not an integer, and Main's catch then ends the program.
            defaultConnectionAttempts = int.Parse(tfs.ImportSettings[Constants.AppSettingsConnectionAttempts].ToString(), CultureInfo.InvariantCulture);

            FlawSynchronizer.PrintApplicationInformation();

            if (tfs.ImportSettings != null)
            {
                // TryParse writes straight into the static isSettingsAvailable, which each later
                // ReadLine call uses to decide whether to prefill answers. A value that does not
                // parse as a boolean sets it to false and takes the else branch, which asks for
                // new settings just as a False value does.
                bool status = bool.TryParse(tfs.ImportSettings[Constants.AppSettingAvailable].ToString(), out isSettingsAvailable);
                if (status)
                {
                    if (isSettingsAvailable)
                    {
                        // With saved settings, the user confirms them or chooses to enter new
                        // ones. In the new-settings branches AcquireUserSettings runs first,
                        // because the import then reads the dictionary that SaveSettings builds.
                        this.InitiateImportWithExsitingSettings();
                    }
                    else
                    {
                        this.AcquireUserSettings();
                        this.InitiateFlawImport(isNewSettings: true);
                    }
                }
                else
                {
                    this.AcquireUserSettings();
                    this.InitiateFlawImport(isNewSettings: true);
                }
            }
        }

        /// <summary>
        /// The ShowAvailableSettings.
        /// </summary>
        private static void ShowAvailableSettings()
        {
            // Prints each saved setting after its label and leaves the value formatting to
            // FormatUserSavedImportSettings. Passwords and keys are never printed; the placeholder
            // constant is passed in their place.
            Console.Write(Resource.ShowAvailableTeamFoundationUrl);
            FormatUserSavedImportSettings(Constants.AppSettingsServerUrl, tfs.ImportSettings[Constants.AppSettingsServerUrl].ToString());

            Console.Write(Resource.ShowAvailableTeamFoundationUserName);
            FormatUserSavedImportSettings(Constants.AppSettingsTeamFoundationUserNameKey, tfs.ImportSettings[Constants.AppSettingsTeamFoundationUserNameKey].ToString());

            Console.Write(Resource.ShowAvailableTeamFoundationPassword);
            FormatUserSavedImportSettings(Constants.AppSettingsTeamFoundationPasswordKey, Constants.PasswordPlaceholderValue);

            Console.Write(Resource.ShowAvailableProjectCollection);
            FormatUserSavedImportSettings(Constants.AppSettingsTeamFoundationProjectCollectionKey, tfs.ImportSettings[Constants.AppSettingsTeamFoundationProjectCollectionKey].ToString());

            Console.Write(Resource.ShowAvailableProject);
            FormatUserSavedImportSettings(Constants.AppSettingsTeamFoundationProjectKey, tfs.ImportSettings[Constants.AppSettingsTeamFoundationProjectKey].ToString());

            // The saved credential type decides whether the platform pair is labelled as an id and
            // key or as a user name and password. Equals here is case-sensitive, and the type is
            // saved in lower case.
            bool isApiCredentialTypeIdKey = tfs.ImportSettings[Constants.AppSettingsApiCredentialType].ToString().Equals(Constants.CredentialTypeIsIdKey);
            if (isApiCredentialTypeIdKey)
            {
                Console.Write(Resource.ShowAvailablePlatformId);
                FormatUserSavedImportSettings(Constants.AppSettingsPlatformUserNameKey, tfs.ImportSettings[Constants.AppSettingsPlatformUserNameKey].ToString());
                Console.Write(Resource.ShowAvailablePlatformKey);
                FormatUserSavedImportSettings(Constants.AppSettingsPlatformPasswordKey, Constants.PasswordPlaceholderValue);
            }
            else
            {
                Console.Write(Resource.ShowAvailablePlatformUserName);
                FormatUserSavedImportSettings(Constants.AppSettingsPlatformUserNameKey, tfs.ImportSettings[Constants.AppSettingsPlatformUserNameKey].ToString());
                Console.Write(Resource.ShowAvailablePlatformPassword);
                FormatUserSavedImportSettings(Constants.AppSettingsPlatformPasswordKey, Constants.PasswordPlaceholderValue);
            }

            Console.Write(Resource.ShowAvailableAllFlawImportEnabled);
            FormatUserSavedImportSettings(Constants.AppSettingsAllFlawImport, tfs.ImportSettings[Constants.AppSettingsAllFlawImport].ToString());

            Console.Write(Resource.ShowAvailableImportThreshold);
            FormatUserSavedImportSettings(Constants.AppSettingsThresholdNumberKey, tfs.ImportSettings[Constants.AppSettingsThresholdNumberKey].ToString());

            Console.Write(Resource.ShowAvailableLabels);
            FormatUserSavedImportSettings(Constants.AppSettingsUserSpecifiedLabels, tfs.ImportSettings[Constants.AppSettingsUserSpecifiedLabels].ToString());

            Console.Write(Resource.ShowAvailableFlawImportOption);
            // An empty value is passed because this case of FormatUserSavedImportSettings reads
            // the four import-option flags from the saved settings itself.
            FormatUserSavedImportSettings(Constants.AppSettingFlawImportSetting, string.Empty);

            Console.Write(Resource.ShowSchedulerEnabled);
            FormatUserSavedImportSettings(Constants.AppSettingsImportScheduled, tfs.ImportSettings[Constants.AppSettingsImportScheduled].ToString());

            Console.Write(Resource.ShowScheduleOptionSelected);
            FormatUserSavedImportSettings(Constants.AppSettingsSchedulerTimeSpan, tfs.ImportSettings[Constants.AppSettingsSchedulerTimeSpan].ToString());
        }

        /// <summary>
        /// The FormatUserSavedImportSettings.
        /// </summary>
        /// <param name="key">The key<see cref="string"/>.</param>
        /// <param name="value">The value<see cref="string"/>.</param>
        private static void FormatUserSavedImportSettings(string key, string value)
        {
            // Writes one saved value and a newline, choosing the text and colour by key: green for
            // a value that is set, yellow for one that does not apply or is missing. Several cases
            // read other saved settings with bool.Parse or int.Parse, which throw FormatException
            // on text that does not parse; Main then reports the error.
            bool allFlawImport;
            int option;
            bool isScheduled;
            switch (key)
            {
                case Constants.AppSettingsThresholdNumberKey:
                    // The threshold is shown as not applicable when all-flaw import is on, because
                    // ReadFlawImportSettings asks for a threshold only when it is off.
                    allFlawImport = bool.Parse(tfs.ImportSettings[Constants.AppSettingsAllFlawImport].ToString());
                    if (allFlawImport)
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(Resource.NotApplicableMessage);
                        Console.ResetColor();
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(value);
                        Console.ResetColor();
                    }

                    break;
                case Constants.AppSettingFlawImportSetting:
                    // This case also copies the four saved import-option flags into the static
                    // fields, which keep these values unless ReadFlawImportSettings later sets
                    // them. Each true flag prints its own line, so saved settings with several
                    // true flags show several lines and settings with none show nothing.
                    isAllFlawsImport = bool.Parse(tfs.ImportSettings[Constants.AppSettingsAllFlawsKey].ToString());
                    isFlawsEffectingPolicyImport = bool.Parse(tfs.ImportSettings[Constants.AppSettingsFlawsEffectingPolicyKey].ToString());
                    isAllUnmitigatedFlawsImport = bool.Parse(tfs.ImportSettings[Constants.AppSettingsAllUnmitigatedFlawsKey].ToString());
                    isAllUnmitigatedFlawsEffectingPolicyImport = bool.Parse(tfs.ImportSettings[Constants.AppSettingsAllUnmitigatedFlawsEffectingPolicyKey].ToString());

                    if (isAllFlawsImport)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(Resource.AllFlawImportMessage);
                        Console.ResetColor();
                    }

                    if (isFlawsEffectingPolicyImport)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(Resource.AllFlawAffectingPolicyImportMessage);
                        Console.ResetColor();
                    }

                    if (isAllUnmitigatedFlawsImport)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(Resource.AllUnmitigatedFlawImportMessage);
                        Console.ResetColor();
                    }

                    if (isAllUnmitigatedFlawsEffectingPolicyImport)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(Resource.AllUnmitigatedAffectingPolicyImportMessage);
                        Console.ResetColor();
                    }

                    break;
                case Constants.AppSettingsSchedulerTimeSpan:
                    // The option is parsed before the scheduled flag is checked, so a non-integer
                    // option throws even when scheduling is off. With scheduling on, options 1 to
                    // 3 print their text, and any other number, such as 0, prints not applicable
                    // in white.
                    option = int.Parse(value, CultureInfo.InvariantCulture);
                    isScheduled = bool.Parse(tfs.ImportSettings[Constants.AppSettingsImportScheduled].ToString());
                    if (isScheduled)
                    {
                        switch (option)
                        {
                            case 1:
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine(Resource.ScheduleOptionOne);
                                Console.ResetColor();
                                break;
                            case 2:
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine(Resource.ScheduleOptionTwo);
                                Console.ResetColor();
                                break;
                            case 3:
                                Console.ForegroundColor = ConsoleColor.Green;
                                Console.WriteLine(Resource.ScheduleOptionThree);
                                Console.ResetColor();
                                break;
                            default:
                                Console.ForegroundColor = ConsoleColor.White;
                                Console.WriteLine(Resource.NotApplicableMessage);
                                Console.ResetColor();
                                break;
                        }
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(Resource.NotApplicableMessage);
                        Console.ResetColor();
                    }

                    break;
                case Constants.AppSettingsUserSpecifiedLabels:
                    // An empty or null label value shows the labels-not-specified message instead
                    // of a blank line.
                    if (!string.IsNullOrEmpty(value))
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine(value);
                        Console.ResetColor();
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Yellow;
                        Console.WriteLine(Resource.LabelsNotSpecifiedMessage);
                        Console.ResetColor();
                    }

                    break;
                default:
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine(value);
                    Console.ResetColor();
                    break;
            }
        }

        /// <summary>
        /// The InitiateImportWithExsitingSettings.
        /// </summary>
        private void InitiateImportWithExsitingSettings()
        {
            // Shows the saved settings and asks whether to import with them. Yes imports from
            // tfs.ImportSettings directly, and no gathers and saves new settings first. Any other
            // answer prints an error and asks again by calling this method, which shows the
            // settings once more.
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(Resource.ImportFromAvailableSettingsMessage);
            Console.WriteLine(string.Empty);
            Console.ResetColor();

            FlawSynchronizer.ShowAvailableSettings();

            Console.WriteLine(string.Empty);
            Console.Write(Resource.ImportConfirmationWithAvailableSettings);
            // Uses Console.ReadLine rather than this class's ReadLine, so there is no default and
            // the console echoes the answer itself.
            string response = Console.ReadLine();
            // Surrounding spaces and letter case in the answer are ignored, because it is trimmed
            // and upper-cased before the comparison.
            if (Resource.ConsoleResponseYes.Equals(response.Trim().ToUpperInvariant()))
            {
                Console.WriteLine(string.Empty);
                // Imports from the loaded settings as they are; no connection checks run before
                // the import on this path.
                this.InitiateFlawImport(isNewSettings: false);
            }
            else if (Resource.ConsoleResponseNo.Equals(response.Trim().ToUpperInvariant()))
            {
                this.AcquireUserSettings();
                this.InitiateFlawImport(isNewSettings: true);
            }
            else
            {
                Console.WriteLine(string.Empty);
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Resource.InvalidResponseMessage);
                Console.ResetColor();

                Console.WriteLine(string.Empty);
                this.InitiateImportWithExsitingSettings();
            }
        }

        /// <summary>
        /// The InitiateFlawImport.
        /// </summary>
        /// <param name="isNewSettings">The isNewSettings<see cref="bool"/>.</param>
        private void InitiateFlawImport(bool isNewSettings)
        {
            // Runs one import and reports its outcome. isFlawImportInitiated is set before the
            // import, so once any nested restart returns into older frames, those frames skip
            // their pending prompts and imports. The flag is cleared only in
            // PrintWorkItemDescriptions, so a null or empty result leaves it set and the run
            // unwinds to Main, which exits.
            Collection<string> workItemDescriptions;
            string proceedReadingCommand;
            if (!isFlawImportInitiated)
            {
                if (!isApplicationExitRequested)
                {
                    isFlawImportInitiated = true;
                    workItemDescriptions = null;

                    Console.WriteLine(Resource.FlawImportInitiatedMessage);

                    // PrintWorkItemDescriptions stops this stopwatch to report the import time.
                    // When there are no descriptions it is never stopped.
                    this.watch = System.Diagnostics.Stopwatch.StartNew();

                    // New settings come from the static dictionary filled by SaveSettings;
                    // otherwise the service's loaded settings are passed unchanged.
                    if (isNewSettings)
                    {
                        workItemDescriptions = tfs.ImportFlaws(settings);
                    }
                    else
                    {
                        workItemDescriptions = tfs.ImportFlaws(tfs.ImportSettings);
                    }

                    // A null result prints nothing. A zero count prints a notice, logs it and
                    // waits for a line of input.
                    if (workItemDescriptions != null)
                    {
                        if (workItemDescriptions.Count > 0)
                        {
                            this.PrintWorkItemDescriptions(workItemDescriptions);
                        }
                        else
                        {
                            Console.WriteLine(Resource.NoFlawsToBeImportedMessage);
                            Logger.Info(Resource.NoFlawsToBeImportedMessage);

                            proceedReadingCommand = Console.ReadLine();
                            // Only an empty line leads to the extra continue prompt and key press;
                            // any other text ends the wait at once.
                            if (string.IsNullOrEmpty(proceedReadingCommand))
                            {
                                Console.WriteLine(Resource.ApplicationContinueMessage);
                                Console.ReadKey();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The AcquireUserSettings.
        /// </summary>
        private void AcquireUserSettings()
        {
            // Runs the prompts for new settings in a fixed order: the server connection with its
            // project collection and project, the platform connection, the import options, the
            // schedule, and then the save choice. SaveSettings, reached from the save choice,
            // reads the static answers set by the earlier steps, so this order must hold.
            Console.WriteLine(string.Empty);
            Console.WriteLine(Resource.ImportSettingSpecifyMessage);
            // Each connection stage gets the full attempt budget, so failures in one stage do not
            // shorten the next. A budget of 3 allows three failed server checks and then three
            // failed platform checks.
            this.connectionAttempts = this.defaultConnectionAttempts;
            this.ReadImportSettingsForTeamFoundationServer(true);

            this.connectionAttempts = this.defaultConnectionAttempts;
            this.ReadImportSettingsForPlatform(true);

            this.connectionAttempts = this.defaultConnectionAttempts;
            this.ReadFlawImportSettings();

            this.ReadImportSettingsForScheduler();
            this.InitiateSaveSettingOptions();
        }

        /// <summary>
        /// The ReadImportSettingsForTeamFoundationServer.
        /// </summary>
        /// <param name="isNewSettings">The isNewSettings<see cref="bool"/>.</param>
        private void ReadImportSettingsForTeamFoundationServer(bool isNewSettings)
        {
            // Asks for the server address, user name and password, then checks the connection
            // through the import service, retrying until a check passes or the attempt budget runs
            // out. After a successful check with new settings, the project collection and project
            // prompts receive the same dictionary, so their checks can use the connection values.
            // With isNewSettings false only the password is asked, and the saved values are what
            // get validated.
            Console.WriteLine(string.Empty);
            Dictionary<string, string> importSettings = new Dictionary<string, string>();
            do
            {
                // The dictionary is cleared on each pass because the Add calls below throw on a
                // key that is already present.
                importSettings.Clear();
                // connectionAttempts starts equal to the budget, so this header is shown only on
                // retries, after a failure has lowered the count.
                if (connectionAttempts < this.defaultConnectionAttempts)
                {
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(Resource.SpecifyTeamFoundationServerSettingsMessage);
                    Console.WriteLine(string.Empty);
                }

                if (!isFlawImportInitiated)
                {
                    if (!isApplicationExitRequested)
                    {
                        if (isNewSettings)
                        {
                            Console.Write(Resource.SpecifyTeamFoundationUrlMessage);
                            serverUrlResponse = ReadLine(tfs.ImportSettings[Constants.AppSettingsServerUrl].ToString(), false, isSettingsAvailable);

                            Console.Write(Resource.SpecifyTeamFoundationUserName);
                            string userName = ReadLine(tfs.ImportSettings[Constants.AppSettingsTeamFoundationUserNameKey].ToString(), false, isSettingsAvailable);
                            // A new SecureString is created on each pass and replaces the one from
                            // the previous attempt.
                            teamFoundationServerUserNameResponse = new SecureString();
                            char[] tfsuserNameResponse = userName.ToCharArray();
                            foreach (char character in tfsuserNameResponse)
                            {
                                teamFoundationServerUserNameResponse.AppendChar(character);
                            }
                        }

                        Console.Write(Resource.SpecifyTeamFoundationPassword);
                        string password = string.Empty;

                        // Without saved settings the password prompt starts empty; with them the
                        // saved password is prefilled and shown masked.
                        if (isSettingsAvailable)
                        {
                            password = tfs.ImportSettings[Constants.AppSettingsTeamFoundationPasswordKey].ToString();
                        }

                        teamFoundationServerPasswordResponse = new SecureString();
                        char[] tfsPasswordResponse = ReadLine(password, true, isSettingsAvailable).ToCharArray();
                        foreach (char character in tfsPasswordResponse)
                        {
                            teamFoundationServerPasswordResponse.AppendChar(character);
                        }

                        if (isNewSettings)
                        {
                            // For new settings the SecureString answers are turned back into plain
                            // strings for the check, under the same key names SaveSettings uses.
                            importSettings.Add(Constants.AppSettingsTeamFoundationUserNameKey, Encryption.SecureStringToString(teamFoundationServerUserNameResponse));
                            importSettings.Add(Constants.AppSettingsTeamFoundationPasswordKey, Encryption.SecureStringToString(teamFoundationServerPasswordResponse));
                            importSettings.Add(Constants.AppSettingsServerUrl, serverUrlResponse);
                        }
                        else
                        {
                            importSettings.Add(Constants.AppSettingsTeamFoundationUserNameKey, tfs.ImportSettings[Constants.AppSettingsTeamFoundationUserNameKey].ToString());
                            importSettings.Add(Constants.AppSettingsTeamFoundationPasswordKey, tfs.ImportSettings[Constants.AppSettingsTeamFoundationPasswordKey].ToString());
                            importSettings.Add(Constants.AppSettingsServerUrl, tfs.ImportSettings[Constants.AppSettingsServerUrl].ToString());
                        }

                        // The import service decides the outcome: Value tells whether the check
                        // passed, and Key carries the message printed on failure.
                        this.validationResults = tfs.Validate(Constants.AppSettingTeamFoundationServerConnection, importSettings);
                        if (!this.validationResults.Value)
                        {
                            // Example with a budget of 3: failures lower the count to 2, then 1,
                            // then 0, and at 0 the program restarts. With a budget of 0, the first
                            // failure gives -1, which never equals 0, so the loop keeps asking
                            // until a check passes.
                            this.connectionAttempts = this.connectionAttempts - 1;
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine(validationResults.Key);
                            Console.ResetColor();

                            Console.WriteLine(string.Empty);
                            if (connectionAttempts == 0)
                            {
                                Console.WriteLine(string.Empty);
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine(Resource.TeamFoundationConnectionAttemptExceedMessage);
                                Console.ResetColor();
                                Console.WriteLine(string.Empty);

                                Console.WriteLine(Resource.ApplicationContinueMessage);
                                Console.ReadKey();

                                Console.Clear();

                                // The nested run shares this instance and resets
                                // connectionAttempts in AcquireUserSettings, so after it returns,
                                // the loop test sees whatever count it left. If that run started
                                // an import the loop ends here; if it set the exit flag, the next
                                // pass pushes the count past the budget.
                                this.StartApplication();
                            }
                        }
                        else
                        {
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.Write(Resource.TeamFoundationServerConnectionSuccesful);
                            Console.ResetColor();
                            Console.WriteLine(string.Empty);
                            break;
                        }
                    }
                    else
                    {
                        // With exit requested, the count is set one past the budget so the loop
                        // test fails and the method returns without prompting again.
                        connectionAttempts = this.defaultConnectionAttempts + 1;
                    }
                }

                // required to run for atleast once; a restart whose import has run ends it
            } while (connectionAttempts <= this.defaultConnectionAttempts && !isFlawImportInitiated);

            Console.WriteLine(string.Empty);
            if (isNewSettings)
            {
                // Runs only for new settings. When the loop ended through the exit branch, the
                // dictionary was cleared at the top of that pass, and
                // ReadApplicationCustomFieldDetails returns at once because of the flag.
                this.ReadApplicationCustomFieldDetails(importSettings);
            }
        }

        /// <summary>
        /// The ReadApplicationCustomFieldDetails.
        /// </summary>
        /// <param name="importSettings">The importSettings<see cref="Dictionary{string, string}"/>.</param>
        private void ReadApplicationCustomFieldDetails(Dictionary<string, string> importSettings)
        {
            // Asks for the project collection and then the project, adding each to the connection
            // dictionary and asking the import service to validate it. A failed check of either
            // one prints the reason and calls this method again from the collection question, so a
            // bad project also means entering the collection again. The answers are kept in static
            // fields for SaveSettings.
            if (!isFlawImportInitiated)
            {
                if (!isApplicationExitRequested)
                {
                    Console.Write(string.Format(CultureInfo.InvariantCulture, Resource.SpecifyDefaultCollectionCustomFieldMessage));
                    projectCollectionCustomFieldResponse = ReadLine(tfs.ImportSettings[Constants.AppSettingsTeamFoundationProjectCollectionKey].ToString(), false, isSettingsAvailable);

                    // Either the indexer or Add is used because a retry arrives with the key
                    // already present from the previous pass, where Add would throw.
                    if (importSettings.ContainsKey(Constants.AppSettingsTeamFoundationProjectCollectionKey))
                    {
                        importSettings[Constants.AppSettingsTeamFoundationProjectCollectionKey] = projectCollectionCustomFieldResponse;
                    }
                    else
                    {
                        importSettings.Add(Constants.AppSettingsTeamFoundationProjectCollectionKey, projectCollectionCustomFieldResponse);
                    }

                    this.validationResults = tfs.Validate(Constants.AppSettingProjectCollection, importSettings);
                    if (!this.validationResults.Value)
                    {
                        // Only the project key is removed. The collection key stays and is
                        // overwritten on the retry, and the project is asked again only after the
                        // collection passes its check.
                        importSettings.Remove(Constants.AppSettingsTeamFoundationProjectKey);

                        Console.WriteLine(string.Empty);
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(validationResults.Key);
                        Console.ResetColor();

                        Console.WriteLine(string.Empty);
                        this.ReadApplicationCustomFieldDetails(importSettings);
                    }
                    else
                    {
                        if (!isFlawImportInitiated)
                        {
                            if (!isApplicationExitRequested)
                            {
                                Console.Write(string.Format(CultureInfo.InvariantCulture, Resource.SpecifyDefaultProjectCustomFieldMessage));
                                projectCustomFieldResponse = ReadLine(tfs.ImportSettings[Constants.AppSettingsTeamFoundationProjectKey].ToString(), false, isSettingsAvailable);

                                if (importSettings.ContainsKey(Constants.AppSettingsTeamFoundationProjectKey))
                                {
                                    importSettings[Constants.AppSettingsTeamFoundationProjectKey] = projectCustomFieldResponse;
                                }
                                else
                                {
                                    importSettings.Add(Constants.AppSettingsTeamFoundationProjectKey, projectCustomFieldResponse);
                                }

                                // The project is validated while the collection and connection
                                // values are still in the dictionary.
                                this.validationResults = tfs.Validate(Constants.AppSettingProject, importSettings);
                                if (!this.validationResults.Value)
                                {
                                    importSettings.Remove(Constants.AppSettingsTeamFoundationProjectKey);

                                    Console.WriteLine(string.Empty);
                                    Console.ForegroundColor = ConsoleColor.Red;
                                    Console.WriteLine(validationResults.Key);
                                    Console.ResetColor();

                                    Console.WriteLine(string.Empty);
                                    this.ReadApplicationCustomFieldDetails(importSettings);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The ReadImportSettingsForPlatform.
        /// </summary>
        /// <param name="isNewSettings">The isNewSettings<see cref="bool"/>.</param>
        private void ReadImportSettingsForPlatform(bool isNewSettings)
        {
            // Asks for the API credential type, then the matching user name or id and the password
            // or key, and checks the platform connection, with the same attempt counting and
            // restart as the server loop. Unlike that loop, this one builds a fresh dictionary on
            // every pass.
            do
            {
                if (connectionAttempts < defaultConnectionAttempts)
                {
                    Console.WriteLine(string.Empty);
                    Console.WriteLine(Resource.SpecifyPlatformSettingsMessage);
                    Console.WriteLine(string.Empty);
                }

                if (!isFlawImportInitiated)
                {
                    if (!isApplicationExitRequested)
                    {
                        Console.WriteLine(string.Empty);
                        Console.WriteLine(Resource.SelectApiCredentialType);
                        Console.WriteLine(string.Empty);
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 1, Resource.CredentialTypeOptionOne));
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.DisplayFormat, 2, Resource.CredentialTypeOptionTwo));
                        Console.WriteLine(string.Empty);
                        Console.Write(Resource.SpecifyApiCredentialType);
                        string credentialType = ReadLine(tfs.ImportSettings[Constants.AppSettingsApiCredentialType].ToString(), false, isSettingsAvailable);

                        // Only an exact match to one of the two credential constants is accepted;
                        // Equals here is ordinal and case-sensitive. The continue jumps to the
                        // loop test without lowering connectionAttempts, so a bad type does not
                        // use up an attempt and the question is asked again.
                        if (credentialType.Equals(Constants.CredentialTypeIsIdKey) || credentialType.Equals(Constants.CredentialTypeIsUsernamePassword))
                        {
                            // The type is stored in lower case, and that is the form SaveSettings
                            // persists and ShowAvailableSettings later compares.
                            apiCredentialType = credentialType.ToLowerInvariant();
                        }
                        else
                        {
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine(Resource.InvalidResponseMessage);
                            Console.ResetColor();
                            Console.WriteLine(string.Empty);

                            continue;
                        }

                        if (isNewSettings)
                        {
                            // Only the prompt label depends on the type; the same settings keys
                            // hold the values for both types.
                            if (apiCredentialType.Equals(Constants.CredentialTypeIsIdKey))
                            {
                                Console.Write(Resource.SpecifyPlatformId);
                            }
                            else
                            {
                                Console.Write(Resource.SpecifyPlatformUserName);
                            }

                            // The user name or id is asked only for new settings and is prefilled
                            // from the saved settings when they exist.
                            char[] userName = ReadLine(tfs.ImportSettings[Constants.AppSettingsPlatformUserNameKey].ToString(), false, isSettingsAvailable).ToCharArray();
                            platformUserNameResponse = new SecureString();
                            foreach (char character in userName)
                            {
                                platformUserNameResponse.AppendChar(character);
                            }
                        }

                        if (apiCredentialType.Equals(Constants.CredentialTypeIsIdKey))
                        {
                            Console.Write(Resource.SpecifyPlatformKey);
                        }
                        else
                        {
                            Console.Write(Resource.SpecifyPlatformPassword);
                        }

                        string password = string.Empty;

                        // The saved password or key is prefilled only when settings exist;
                        // otherwise the masked prompt starts empty.
                        if (isSettingsAvailable)
                        {
                            password = tfs.ImportSettings[Constants.AppSettingsPlatformPasswordKey].ToString();
                        }

                        char[] passwordResponse = ReadLine(password, true, isSettingsAvailable).ToCharArray();

                        platformPasswordResponse = new SecureString();
                        foreach (char character in passwordResponse)
                        {
                            platformPasswordResponse.AppendChar(character);
                        }

                        Dictionary<string, string> importSettings = null;

                        if (isNewSettings)
                        {
                            // The credential type is lower-cased again here, matching the form
                            // SaveSettings stores from apiCredentialType.
                            importSettings = new Dictionary<string, string>
                            {
                                { Constants.AppSettingsPlatformUserNameKey, Encryption.SecureStringToString(platformUserNameResponse) },
                                { Constants.AppSettingsApiCredentialType, apiCredentialType.ToString().ToLowerInvariant() },
                                { Constants.AppSettingsPlatformPasswordKey, Encryption.SecureStringToString(platformPasswordResponse) }
                            };
                        }
                        else
                        {
                            importSettings = new Dictionary<string, string>
                            {
                                { Constants.AppSettingsPlatformUserNameKey, tfs.ImportSettings[Constants.AppSettingsPlatformUserNameKey].ToString() },
                                { Constants.AppSettingsApiCredentialType, tfs.ImportSettings[Constants.AppSettingsApiCredentialType].ToString().ToLowerInvariant() },
                                { Constants.AppSettingsPlatformPasswordKey, tfs.ImportSettings[Constants.AppSettingsPlatformPasswordKey].ToString() }
                            };
                        }

                        this.validationResults = tfs.Validate(Constants.AppSettingPlatformConnection, importSettings);
                        if (!this.validationResults.Value)
                        {
                            // Counts the same way as the server loop: each failed check lowers the
                            // count, and reaching exactly 0 restarts the program after a key
                            // press.
                            this.connectionAttempts = this.connectionAttempts - 1;
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.Write(this.validationResults.Key);
                            Console.ResetColor();
                            Console.WriteLine(string.Empty);

                            if (connectionAttempts == 0)
                            {
                                Console.Write(string.Empty);
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.Write(Resource.PlatformConnectionAttemptExceedMessage);
                                Console.ResetColor();
                                Console.WriteLine(string.Empty);

                                Console.WriteLine(Resource.ApplicationContinueMessage);
                                Console.ReadKey();

                                Console.Clear();

                                this.StartApplication();
                            }
                        }
                        else
                        {
                            Console.WriteLine(string.Empty);
                            Console.ForegroundColor = ConsoleColor.Green;
                            Console.WriteLine(Resource.PlatformConnectionSuccessfulMessage);
                            Console.ResetColor();
                            Console.WriteLine(string.Empty);
                            break;
                        }
                    }
                    else
                    {
                        // With exit requested, the count is set past the budget so the loop test
                        // ends the loop.
                        connectionAttempts = this.defaultConnectionAttempts + 1;
                    }
                }

                // required to run for atleast once; a restart whose import has run ends it
            } while (connectionAttempts <= this.defaultConnectionAttempts && !isFlawImportInitiated);

            Console.WriteLine(string.Empty);
        }

        /// <summary>
        /// The ReadFlawImportSettings.
        /// </summary>
        private void ReadFlawImportSettings()
        {
            // Asks whether to import all flaws and, if not, asks for a threshold. It then asks for
            // labels and for one of four import options, setting exactly one of the four option
            // flags. Any invalid answer prints a message and calls this method again, which starts
            // over from the all-flaws question, labels included.
            int flawOption = 0;
            if (!isFlawImportInitiated)
            {
                if (!isApplicationExitRequested)
                {
                    Console.Write(Resource.ImportFromAllFlawsMessage);
                    // Unlike the scheduler question, an empty answer here is not treated as yes:
                    // any answer that passes validation and is not yes turns all-flaw import off.
                    allFlawImportResponse = ReadLine(tfs.ImportSettings[Constants.DefaultAllFlawImport].ToString(), false, isSettingsAvailable);
                    this.validationResults = tfs.Validate(Constants.DefaultAllFlawImport, allFlawImportResponse);
                    if (this.validationResults.Value)
                    {
                        if (!Resource.ConsoleResponseYes.Equals(allFlawImportResponse.Trim().ToUpperInvariant()))
                        {
                            isAllFlawImportEnabled = false;

                            Console.WriteLine(string.Empty);
                            Console.Write(Resource.SpecifyThresholdNumberMessage);
                            thresholdNumberResponse = ReadLine(tfs.ImportSettings[Constants.DefaultThreshold].ToString(), false, isSettingsAvailable);

                            // An empty threshold falls back to the DefaultThreshold entry of the
                            // application's configuration file, read through ConfigurationManager,
                            // before it is validated.
                            if (string.IsNullOrEmpty(thresholdNumberResponse))
                            {
                                thresholdNumberResponse = ConfigurationManager.AppSettings[Constants.DefaultThreshold];
                            }

                            this.validationResults = tfs.Validate(Constants.AppSettingThresholdNumber, thresholdNumberResponse);

                            if (!this.validationResults.Value)
                            {
                                Console.WriteLine(string.Empty);
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine(validationResults.Key);
                                Console.ResetColor();

                                Console.WriteLine(string.Empty);
                                // The return stops this frame once the nested call has finished,
                                // so the labels and option prompts are not asked a second time.
                                this.ReadFlawImportSettings();

                                return;
                            }
                        }
                        else
                        {
                            // With all-flaw import on, no threshold is asked, and
                            // thresholdNumberResponse keeps any earlier value.
                            isAllFlawImportEnabled = true;
                        }
                    }
                    else
                    {
                        Console.WriteLine(string.Empty);
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine(validationResults.Key);
                        Console.ResetColor();

                        Console.WriteLine(string.Empty);
                        this.ReadFlawImportSettings();

                        return;
                    }

                    if (!isFlawImportInitiated)
                    {
                        if (!isApplicationExitRequested)
                        {
                            Console.WriteLine(string.Empty);
                            Console.Write(Resource.SpecifyLabelForWorkItems);
                            // Labels always start empty, because the default passed is an empty
                            // string.
                            labelResponses = ReadLine(string.Empty, false, isSettingsAvailable);

                            Console.WriteLine(string.Empty);
                            Console.WriteLine(Resource.SelectFlawImportOptionMessage);
                            Console.WriteLine(string.Empty);
                            // These WriteLine overloads format with the current culture, unlike
                            // the invariant formatting of the other option lists; for single-digit
                            // numbers the output is the same.
                            Console.WriteLine(Resource.DisplayFormat, 1, Resource.AllFlawImportMessage);
                            Console.WriteLine(Resource.DisplayFormat, 2, Resource.AllFlawAffectingPolicyImportMessage);
                            Console.WriteLine(Resource.DisplayFormat, 3, Resource.AllUnmitigatedFlawImportMessage);
                            Console.WriteLine(Resource.DisplayFormat, 4, Resource.AllUnmitigatedAffectingPolicyImportMessage);
                            Console.WriteLine(string.Empty);
                            Console.Write(Resource.SpecifyFlawImportOptionMessage);

                            string option = ReadLine(tfs.ImportSettings[Constants.DefaultImportSettingsOption].ToString(), false, isSettingsAvailable);
                            // Example: "3" sets only isAllUnmitigatedFlawsImport. "5" parses but
                            // reaches the default branch, and "x" fails TryParse; both start this
                            // method over.
                            bool status = int.TryParse(option, out flawOption);
                            if (status)
                            {
                                switch (flawOption)
                                {
                                    case 1:
                                        isAllFlawsImport = true;
                                        isFlawsEffectingPolicyImport = false;
                                        isAllUnmitigatedFlawsImport = false;
                                        isAllUnmitigatedFlawsEffectingPolicyImport = false;
                                        break;
                                    case 2:
                                        isAllFlawsImport = false;
                                        isFlawsEffectingPolicyImport = true;
                                        isAllUnmitigatedFlawsImport = false;
                                        isAllUnmitigatedFlawsEffectingPolicyImport = false;
                                        break;
                                    case 3:
                                        isAllFlawsImport = false;
                                        isFlawsEffectingPolicyImport = false;
                                        isAllUnmitigatedFlawsImport = true;
                                        isAllUnmitigatedFlawsEffectingPolicyImport = false;
                                        break;
                                    case 4:
                                        isAllFlawsImport = false;
                                        isFlawsEffectingPolicyImport = false;
                                        isAllUnmitigatedFlawsImport = false;
                                        isAllUnmitigatedFlawsEffectingPolicyImport = true;
                                        break;
                                    default:
                                        Console.WriteLine(string.Empty);
                                        Console.ForegroundColor = ConsoleColor.Red;
                                        Console.WriteLine(Resource.InvalidResponseMessage);
                                        Console.ResetColor();

                                        Console.WriteLine(string.Empty);
                                        // No return is needed after these nested calls, because
                                        // nothing follows the switch.
                                        this.ReadFlawImportSettings();

                                        break;
                                }
                            }
                            else
                            {
                                Console.WriteLine(string.Empty);
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine(Resource.InvalidResponseMessage);
                                Console.ResetColor();

                                Console.WriteLine(string.Empty);
                                this.ReadFlawImportSettings();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The PrintWorkItemDescriptions.
        /// </summary>
        /// <param name="workItemDescriptions">The workItemDescriptions<see cref="Collection{string}"/>.</param>
        private void PrintWorkItemDescriptions(Collection<string> workItemDescriptions)
        {
            // Prints a numbered summary of the work items the import returned, logs each line,
            // reports the elapsed time and then starts the next run. Clearing
            // isFlawImportInitiated just before the nested StartApplication call lets that run
            // import again, and this is the path that makes the program repeat.
            Console.WriteLine(string.Empty);
            Console.Write(FlawSynchronizer.PrintSpecialCharacters(30, false));
            // Writing an empty string outputs nothing, so the header is 30 asterisks, the summary
            // title, and 30 more asterisks.
            Console.Write(string.Empty);
            Console.Write(Resource.ImportSummary);
            Console.Write(string.Empty);
            Console.WriteLine(FlawSynchronizer.PrintSpecialCharacters(30, false));

            for (int index = 0; index < workItemDescriptions.Count; index++)
            {
                // Each description is encoded with Encoding.Default and the bytes are decoded as
                // UTF-8. Where the default encoding is UTF-8 the text comes back unchanged; on
                // .NET Framework, Encoding.Default is the system ANSI code page, so the characters
                // are reinterpreted.
                string utf8String = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Default.GetBytes(workItemDescriptions[index]));
                // Numbering starts at 1, and the console and the log receive the same formatted
                // line.
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemDescriptionFormat, index + 1, utf8String));
                Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.WorkItemDescriptionFormat, index + 1, utf8String));
            }

            this.watch.Stop();
            TimeSpan elapsed = this.watch.Elapsed;
            // The time is split into hours, minutes, seconds and hundredths of a second: 65,432 ms
            // gives 0 h, 1 min, 5 s and 43, as 432 ms divided by 10 is 43. TimeSpan.Hours leaves
            // out whole days, so an import longer than 24 hours shows only the remainder.
            string flawImportTime = string.Format(CultureInfo.InvariantCulture, Resource.TimeTakeForFlawImportFormat, elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds / 10);

            // A rule of 76 asterisks separates the list from the completion line.
            Console.Write(FlawSynchronizer.PrintSpecialCharacters(76, false));
            Console.WriteLine(string.Empty);
            Console.WriteLine(Resource.FlawImportCompletedMessage, flawImportTime);
            Logger.Info(string.Format(CultureInfo.InvariantCulture, Resource.FlawImportCompletedMessage, flawImportTime));

            Console.WriteLine(string.Empty);
            Console.WriteLine(Resource.ApplicationContinueMessage);
            Console.ReadKey();

            Console.Clear();

            // Must be cleared before StartApplication; if it stayed set, the next run's guarded
            // prompts and its import would all be skipped.
            isFlawImportInitiated = false;
            this.StartApplication();
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        public void Dispose()
        {
            // Disposes the SecureString answers through Dispose(bool) and tells the garbage
            // collector not to finalize this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose.
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the four SecureString fields are released, and only when called from Dispose.
            // Each is checked for null because a run that never reached its prompt leaves it
            // unset, as when the saved settings are accepted.
            if (disposing)
            {
                if (this.teamFoundationServerUserNameResponse != null)
                {
                    this.teamFoundationServerUserNameResponse.Dispose();
                }

                if (this.teamFoundationServerPasswordResponse != null)
                {
                    this.teamFoundationServerPasswordResponse.Dispose();
                }

                if (this.platformPasswordResponse != null)
                {
                    this.platformPasswordResponse.Dispose();
                }

                if (this.platformUserNameResponse != null)
                {
                    this.platformUserNameResponse.Dispose();
                }
            }
        }
    }
}
