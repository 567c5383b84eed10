using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Add.Utilities.Security
{
    /// <summary>
    /// Signs the first DeviceTypeHash element of an XML file with an enveloped XML-DSig signature
    /// and verifies such files.
    /// </summary>
    public static class XmlTemplateConfigSigner
    {
        private const string DEVTYPE_HASH_STRING_NODE = "DeviceTypeHash";
        private const string SIGNATURE_TAG_NODE = "Signature";
        private const string DEFAULT_ID_VALUE = "signBody";

        /// <summary>
        /// These are public static format strings that SetTranslatedStatuses can replace. {0}
        /// receives the node name, and any higher placeholder index makes string.Format throw.
        /// </summary>
        public static string StatusNotFound = "The node:{0} not found.";
        public static string StautsIsOk = "The XML signed.";

        /// <summary>
        /// This one static value is shared by all callers, so it holds the outcome of whichever
        /// SignXml call ran last.
        /// </summary>
        public static string ResultMessage { get; set; }

        /// <summary>
        /// Подписать XML шаблона конфигурации
        /// </summary>
        /// <param name="xmlPath">Путь к XML-файлу</param>
        /// <param name="privateKey">Секретный ключ</param>
        /// <returns>true если все прошло успешно</returns>
        public static bool SignXml(string xmlPath, AsymmetricAlgorithm privateKey)
        {
            // PreserveWhitespace must match the setting in VerifyXml, or whitespace is read
            // differently and the digest no longer matches. A null XmlResolver stops external
            // references from being resolved on load.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xmlDoc.Load(xmlPath);
            // The file is rewritten only after signing succeeds, so a missing DeviceTypeHash
            // leaves it untouched. Load and Save exceptions reach the caller, unlike in VerifyXml.
            if (!SignXml(xmlDoc, privateKey))
                return false;
            xmlDoc.Save(xmlPath);
            return true;
        }


        /// <summary>
        /// Only the first DeviceTypeHash element is referenced, even when there are several.
        /// </summary>
        private static bool SignXml(XmlDocument xmlDoc, AsymmetricAlgorithm privateKey)
        {
            // получить DeviceTypeHash
            var bodyNode = xmlDoc.GetElementsByTagName(DEVTYPE_HASH_STRING_NODE)
                .Cast<XmlNode>().FirstOrDefault();
            if (bodyNode == null)
            {
                ResultMessage = string.Format(StatusNotFound, DEVTYPE_HASH_STRING_NODE);
                return false;
            }
            // An existing id is kept and used in the reference URI. Only an element without one
            // gets "signBody".
            if (!((XmlElement)bodyNode).HasAttribute("id"))
                ((XmlElement)bodyNode).SetAttribute("id", DEFAULT_ID_VALUE);
            var bodyId = ((XmlElement)bodyNode).GetAttribute("id");
            // ToList takes a snapshot because GetElementsByTagName returns a live list, and
            // removing nodes while walking it would skip entries. Removing every old Signature
            // lets a file be signed again and still pass VerifyXml, which rejects more than one.
            var list = xmlDoc.GetElementsByTagName(SIGNATURE_TAG_NODE)
                .Cast<XmlNode>().ToList();
            if (list != null && list.Count > 0)
                foreach (XmlNode node in list)
                    node.ParentNode.RemoveChild(node);

            var signedXml = new SignedXml(xmlDoc) { SigningKey = privateKey };
            var myReference = new Reference();
            myReference.Uri = $"#{bodyId}";
            // The enveloped transform leaves out of the digest a Signature placed inside the
            // referenced element. This matters when DeviceTypeHash is the root that receives the
            // signature.
            var env = new XmlDsigEnvelopedSignatureTransform();
            myReference.AddTransform(env);
            signedXml.AddReference(myReference);
            signedXml.ComputeSignature();
            var xmlDigitalSignature = signedXml.GetXml();
            // ImportNode is needed because the element from GetXml belongs to another document.
            // The signature becomes the last child of the root.
            xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(xmlDigitalSignature, true));
            ResultMessage = StautsIsOk;
            return true;
        }

        /// <summary>
        /// Проверка цифровой подписи элемента XML Body в XML-файле
        /// </summary>
        /// <param name="xmlPath">Путь к цифровой подписи</param>
        /// <param name="publicKey">Публичный ключ к цифровой подписи</param>
        /// <returns>true если все хорошо</returns>
        public static bool VerifyXml(string xmlPath, AsymmetricAlgorithm publicKey) 
            => VerifyXml(xmlPath, publicKey, out string _);

        /// <summary>
        /// Проверка цифровой подписи элемента XML Body в XML-файле
        /// </summary>
        /// <param name="xmlPath">Путь к цифровой подписи</param>
        /// <param name="publicKey">Публичный ключ к цифровой подписи</param>
        /// <param name="status">Статус выполнения</param>
        /// <returns>true если все хорошо</returns>
        public static bool VerifyXml(string xmlPath, AsymmetricAlgorithm publicKey, out string status)
        {
            // These are the same load settings as SignXml, so the signed bytes are read back
            // identically.
            var xmlDoc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            try
            {
                xmlDoc.Load(xmlPath);
                return VerifyXml(xmlDoc, publicKey, out status);
            }
            catch(Exception ex)
            {
                // Every failure is returned as status and false, including load errors, malformed
                // signatures and the argument checks of the private overload.
                status = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Verifies the XML signature of the document using the public key
        /// </summary>
        /// <param name="xmlDoc">XmlDocument instance</param>
        /// <param name="publicKey">Public key for verfication of the document</param>
        /// <param name="status">Status of the verfication</param>
        /// <returns>True if all is ok, otherwise false</returns>
        private static bool VerifyXml(XmlDocument xmlDoc, AsymmetricAlgorithm publicKey, out string status)
        {
            if (xmlDoc == null)
            {
                throw new ArgumentException("xmlDoc");
            }

            if (publicKey == null)
            {
                throw new ArgumentException("publicKey");
            }

            status = string.Empty;
            var signedXml = new SignedXml(xmlDoc);
            // Matches elements named Signature anywhere in the document. Exactly one is required.
            var nodeList = xmlDoc.GetElementsByTagName(SIGNATURE_TAG_NODE);

            if (nodeList.Count <= 0)
            {
                status = "Verification failed: No Signature was found in the document.";
                return false;
            }
            if (nodeList.Count >= 2)
            {                
                status = "Verification failed: More that one signature was found for the document.";
                return false;
            }

            // Load the first <signature> node.  
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Check the signature and return the result.
            if (!signedXml.CheckSignature(publicKey))
            {
                status = "The XML signature is not valid.";
                return false;
            }

            status = "The XML signature is valid.";
            return true;
        }

        /// <summary>
        /// Задать переведённые статусы
        /// </summary>
        /// <param name="statusNotFound">Значение отсутствует в шаблоне</param>
        /// <param name="statusIsOK">Шаблоне подписан успешно</param>
        public static void SetTranslatedStatuses(string statusNotFound, string statusIsOK)
        {
            // Affects every later SignXml call in the process.
            StatusNotFound = statusNotFound;
            StautsIsOk = statusIsOK;
        }
    }
}
