namespace Lanbenia.Plugins.TfsPlugins.Common
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Utility class to handle File Operations
    /// </summary>
    public static class FileUtility
    {
        /// <summary>
        /// Defines the Logger 
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(FileUtility));

        /// <summary>
        /// This method is used to build the file name for flaws xml
        /// </summary>
        /// <param name="applicationId">application id</param>
        /// <param name="buildId">build id</param>
        /// <returns>Returns the file name</returns>
        public static string BuildFileName(string applicationId, string buildId)
        {
            return Constants.DetailReportName + applicationId + Constants.Underscore + buildId + Constants.DetailReportFileExtension;
        }

        /// <summary>
        /// This method is used to delete the attachemnts
        /// </summary>
        /// <param name="attachmentNames">collection of attachment names</param>
        public static void DeleteAttachments(Collection<string> attachmentNames)
        {
            if (attachmentNames != null)
            {
                foreach (string attachmentName in attachmentNames)
                {
                    FileUtility.DeleteFile(attachmentName, string.Empty);
                }
            }
        }

        /// <summary>
        /// This method is used to delete the data files
        /// </summary>
        public static void DeleteDataFolders()
        {
            string strDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Constants.DefaultFolderName, Constants.ImportToolFolderName, Constants.DefaultDataFolderName);
            DirectoryInfo directoryInfo = new DirectoryInfo(strDataFolder);
            if (directoryInfo.Exists)
            {
                directoryInfo.Delete(true);
            }
        }

        /// <summary>
        /// This method is used to write Xml nodes to the file
        /// </summary>
        /// <param name="inputStream">xml file data </param>
        /// <param name="fileName">fileName with ".xml" extension</param>
        public static void WriteXmlToFile(Stream inputStream, string fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                if (inputStream != null)
                {
                    using (inputStream)
                    {
                        if (!inputStream.CanRead)
                        {
                            return;
                        }

                        string xmlDataFolderPath = FileUtility.RetrieveDataFilePath();
                        DirectoryInfo directoryInfo = Directory.CreateDirectory(xmlDataFolderPath);
                        if (!directoryInfo.Exists)
                        {
                            directoryInfo.Create();
                            xmlDoc.Load(inputStream);
                            if (FileUtility.IsValidFileName(fileName) && FileUtility.ValidateFilePath(System.IO.Path.Combine(xmlDataFolderPath, fileName)))
                            {
                                xmlDoc.Save(System.IO.Path.Combine(xmlDataFolderPath, fileName));
                            }
                        }
                        else
                        {
                            xmlDoc.Load(inputStream);
                            if (FileUtility.IsValidFileName(fileName) && FileUtility.ValidateFilePath(System.IO.Path.Combine(xmlDataFolderPath, fileName)))
                            {
                                xmlDoc.Save(System.IO.Path.Combine(xmlDataFolderPath, fileName));
                            }
                        }
                    }
                }
            }
            catch (XmlException xmlException)
            {
                FileUtility.Logger.Error(xmlException.Message);
            }
        }

        /// <summary>
        /// read the content of the xml file
        /// </summary>
        /// <param name="fileName">name of the xml file to be read</param>
        /// <returns>xml content</returns>
        public static IXPathNavigable ReadXmlToFile(string fileName)
        {
            MemoryStream memorystream = null;
            XmlDocument xmlDoc = new XmlDocument();

            if (FileUtility.IsValidFileName(fileName))
            {
                string xmlDataFolderPath = FileUtility.RetrieveDataFilePath();
                string correctFilePath = System.IO.Path.Combine(xmlDataFolderPath, fileName);
                if (FileUtility.ValidateFilePath(correctFilePath) && System.IO.File.Exists(correctFilePath))
                {
                    byte[] fileBytes = File.ReadAllBytes(correctFilePath);

                    using (memorystream = new MemoryStream(fileBytes))
                    {
                        try
                        {
                            xmlDoc.XmlResolver = null;
                            xmlDoc.Load(memorystream);
                            FileUtility.DeleteFile(fileName, Constants.FileType);
                        }
                        catch (XmlException xmlException)
                        {
                            FileUtility.Logger.Error(xmlException.Message);
                        }
                    }
                }
            }

            return xmlDoc;
        }

        /// <summary>
        /// This method is used to process attachment data
        /// </summary>
        /// <param name="data">String that represents Attachmentdata in bytes</param>
        /// <returns>Returns Imaging Image object</returns>
        public static System.Drawing.Image ProcessAttachment(string data)
        {
            System.Drawing.Image attachment = null;

            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    byte[] imageData = Convert.FromBase64String(data);
                    // The image reads its stream for as long as it lives, so the stream is not
                    // disposed here.
                    MemoryStream imageStream = new MemoryStream(imageData);
                    attachment = System.Drawing.Image.FromStream(imageStream);
                }
                catch (ArgumentException argumentException)
                {
                    FileUtility.Logger.Error(argumentException.Message + argumentException.Source);
                    FileUtility.Logger.Error(argumentException.StackTrace);
                }
            }

            return attachment;
        }

        /// <summary>
        /// This method is used to write image into an attachment file
        /// </summary>
        /// <param name="image">Instance of the Image object</param>
        /// <param name="fileName">Represents a string for which file will be created</param>
        /// <returns>Returns the path of the written file if successful; Otherwise an empty string</returns>
        public static string WriteImageToFile(Image image, string fileName)
        {
            if (image != null && !string.IsNullOrEmpty(fileName))
            {
                try
                {
                    string attachmentFolderPath = FileUtility.RetrieveAttachmentFilePath();
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(attachmentFolderPath);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                        image.Save(System.IO.Path.Combine(attachmentFolderPath, fileName));
                        return System.IO.Path.Combine(attachmentFolderPath, fileName);
                    }
                    else
                    {
                        image.Save(System.IO.Path.Combine(attachmentFolderPath, fileName));
                        return System.IO.Path.Combine(attachmentFolderPath, fileName);
                    }
                }
                catch (ArgumentNullException argumentNullException)
                {
                    FileUtility.Logger.Error(argumentNullException.Message + argumentNullException.Source);
                    FileUtility.Logger.Error(argumentNullException.StackTrace);
                }
                catch (System.Runtime.InteropServices.ExternalException interopException)
                {
                    FileUtility.Logger.Error(interopException.Message + interopException.Source);
                    FileUtility.Logger.Error(interopException.StackTrace);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// This method is used to attachment name with build id
        /// </summary>
        /// <param name="applicationName">represents the application name</param>
        /// <param name="buildIVersion">represents the build id</param>
        /// <param name="flawId">represents the flaw id</param>
        /// <returns>Returns the attachment file name</returns>
        public static string BuildAttachmentFileName(string applicationName, string buildIVersion, string flawId)
        {
            return applicationName + Constants.Underscore + buildIVersion + Constants.Underscore + flawId;
        }

        /// <summary>
        /// Method to return a collection of file on given name
        /// </summary>
        /// <param name="fileName">
        /// represents the name of the file
        /// </param>
        /// <returns>
        /// Returns collection of file names
        /// </returns>
        public static string[] GetFiles(string fileName)
        {
            string appDataPath = FileUtility.RetrieveDataFilePath();
            return Directory.GetFiles(appDataPath, fileName, SearchOption.AllDirectories);
        }

        /// <summary>
        /// To determines whether the file contains any invalid characters
        /// </summary>
        /// <param name="fileName">represents the file name</param>
        /// <returns>Returns false if the file name contains any invalid characters; Otherwise true</returns>
        public static bool IsValidFileName(string fileName)
        {
            Regex pattern = new Regex("[" + Regex.Escape(new string(Path.GetInvalidPathChars())) + "]");
            if (pattern.IsMatch(fileName))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// To determines whether the file path is valid
        /// </summary>
        /// <param name="filePath">represents the file path</param>
        /// <returns>Returns true if the file path is valid; Otherwise false</returns>
        public static bool ValidateFilePath(string filePath)
        {
            Regex pattern = new Regex(Constants.AbsolutePathRegex, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            Match match = pattern.Match(filePath);
            if (match.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This method is used to retrieve the Settings file name
        /// </summary>
        /// <returns>Returns the String for represents Application Settings file name </returns>
        public static string RetrieveSettingsFilePath()
        {
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Constants.DefaultFolderName, Constants.ImportToolFolderName, Constants.ApplicationSettingFileName);
        }

        private static string RetrieveDataFilePath()
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Constants.DefaultFolderName, Constants.ImportToolFolderName, Constants.DefaultDataFolderName, Constants.ReportFolderName));
        }

        private static string RetrieveAttachmentFilePath()
        {
            return System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Constants.DefaultFolderName, Constants.ImportToolFolderName, Constants.DefaultDataFolderName, Constants.AttachmentFolderName));
        }

        private static void DeleteFile(string fileName, string fileType)
        {
            string path = string.Empty;
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    if (fileType.Equals(Constants.FileType))
                    {
                        path = FileUtility.RetrieveDataFilePath();
                    }
                    else
                    {
                        path = FileUtility.RetrieveAttachmentFilePath();
                    }

                    if (FileUtility.IsValidFileName(fileName))
                    {
                        string correctFilePath = System.IO.Path.Combine(path, fileName);
                        if (FileUtility.ValidateFilePath(correctFilePath))
                        {
                            System.IO.File.Delete(correctFilePath);
                        }
                    }
                }
                catch (ArgumentException argumentException)
                {
                    FileUtility.Logger.Error(argumentException.Message + argumentException.Source);
                    FileUtility.Logger.Error(argumentException.StackTrace);
                }
                catch (DirectoryNotFoundException directoryNotfoundException)
                {
                    FileUtility.Logger.Error(directoryNotfoundException.Message + directoryNotfoundException.Source);
                    FileUtility.Logger.Error(directoryNotfoundException.StackTrace);
                }
                catch (System.IO.IOException io)
                {
                    FileUtility.Logger.Error(io.Message + io.Source);
                    FileUtility.Logger.Error(io.StackTrace);
                }
                catch (NotSupportedException notsupportedException)
                {
                    FileUtility.Logger.Error(notsupportedException.Message + notsupportedException.Source);
                    FileUtility.Logger.Error(notsupportedException.StackTrace);
                }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                    FileUtility.Logger.Error(unauthorizedAccessException.Message + unauthorizedAccessException.Source);
                    FileUtility.Logger.Error(unauthorizedAccessException.StackTrace);
                }
            }
        }
    }
}
