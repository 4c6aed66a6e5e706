/*
 * Packs an XmlDocument into an in-memory zip with a single entry, and reads XML back from the
 * first entry of a zip received as bytes. The two static methods share no state.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Xml;

namespace MiteRia.Utils
{
    class Compresion
    {
        //Comprime el contenido del XML en un archivo zip
        public static Byte[] ComprimeCfdiATimbrar(XmlDocument cfdi)
        {
            // The entry name is a new GUID plus .xml, so it differs on every call.
            String fileName = Guid.NewGuid().ToString()+".xml";

            // OuterXml includes the document's XML declaration, and GetBytes writes no byte-order
            // mark.
            MemoryStream inStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(cfdi.OuterXml));

            MemoryStream outStream = new MemoryStream();

            ZipOutputStream gzoStream = new ZipOutputStream(outStream);
            gzoStream.SetLevel(3); // 0 - store only to 9 - means best compression

            ZipEntry entry = new ZipEntry(fileName);
            entry.DateTime = DateTime.Now;
            gzoStream.PutNextEntry(entry);

            StreamUtils.Copy(inStream, gzoStream, new byte[4096]);
            gzoStream.CloseEntry();

            gzoStream.IsStreamOwner = false;    // False stops the Close also Closing the underlying stream.
            // Close finishes the zip structure, and outStream stays open so its bytes can still be
            // read afterwards.
            gzoStream.Close();

            //Retorna el XML ya comprimido
            outStream.Position = 0;
            return outStream.ToArray();
        }

        /// <summary>
        /// Returns null with msg set on empty input or on any failure while unzipping or parsing;
        /// msg is left untouched on success.
        /// </summary>
        public static XmlDocument DescomprimeArchivoRespuestaTimbrado(byte[] respTimbrado, ref string msg)
        {
            //Validación vektor null
            if (respTimbrado == null || respTimbrado.Length == 0)
            {
                msg = "La Respuesta de Timbrado es nula o vacía.";
                return null;
            }

            //Se abre StreamReader y StreamZip
            Stream s = new MemoryStream(respTimbrado);
            ZipInputStream zipStream = new ZipInputStream(s);
            try
            {
                // Only the first entry is read, and any later entries are ignored.
                zipStream.GetNextEntry();
                byte[] buf = new byte[4096];
                MemoryStream msOut= new MemoryStream();
                StreamUtils.Copy(zipStream, msOut, buf);
                String returnCData = System.Text.Encoding.UTF8.GetString(msOut.ToArray());
                zipStream.CloseEntry();
                zipStream.Close();

                //Se deserializa la respuesta recibida del proveedor
                XmlDocument respTimbradoXml = new XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // response refers to.
                respTimbradoXml.XmlResolver = null;
                respTimbradoXml.LoadXml(returnCData);
                return respTimbradoXml;
            }
            catch (Exception e)
            {
                msg = "Error al descomprimir la respuesta de timbrado: " + e.Message;
                return null;
            }
            finally
            {
                zipStream = null;
            }
        }
    }
}
