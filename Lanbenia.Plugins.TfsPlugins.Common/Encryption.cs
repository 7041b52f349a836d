namespace Lanbenia.Plugins.TfsPlugins.Common
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Xml;
    using System.Security.Principal;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// This class is used to encrypt/decrypt data
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Defines the Logger 
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof(Encryption));

        /// <summary>
        /// Maps the XML-Enc AES-256 URI to an algorithm once, because Mono's CryptoConfig does
        /// not map it and decryption would otherwise fail.
        /// </summary>
        static Encryption()
        {
            CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), EncryptedXml.XmlEncAES256Url);
        }

        /// <summary>
        /// Method to encrypt the xml Element using RSA and AES Algorithms
        /// </summary>
        /// <param name="doc">represents the document to be encrypted</param>
        /// <param name="elementToEncrypt">represents the Element to be encrypted</param>
        /// <param name="encryptionElementId">represents the Encryption Id tag</param>
        /// <param name="keyName">represents the encryption key name</param>
        /// <returns>Returns true if the xml Element 
        /// was encrypted successfully; Otherwise false</returns>
        public static bool Encrypt(IXPathNavigable doc, string elementToEncrypt, string encryptionElementId, string keyName)
        {
            bool isEncrypted = false;
            RijndaelManaged sessionKey = null;
            RSACryptoServiceProvider key = Encryption.RetrieveKeyInformation();

            try
            {
                using (key)
                {
                    if (doc != null && elementToEncrypt != null && encryptionElementId != null && keyName != null)
                    {
                        // Find the specified element in the passed XmlDocument
                        // and save it to the XmlElement object elementToEncrypt
                        XmlElement elementToEncrypts = ((XmlDocument)doc.CreateNavigator().UnderlyingObject).GetElementsByTagName(elementToEncrypt)[0] as XmlElement;
                        if (elementToEncrypts == null)
                        {
                            throw new XmlException("The specified element was not found");
                        }

                        using (sessionKey = new RijndaelManaged())
                        {
                            sessionKey.KeySize = 256;

                            // Encrypt the designated element and
                            // delete the Rijndael key from memory.
                            EncryptedXml eXml = new EncryptedXml();
                            byte[] encryptedElement = eXml.EncryptData(elementToEncrypts, sessionKey, false);

                            // Construct an EncryptedData object and populate
                            // it with the desired encryption information.
                            EncryptedData edElement = new EncryptedData();
                            edElement.Type = EncryptedXml.XmlEncElementUrl;
                            edElement.Id = encryptionElementId;

                            // Specify the encryption method using the
                            // AES 256 encryption algorithm
                            edElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);

                            // Encrypt the session key and add it to an EncryptedKey element.
                            EncryptedKey ek = new EncryptedKey();

                            // Encrypt the Key.
                            byte[] encryptedKey = EncryptedXml.EncryptKey(sessionKey.Key, key, false);
                            ek.CipherData = new CipherData(encryptedKey);
                            ek.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);

                            // Create a reference to the Id attribute in
                            // the EncryptedData object
                            DataReference dr = new DataReference();
                            dr.Uri = "#" + encryptionElementId;

                            // Add the reference to the encrypted key (the reference is the id attribute in the EncryptedData element)
                            ek.AddReference(dr);

                            // Add the encrypted key to the
                            // EncryptedData object.
                            edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                            // Specify the key name in the KeyInfo.
                            edElement.KeyInfo = new KeyInfo();
                            KeyInfoName keyInfo = new KeyInfoName();
                            keyInfo.Value = keyName;
                            ek.KeyInfo.AddClause(keyInfo);
                            edElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));

                            edElement.CipherData.CipherValue = encryptedElement;

                            // Replace the plaintext XML elementToEncrypt with an encrypted
                            // version of the cipher EncryptedData element.
                            EncryptedXml.ReplaceElement(elementToEncrypts, edElement, false);
                            isEncrypted = true;
                        }
                    }
                }
            }
            catch (CryptographicException cryptographicException)
            {
                isEncrypted = false;
                Encryption.Logger.Error(cryptographicException.Message);
                Encryption.Logger.Error(cryptographicException.Source);
                Encryption.Logger.Error(cryptographicException.StackTrace);
            }
            catch (ArgumentNullException argumentNullException)
            {
                isEncrypted = false;
                Encryption.Logger.Error(argumentNullException.Message);
            }
            finally
            {
                if (sessionKey != null)
                {
                    sessionKey.Clear();
                }
            }

            return isEncrypted;
        }

        /// <summary>
        /// Method to decrypt the Element
        /// </summary>
        /// <param name="doc">represents the xml document</param>
        /// <param name="keyName">represents the encryption key name</param>
        /// <returns>Returns true if the decryption for the xml element
        /// was successful; Otherwise false</returns>
        public static bool Decrypt(IXPathNavigable doc, string keyName)
        {
            bool isDecrypted = false;
            using (RSACryptoServiceProvider key = Encryption.RetrieveKeyInformation())
            {
                try
                {
                    if (doc != null && keyName != null)
                    {
                        XmlDocument xmlDoc = (XmlDocument)doc.CreateNavigator().UnderlyingObject;
                        EncryptedXml exmlDoc = new EncryptedXml(xmlDoc);
                        exmlDoc.AddKeyNameMapping(keyName, key);
                        exmlDoc.DecryptDocument();
                        isDecrypted = true;
                    }
                }
                catch (CryptographicException cryptographicException)
                {
                    isDecrypted = false;
                    Encryption.Logger.Error(cryptographicException.Message);
                    Encryption.Logger.Error(cryptographicException.Source);
                    Encryption.Logger.Error(cryptographicException.StackTrace);
                }
                catch (ArgumentNullException argumentNullException)
                {
                    isDecrypted = false;
                    Encryption.Logger.Error(argumentNullException.Message);
                    Encryption.Logger.Error(argumentNullException.Source);
                    Encryption.Logger.Error(argumentNullException.StackTrace);
                }
            }
            
            return isDecrypted;
        }

        /// <summary>
        /// Method to convert secure string value to string
        /// </summary>
        /// <param name="value">Secure String</param>
        /// <returns>returns string value</returns>
        public static string SecureStringToString(SecureString value)
        {
            IntPtr valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Method to retrieve rsa encryption key
        /// </summary>
        /// <returns>Returns RSACryptoService Provider instance</returns>
        private static RSACryptoServiceProvider RetrieveKeyInformation()
        {
            RSACryptoServiceProvider key = null;
            CspParameters keyInfo = null;
            try
            {
                keyInfo = new CspParameters();
                keyInfo.KeyContainerName = Constants.KeyContainerCSParameter;
                keyInfo.Flags = CspProviderFlags.UseMachineKeyStore;
                CryptoKeyAccessRule rule = new CryptoKeyAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), CryptoKeyRights.FullControl, AccessControlType.Allow);
                keyInfo.CryptoKeySecurity = new CryptoKeySecurity();
                keyInfo.CryptoKeySecurity.SetAccessRule(rule);
                key = new RSACryptoServiceProvider(keyInfo);
                key.PersistKeyInCsp = true;
            }
            catch (CryptographicException cryptographicException)
            {
                Encryption.Logger.Error(cryptographicException.Message);
                Encryption.Logger.Error(cryptographicException.Source);
                Encryption.Logger.Error(cryptographicException.StackTrace);
            }

            return key;
        }
    }
}
