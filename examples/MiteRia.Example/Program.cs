/*
 * Runs one full round trip against the stamping service: it fills a CFDI 4.0 object graph, turns
 * it into XML, seals it with the issuer's certificate and key, stamps it, then cancels the
 * returned UUID. Each step feeds the next. The generated XML goes to sealing, the sealed XML to
 * stamping, and the stamp's UUID to cancellation. The same msg string is passed by ref through
 * generation, stamping and cancellation. A failure is printed to stderr and exits with 1, a wrong
 * argument count exits with 2, and success exits with 0.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MiteRia.Cancelacion;
using MiteRia.Returns;
using MiteRia.Timbrar;
using MiteRia.Utils;
using MiteRia.Version3_3;
using MiteRia.Version4_0;

namespace MiteRia.Example
{
    /// <summary>
    /// Builds a CFDI 4.0, seals it, stamps it and cancels it again, as a caller of the library would.
    /// Usage: MiteRia.Example.exe cer key keyPassword rfcEmisor user password
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Exactly six positional arguments are needed, and the order in the message is the
            // order in which the array is read below.
            if (args.Length != 6)
            {
                Console.Error.WriteLine("usage: MiteRia.Example.exe <.cer> <.key> <key password> <issuer RFC> <service user> <service password>");
                return 2;
            }
            string cer = args[0], key = args[1], keyPassword = args[2], rfc = args[3], user = args[4], password = args[5];
            // Stamping and cancelling both get this same value, so they go to the same
            // environment.
            var tipo = Definiciones.TipoTimbrado.Pruebas;

            // The amounts agree with each other: SubTotal 100.00 is the one concept's Importe (1 ×
            // 100.00), the tax 16.00 is 100.00 × 0.16, and Total 116.00 is 100.00 + 16.00. Folio
            // is the current time to the second, so two runs within the same second produce the
            // same folio.
            var cfdi = new Comprobante
            {
                schemaLocation = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd",
                Serie = "A", Folio = DateTime.Now.ToString("yyyyMMddHHmmss"), Fecha = DateTime.Now, Sello = "", NoCertificado = "", Certificado = "",
                FormaPago = "01", FormaPagoSpecified = true, MetodoPago = "PUE", MetodoPagoSpecified = true,
                SubTotal = 100.00m, Moneda = "MXN", Total = 116.00m, TipoDeComprobante = "I", LugarExpedicion = "64000",
                Emisor = new ComprobanteEmisor { Rfc = rfc, Nombre = "EMPRESA DEMO", RegimenFiscal = "601" },
                Receptor = new ComprobanteReceptor { Rfc = "XAXX010101000", Nombre = "PUBLICO EN GENERAL", UsoCFDI = "S01" },
                Conceptos = new[]
                {
                    new ComprobanteConcepto
                    {
                        ClaveProdServ = "01010101", Cantidad = 1m, ClaveUnidad = "H87", Descripcion = "Producto", ValorUnitario = 100.00m, Importe = 100.00m,
                        Impuestos = new ComprobanteConceptoImpuestos
                        {
                            Traslados = new[] { new ComprobanteConceptoImpuestosTraslado { Base = 100.00m, Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = 0.160000m, TasaOCuotaSpecified = true, Importe = 16.00m, ImporteSpecified = true } }
                        }
                    }
                },
                Impuestos = new ComprobanteImpuestos
                {
                    TotalImpuestosTrasladados = 16.00m, TotalImpuestosTrasladadosSpecified = true,
                    Traslados = new[] { new ComprobanteImpuestosTraslado { Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = 0.160000m, Importe = 16.00m } }
                }
            };
            // Both dictionary entries use key 0, which lines up with the single element of
            // Conceptos. The 100.00 repeats that concept's traslado Base.
            var info = new InformacionCfdi40 { Exportacion = "01", RECEPTOR_DomicilioFiscalReceptor = "64000", RECEPTOR_RegimenFiscalReceptor = "616" };
            info.dictConceptosObjetoImp[0] = "02";
            info.dicImpTraslBase[0] = 100.00m;

            string msg = "";
            // A null document means generation failed, and msg then holds the reason.
            XmlDocument xml = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, info, ref msg, new List<namespaces>());
            if (xml == null) return Fail("CFDI 4.0: " + msg);

            // cfdi is passed by ref, so this call may change it; its Serie is read afterwards for
            // stamping.
            ReturnXML sellado = UtilsXml.sellaComprobante40(xml, cer, key, keyPassword, false, true, ref cfdi);
            if (!sellado.EstaSellado) return Fail("sealing: " + sellado.CodigoError + " " + sellado.ErrorDetalle);

            // Only the sealed XML from the previous step is sent, not the unsealed document.
            ReturnTimbre timbre = new TimbraBralador().TimbraCfdi(tipo, sellado.XML, user, password, cfdi.Serie, "EJEMPLO", ref msg);
            if (!timbre.IsTimbrado) return Fail("stamping: " + timbre.CodigoError + " " + timbre.ErrorDetalle);
            Console.WriteLine("UUID: " + timbre.Timbre.UUID);
            Console.WriteLine("Cadena original del timbre: " + timbre.Timbre.CadenaOriginalTimbre);

            // Cancels just the UUID that was stamped above, passing the same .cer, .key, password
            // and issuer RFC that came in as arguments.
            ReturnCancelacion cancelacion = new Cancelacion.Cancelacion().cancela(ref msg, new[] { timbre.Timbre.UUID }, user, password, rfc, cer, key, keyPassword, tipo);
            if (!cancelacion.IsCancelado) return Fail("cancelling: " + cancelacion.CodigoError + " " + cancelacion.ErrorDetalle);
            // Prints one line for each entry in the acknowledgement's detail list.
            foreach (AcuseDetalle detalle in cancelacion.AcuseBE.AcuseDetalle)
                Console.WriteLine(detalle.UUID + ": " + detalle.Status + " " + detalle.Mensaje);
            return 0;
        }

        /// <summary>
        /// Shared failure path after the argument check: Main returns whatever this gives back,
        /// which is 1.
        /// </summary>
        static int Fail(string text)
        {
            Console.Error.WriteLine(text);
            return 1;
        }
    }
}
