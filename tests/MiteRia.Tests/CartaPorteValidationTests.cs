/*
 * Tests the Carta Porte validators for complement versions 1.0, 2.0 (inside CFDI 3.3 and 4.0), 3.0
 * and 3.1 against a small catalogue database seeded once from Rows. Each test takes the variant's
 * valid XML from Xml, replaces one fragment, parses it with Doc and lets Valida call the matching
 * validator. AssertBroken then reduces the returned message to its sorted set of rule codes and
 * compares that set with the expected list. Each version's own test first checks that the
 * untouched document gives true and an empty message.
 */
using System;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    public class CartaPorteValidationTests
    {
        /// <summary>
        /// Catalogue rows for every table the valid documents use. The rows with InicioVig and
        /// FinVig have a window that closes before the Fecha of every template, which the validity
        /// tests rely on. The two c_configautotransporte rows differ in remolque: '0' for C2 and
        /// '1' for T3S1. Because the field is internal, the same text also seeds the database of
        /// the builder tests.
        /// </summary>
        internal const string Rows = @"
INSERT INTO c_pais (Pais, Descripcion) VALUES ('MEX', 'México');
INSERT INTO c_estado (Estado, Pais, Descripcion) VALUES ('CMX', 'MEX', 'Ciudad de México');
INSERT INTO c_municipio (Municipio, Estado, Descripcion) VALUES ('015', 'CMX', 'Cuauhtémoc');
INSERT INTO c_codigopostal2017 (codigoPostal, estado, municipio) VALUES ('06000', 'CMX', '015');
INSERT INTO c_colonia2017 (colonia, codigoPostal, asentamiento) VALUES ('0001', '06000', 'Centro');
INSERT INTO 40_c_estado (Estado, Pais, Descripcion) VALUES ('CMX', 'MEX', 'Ciudad de México');
INSERT INTO 40_c_municipio (municipio, estado, descripcion) VALUES ('015', 'CMX', 'Cuauhtémoc');
INSERT INTO 40_c_codigopostal (codigoPostal, estado, municipio) VALUES ('06000', 'CMX', '015');
INSERT INTO 40_c_objetoimp (c_objetoimp, descripcion) VALUES ('01', 'No objeto de impuesto.');
INSERT INTO cp_c_claveprodservcp (claveproducto, materialpeligroso, descripcion) VALUES ('10101500', '0', 'Perros');
INSERT INTO cp_c_claveprodservcp (claveproducto, materialpeligroso, descripcion, InicioVig, FinVig) VALUES ('10101501', '0', 'Gatos', '2017-01-01', '2020-12-31');
INSERT INTO 40_c_objetoimp (c_objetoimp, descripcion, InicioVig, FinVig) VALUES ('03', 'Sí objeto del impuesto y no obligado al desglose.', '2017-01-01', '2020-12-31');
INSERT INTO cp_c_configautotransporte (clavenomenclatura, remolque, descripcion) VALUES ('C2', '0', 'Camión Unitario (2 llantas en el eje delantero y 4 llantas en el eje trasero)');
INSERT INTO cp_c_configautotransporte (clavenomenclatura, remolque, descripcion) VALUES ('T3S1', '1', 'Tracto camión de 3 ejes y semirremolque de 1 eje');
";
        /// <summary>
        /// Created once, on first use of the class, and shared by every test; only the connection
        /// string is kept and handed to each validator.
        /// </summary>
        static readonly string Db = TestDb.Create("CartaPorteValidation").Exec(Rows).ConnectionString;

        /// <summary>
        /// Used by both locations of every template, and its keys are exactly the seeded ones, so
        /// changing one of them breaks the catalogue chain. Because the text appears twice, a
        /// Replace alters both locations at once.
        /// </summary>
        const string Domicilio = "<cartaporte:Domicilio Calle='Reforma' Colonia='0001' Municipio='015' Estado='CMX' Pais='MEX' CodigoPostal='06000'/>";

        /// <summary>
        /// Carta Porte 1.0 inside CFDI 3.3, where Origen and Destino are child elements rather than
        /// a TipoUbicacion attribute. TotalDistRec equals the destination's DistanciaRecorrida of
        /// 120.
        /// </summary>
        const string Cp10 = @"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/3' xmlns:cartaporte='http://www.sat.gob.mx/CartaPorte' Version='3.3' Fecha='2021-06-01T10:00:00' TipoDeComprobante='T' Moneda='XXX' SubTotal='0' Total='0' LugarExpedicion='06000'>
<cfdi:Emisor Rfc='EKU9003173C9'/><cfdi:Receptor Rfc='XAXX010101000' UsoCFDI='P01'/>
<cfdi:Conceptos><cfdi:Concepto ClaveProdServ='10101500' Cantidad='1' ClaveUnidad='H87' Descripcion='Perros' ValorUnitario='0' Importe='0'/></cfdi:Conceptos>
<cfdi:Complemento><cartaporte:CartaPorte Version='1.0' TranspInternac='No' TotalDistRec='120'>
<cartaporte:Ubicaciones><cartaporte:Ubicacion><cartaporte:Origen FechaHoraSalida='2021-06-01T11:00:00'/>" + Domicilio + @"</cartaporte:Ubicacion>
<cartaporte:Ubicacion DistanciaRecorrida='120'><cartaporte:Destino FechaHoraProgLlegada='2021-06-01T18:00:00'/>" + Domicilio + @"</cartaporte:Ubicacion></cartaporte:Ubicaciones>
<cartaporte:Mercancias NumTotalMercancias='1'><cartaporte:Mercancia BienesTransp='10101500' Descripcion='Perros' Cantidad='1' ClaveUnidad='H87' PesoEnKg='10'/>
<cartaporte:AutotransporteFederal PermSCT='TPAF01' NumPermisoSCT='0X2XTXZ0X5X0X3X2X1X0' NombreAseg='Aseguradora' NumPolizaSeguro='123456'><cartaporte:IdentificacionVehicular ConfigVehicular='C2' PlacaVM='501AAA' AnioModeloVM='2020'/></cartaporte:AutotransporteFederal></cartaporte:Mercancias>
<cartaporte:FiguraTransporte CveTransporte='01'><cartaporte:Operadores><cartaporte:Operador RFCOperador='VAAM130719H60' NumLicencia='a234567890'/></cartaporte:Operadores></cartaporte:FiguraTransporte>
</cartaporte:CartaPorte></cfdi:Complemento></cfdi:Comprobante>";

        /// <summary>
        /// Turns every single quote into a double quote before parsing. This runs after Valida's
        /// Replace, so find and replace texts are also written with single quotes.
        /// </summary>
        static XmlDocument Doc(string xml) { var d = new XmlDocument(); d.LoadXml(xml.Replace('\'', '"')); return d; }

        static string Cp2x(string cfdiVersion, string ns, string cpVersion)
        {
            // Only "3.3" selects the cfd/3 namespace and UsoCFDI P01; any other CFDI version, such
            // as "4.0", gets cfd/4 and S01.
            string cfd = cfdiVersion == "3.3" ? "3" : "4";
            // The final ordinal Replace renames only the lowercase prefix, including inside
            // Domicilio and the xmlns declaration. For cpVersion "3.1", every cartaporte: becomes
            // cartaporte31:, which gives cartaporte31:CartaPorte in the CartaPorte31 namespace.
            return (@"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/" + cfd + "' xmlns:cartaporte='http://www.sat.gob.mx/" + ns + "' Version='" + cfdiVersion + @"' Fecha='2023-06-01T10:00:00' TipoDeComprobante='T' Moneda='XXX' SubTotal='0' Total='0' Exportacion='01' LugarExpedicion='06000'>
<cfdi:Emisor Rfc='EKU9003173C9'/><cfdi:Receptor Rfc='EKU9003173C9' UsoCFDI='" + (cfd == "3" ? "P01" : "S01") + @"'/>
<cfdi:Conceptos><cfdi:Concepto ClaveProdServ='10101500' Cantidad='1' ClaveUnidad='H87' Descripcion='Perros' ValorUnitario='0' Importe='0' ObjetoImp='01'/></cfdi:Conceptos>
<cfdi:Complemento><cartaporte:CartaPorte Version='" + cpVersion + @"' TranspInternac='No' TotalDistRec='120'>
<cartaporte:Ubicaciones><cartaporte:Ubicacion TipoUbicacion='Origen' RFCRemitenteDestinatario='EKU9003173C9' FechaHoraSalidaLlegada='2023-06-01T11:00:00'>" + Domicilio + @"</cartaporte:Ubicacion>
<cartaporte:Ubicacion TipoUbicacion='Destino' RFCRemitenteDestinatario='EKU9003173C9' FechaHoraSalidaLlegada='2023-06-01T18:00:00' DistanciaRecorrida='120'>" + Domicilio + @"</cartaporte:Ubicacion></cartaporte:Ubicaciones>
<cartaporte:Mercancias PesoBrutoTotal='10' UnidadPeso='KGM' NumTotalMercancias='1'><cartaporte:Mercancia BienesTransp='10101500' Descripcion='Perros' Cantidad='1' ClaveUnidad='H87' PesoEnKg='10'/>
<cartaporte:Autotransporte PermSCT='TPAF01' NumPermisoSCT='0X2XTXZ0X5X0X3X2X1X0'><cartaporte:IdentificacionVehicular ConfigVehicular='C2' PlacaVM='501AAA' AnioModeloVM='2020'/><cartaporte:Seguros AseguraRespCivil='Aseguradora' PolizaRespCivil='123456'/></cartaporte:Autotransporte></cartaporte:Mercancias>
<cartaporte:FiguraTransporte><cartaporte:TiposFigura TipoFigura='01' RFCFigura='VAAM130719H60' NumLicencia='a234567890'/></cartaporte:FiguraTransporte>
</cartaporte:CartaPorte></cfdi:Complemento></cfdi:Comprobante>").Replace("cartaporte", "cartaporte" + cpVersion.Replace(".", ""));
        }

        /// <summary>The valid document of a variant: "1.0" (CFDI 3.3), "2.0/3.3", "2.0/4.0", "3.0", "3.1".</summary>
        static string Xml(string variant)
        {
            // "2.0" needs an explicit CFDI version, so it has two keys. Every other string falls
            // to default, where "3.0" becomes namespace CartaPorte30 and version 3.0.
            switch (variant)
            {
                case "1.0": return Cp10;
                case "2.0/3.3": return Cp2x("3.3", "CartaPorte20", "2.0");
                case "2.0/4.0": return Cp2x("4.0", "CartaPorte20", "2.0");
                default: return Cp2x("4.0", "CartaPorte" + variant.Replace(".", ""), variant);
            }
        }

        /// <summary>Runs the variant's validator on its valid document with one text replaced.</summary>
        static bool Valida(string variant, string find, string replace, out string msg)
        {
            string xml = Xml(variant);
            // Fails when the fragment is absent, so a mistyped find cannot pass as an unchanged
            // document. An empty find always passes this check.
            Assert.Contains(find, xml);
            // An empty find keeps the document as it is, because string.Replace rejects an empty
            // oldValue. Replace changes every occurrence, so "cfdi:Complemento>" renames the
            // opening and closing tags together.
            var doc = Doc(find == "" ? xml : xml.Replace(find, replace));
            msg = null;
            switch (variant)
            {
                // Only the 1.0 validator takes no MidpointRounding. Both 2.0 variants reach the
                // default branch.
                case "1.0": return new ValidaCartaPorte10(doc, Db).esComprobanteCartaPporte10_Valido_ReglasSAT(ref msg);
                case "3.0": return new ValidaCartaPorte30(doc, Db, MidpointRounding.AwayFromZero).esComprobanteCartaPorte30_Valido_ReglasSAT(ref msg);
                case "3.1": return new ValidaCartaPorte31(doc, Db, MidpointRounding.AwayFromZero).esComprobanteCartaPorte31_Valido_ReglasSAT(ref msg);
                default: return new ValidaCartaPorte20(doc, Db, MidpointRounding.AwayFromZero).esComprobanteCartaPorte20_Valido_ReglasSAT(ref msg);
            }
        }

        /// <summary>The document is rejected with exactly these rule codes (space-separated).</summary>
        static void AssertBroken(string variant, string find, string replace, string codes)
        {
            Assert.False(Valida(variant, find, replace, out string msg));
            // The SortedSet drops repeated codes and orders them ordinally, so expected lists must
            // be written sorted and without duplicates, as in "CP141 CP143".
            var found = new System.Collections.Generic.SortedSet<string>();
            // Each line's code is the text before its first " - "; a line without that separator
            // makes IndexOf return -1 and Substring throw.
            foreach (string line in msg.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                found.Add(line.Substring(0, line.IndexOf(" - ")));
            Assert.Equal(codes, string.Join(" ", found));
        }

        [Fact]
        public void CartaPorte10()
        {
            Assert.True(Valida("1.0", "", "", out string msg), msg);
            Assert.Equal("", msg);
            // 100 no longer equals the destination's 120, and exactly CP120 is expected.
            AssertBroken("1.0", "TotalDistRec='120'", "TotalDistRec='100'", "CP120");
        }

        [Theory]
        [InlineData("2.0/3.3")]
        [InlineData("2.0/4.0")]
        public void CartaPorte20(string variant)
        {
            Assert.True(Valida(variant, "", "", out string msg), msg);
            Assert.Equal("", msg);
            // 12.5 no longer equals the 10 kg of the only Mercancia.
            AssertBroken(variant, "PesoBrutoTotal='10'", "PesoBrutoTotal='12.5'", "CP145");
        }

        [Fact]
        public void CartaPorte30()
        {
            Assert.True(Valida("3.0", "", "", out string msg), msg);
            Assert.Equal("", msg);
            // Only the destination carries DistanciaRecorrida, so this leaves 80 against a
            // TotalDistRec of 120.
            AssertBroken("3.0", "DistanciaRecorrida='120'", "DistanciaRecorrida='80'", "CP126");
        }

        [Fact]
        public void CartaPorte31()
        {
            Assert.True(Valida("3.1", "", "", out string msg), msg);
            Assert.Equal("", msg);
            // T3S1 is seeded with remolque '1' and the template declares no Remolques.
            AssertBroken("3.1", "ConfigVehicular='C2'", "ConfigVehicular='T3S1'", "CP184");
        }

        // Colonia, municipality and postcode are looked up in the old catalogue tables for CFDI 3.3
        // and in the 40_ tables for CFDI 4.0.
        [Theory]
        [InlineData("1.0", "Colonia='0001'", "Colonia='0002'", "CP157")]
        [InlineData("1.0", "Municipio='015'", "Municipio='016'", "CP160 CP163")]
        [InlineData("2.0/3.3", "Colonia='0001'", "Colonia='0002'", "CP139")]
        [InlineData("2.0/3.3", "Municipio='015'", "Municipio='016'", "CP141 CP143")]
        [InlineData("2.0/4.0", "Municipio='015'", "Municipio='016'", "CP141 CP143")]
        [InlineData("3.0", "Municipio='015'", "Municipio='016'", "CP145 CP147")]
        [InlineData("3.1", "CodigoPostal='06000'", "CodigoPostal='06010'", "CP143 CP147")]
        public void DomicilioMustMatchTheCatalogue(string variant, string find, string replace, string codes)
        {
            // Colonia '0002', municipality '016' and postcode '06010' have no seeded rows.
            AssertBroken(variant, find, replace, codes);
        }

        /// <summary>
        /// Object '03' and product '10101501' exist, but their FinVig precedes each document's
        /// Fecha. The third case changes both ClaveProdServ and BienesTransp, since both carry
        /// '10101500'.
        /// </summary>
        [Theory]
        [InlineData("2.0/4.0", "ObjetoImp='01'", "ObjetoImp='03'", "CP106")]
        [InlineData("3.0", "ObjetoImp='01'", "ObjetoImp='03'", "CP106")]
        [InlineData("2.0/3.3", "='10101500'", "='10101501'", "CP999")]
        public void CatalogueRowsOutsideTheirValidityAreNotFound(string variant, string find, string replace, string codes)
        {
            AssertBroken(variant, find, replace, codes);
        }

        /// <summary>
        /// A licence of digits that is too short, one with a '|', and one of 17 characters; 2.0
        /// reports CP174, while 3.0 and 3.1 report CP196.
        /// </summary>
        [Theory]
        [InlineData("2.0/4.0", "NumLicencia='a234567890'", "NumLicencia='12345'", "CP174")]
        [InlineData("3.0", "NumLicencia='a234567890'", "NumLicencia='a23|567890'", "CP196")]
        [InlineData("3.1", "NumLicencia='a234567890'", "NumLicencia='a2345678901234567'", "CP196")]
        public void NumLicenciaMustHaveTheFormat(string variant, string find, string replace, string codes)
        {
            AssertBroken(variant, find, replace, codes);
        }

        // Autotransporte: the remolque column of c_ConfigAutotransporte says whether a trailer must be
        // declared, and a driver (TiposFigura 01, counted by XPath on the complement) is required.
        [Theory]
        [InlineData("2.0/3.3", "ConfigVehicular='C2'", "ConfigVehicular='T3S1'", "CP165")]
        [InlineData("3.0", "ConfigVehicular='C2'", "ConfigVehicular='T3S1'", "CP184")]
        [InlineData("2.0/4.0", "TipoFigura='01'", "TipoFigura='02'", "CP172 CP174 CP177")]
        public void AutotransporteNeedsWhatItsCataloguesRequire(string variant, string find, string replace, string codes)
        {
            // With TipoFigura 02 no driver remains, and three codes are expected together.
            AssertBroken(variant, find, replace, codes);
        }

        // A TranspInternac outside "Sí"/"No", or a CartaPorte outside Complemento, is reported and
        // the remaining checks do not throw.
        [Theory]
        [InlineData("1.0", "TranspInternac='No'", "TranspInternac='Si'", "ERR_NO_IDENT")]
        [InlineData("2.0/4.0", "TranspInternac='No'", "TranspInternac='Si'", "CP999")]
        [InlineData("3.0", "TranspInternac='No'", "TranspInternac='Si'", "CP999")]
        [InlineData("2.0/4.0", "cfdi:Complemento>", "cfdi:Addenda>", "CP112")]
        [InlineData("3.0", "cfdi:Complemento>", "cfdi:Addenda>", "CP112")]
        [InlineData("3.1", "cfdi:Complemento>", "cfdi:Addenda>", "CP112")]
        public void MisplacedOrUnknownValuesAreReported(string variant, string find, string replace, string codes)
        {
            // 'Si' lacks the accent of 'Sí'; 1.0 reports this as ERR_NO_IDENT and the later
            // versions as CP999.
            AssertBroken(variant, find, replace, codes);
        }
    }
}
