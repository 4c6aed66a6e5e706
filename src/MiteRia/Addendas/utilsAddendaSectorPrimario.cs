/*
 * Builds a signed-sector addenda element from a certificate file, a key file and the key's
 * password. Both files are read whole and stored as Base64 text in a SectorPrimarioBRALADOR
 * object. That object is serialized to indented UTF-8 XML in memory, loaded back into an
 * XmlDocument, and given an xmlns attribute and an xsi:schemaLocation attribute before its root
 * element is returned.
 */
using App.Documents;
using MiteRia.Utils;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MiteRia.Addendas
{
    public sealed class utilsAddendaSectorPrimario
    {
        public utilsAddendaSectorPrimario()
        {
        }

        public XmlElement generaXml(string rutaCert, string rutaKey, string pwdKey)
        {
            SectorPrimarioBRALADOR obj = new SectorPrimarioBRALADOR();
            // These reads run before the try block, so a missing or unreadable file throws
            // straight to the caller.
            obj.certificado = Convert.ToBase64String(File.ReadAllBytes(rutaCert));
            obj.key = Convert.ToBase64String(File.ReadAllBytes(rutaKey));
            obj.claveKey = pwdKey;

            try
            {
                MemoryStream ms = new MemoryStream();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                XmlTextWriter xt = new XmlTextWriter(ms, Encoding.UTF8);
                XmlDocument doc = new XmlDocument();
                xt.Formatting = Formatting.Indented;
                xt.Indentation = 4;
                XmlSerializer serializer = new XmlSerializer(typeof(SectorPrimarioBRALADOR));
                serializer.Serialize(xt, obj, ns);
                StreamReader streamReader = new StreamReader(ms);
                // Serialization leaves the stream at its end, so without this rewind ReadToEnd
                // would return an empty string and LoadXml would throw.
                ms.Seek(0, SeekOrigin.Begin);
                doc.LoadXml(streamReader.ReadToEnd());
                xt.Close();
                
                UtilsXml.addAttribute(ref doc, "xmlns", "SectorPrimario");
                // Passing the XMLSchema-instance namespace URI places schemaLocation in the xsi
                // namespace; its value pairs a namespace with the location of its schema.
                doc.DocumentElement.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://signer.example http://signer.example/entidades.xsd");
                return doc.DocumentElement;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
