using System;
using System.Drawing;
using ZXing;
using ZXing.Rendering;

namespace MiteRia.Utils {
    /// <summary>
    /// Builds QR verification images. Each method returns null on any failure instead of throwing.
    /// </summary>
    internal class Cbb {
        /// <summary>
        /// Genera la Imagen del Codigo de Barras Bidimensional para CFDI 3.3
        /// </summary>
        /// <param name="pRfcEmi">RFC del Emisor</param>
        /// <param name="pRfcRecept">RFC del Receptor</param>
        /// <param name="pTotal">Total del CFDI a Facturar</param>
        /// <param name="pUuid">Uuid del CFDI a Facturar</param>
        /// <param name="pSello">El Sello del documento</param>
        /// <returns>Arreglo de bytes con la imagen</returns>
        public static byte[] formaCBBParaCfdi_33(string pRfcEmi, string pRfcRecept, decimal pTotal, string pUuid, string pSello) {
            try {
                string qrData = "https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx";

                // The total is padded to 18 integer and 6 decimal digits, for example 1234.5
                // becomes 000000000000001234.500000. The fe parameter takes the last 8 characters
                // of the seal, so a seal shorter than 8 characters throws and the method returns
                // null.
                qrData = string.Format("{0}?&id={1}&re={2}&rr={3}&tt={4:000000000000000000.000000}&fe={5}", qrData, pUuid, pRfcEmi, pRfcRecept, pTotal, pSello.Substring(pSello.Length - 8, 8));

                var qrWriter = new BarcodeWriter {
                    Options = new ZXing.QrCode.QrCodeEncodingOptions() {
                        DisableECI = true, CharacterSet = "UTF-8", Width = 230, Height = 230
                    },
                    Format = BarcodeFormat.QR_CODE
                };
                Bitmap Imagen = qrWriter.Write(qrData);

                //Convertimos la imagen a un arreglo de bytes
                return ConvertToByteArray(Imagen);
            } catch (Exception) {
                return null;
            }
        }


        /// <summary>
        /// Genera la Imagen del Codigo de Barras Bidimensional para Retenciones
        /// </summary>
        /// <param name="pRfcEmi">RFC del Emisor</param>
        /// <param name="prefijoRecept">Nombre del parametro del Receptor en la cadena</param>
        /// <param name="pRfcRecept">RFC del Receptor</param>
        /// <param name="pTotal">Total del documento</param>
        /// <param name="pUuid">Uuid del documento</param>
        /// <param name="pSello">El Sello del documento</param>
        /// <returns>Arreglo de bytes con la imagen</returns>
        public static byte[] formaCBBParaRetenciones10(string pRfcEmi, string prefijoRecept, string pRfcRecept, decimal pTotal, string pUuid, string pSello) {

            try {
                string qrData = "https://prodretencionverificacion.clouda.sat.gob.mx/";

                // The caller passes the query key for the receiver through prefijoRecept, so this
                // key is not fixed as it is for invoices.
                qrData = string.Format("{0}?&id={1}&re={2}&{3}={4}&tt={5:000000000000000000.000000}&fe={6}", qrData, pUuid, pRfcEmi, prefijoRecept, pRfcRecept, pTotal, pSello.Substring(pSello.Length - 8, 8));

                var qrWriter = new BarcodeWriter {
                    Options = new ZXing.QrCode.QrCodeEncodingOptions() {
                        DisableECI = true, CharacterSet = "UTF-8", Width = 230, Height = 230
                    },
                    Format = BarcodeFormat.QR_CODE
                };
                Bitmap Imagen = qrWriter.Write(qrData);

                //Convertimos la imagen a un arreglo de bytes
                return ConvertToByteArray(Imagen);
            } catch (Exception) {
                return null;
            }
        }

        private static byte[] ConvertToByteArray(Bitmap value) {
            ImageConverter converter = new ImageConverter();
            // Converts the bitmap to its encoded image bytes.
            return (byte[])converter.ConvertTo(value, typeof(byte[]));
        }
    }
}
