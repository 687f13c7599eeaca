// Stand-in for the AcpCryptoLib library (outside code, not served by a registry): the reading of an
// encrypted XML file.
using System.IO;
using System.Xml;

namespace AcpCryptoLib
{
    public class AcpXMLEncryptDecrypt
    {
        /// <summary>
        /// Loads an XML document from a file encrypted as AcpEncryptDecrypt encrypts.
        /// </summary>
        public XmlDocument DecryptXMLFile(string path)
        {
            byte[] plain = new AcpEncryptDecrypt().Decrypt(File.ReadAllBytes(path));
            var document = new XmlDocument();
            using (var stream = new MemoryStream(plain))
            {
                document.Load(stream);
            }
            return document;
        }
    }
}
