using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Threading;
using System.Globalization;
using MiteRia.Extensiones;


namespace MiteRia.ValidacionesRetenciones
{
    public class ValidaPlataformasTecnologicas10
    {
        /// <summary>
        /// With truncar false, the MonTotServSIVA and Importe checks round with tipoRedondeo
        /// instead of truncating.
        /// </summary>
        bool truncar = false;
        enum tipoManejoDecimales
        {
            Truncar = 0,
            Redondear = 1,
            Completo = 2
        }
        /// <summary>
        /// Completo means the computed sums are compared with every decimal they carry, without
        /// cutting to 2 places.
        /// </summary>
        tipoManejoDecimales manejoDecimales = tipoManejoDecimales.Completo;
        string strManejoDecimales = "";
        private string msgError = "";


        internal static readonly string vbCrLf = Environment.NewLine;

        /// <summary>
        /// This is the default midpoint rule for RedondeaADecimales. With AwayFromZero, 2.345
        /// becomes 2.35. With ToEven it would become 2.34.
        /// </summary>
        private System.MidpointRounding tipoRedondeo = System.MidpointRounding.AwayFromZero;

        private XmlDocument xmlReten;
        private System.Xml.Linq.XDocument xDocReten;
        private XmlNamespaceManager nms;
        private DAL.CatalogosBdSat_DAL consultaCatSat;
        private DAL.Catalogos40BdSAT_DAL conssultaCatSat40;
        private Object resulOperXpath;
        private int ejerc = 0;

        //LINQ to XML
        System.Xml.Linq.XNamespace retenciones = "http://www.sat.gob.mx/esquemas/retencionpago/2";
        System.Xml.Linq.XNamespace servPlatTec = "http://www.sat.gob.mx/esquemas/retencionpago/1/PlataformasTecnologicas10";

        public ValidaPlataformasTecnologicas10(XmlDocument xml, string pCadConex, System.MidpointRounding pTipoRedondeo = System.MidpointRounding.AwayFromZero)
        {
            // This runs while manejoDecimales still holds its initial Completo, so
            // strManejoDecimales is always "Completo" here.
            strManejoDecimales = (manejoDecimales == tipoManejoDecimales.Completo ? "Completo" : manejoDecimales == tipoManejoDecimales.Truncar ? "Truncado" : "Redondeado");
            this.tipoRedondeo = pTipoRedondeo;
            //Establecemos la cultura en es-MX
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);

            msgError = "";
            // An empty document or an empty connection string stops construction before any
            // catalog access is opened.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new System.Exception("El XML de Retenciones y la Cadena de Conexion es requerido.");

            }

            // Both catalog accessors get FechaExp as their reference date. FechaExp is read from
            // the root element and must be present and parseable, or construction throws.
            this.consultaCatSat = new DAL.CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["FechaExp"].Value));
            this.conssultaCatSat40 = new DAL.Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["FechaExp"].Value));
            this.xmlReten = xml;
            // An XDocument copy of the same content is kept so that LINQ to XML sums and XPath
            // sums can be run side by side on the DOM. The two copies are not kept in sync if
            // xmlReten changes later.
            this.xDocReten = System.Xml.Linq.XDocument.Load(new XmlNodeReader(xmlReten));

            getXmlNamespaceManager();
        }

        private void getXmlNamespaceManager()
        {
            // The prefixes registered here must match the ones used in every XPath string in this
            // class, or those queries find nothing.
            this.nms = new XmlNamespaceManager(xmlReten.NameTable);
            nms.AddNamespace("retenciones", "http://www.sat.gob.mx/esquemas/retencionpago/2");
            nms.AddNamespace("plataformasTecnologicas", "http://www.sat.gob.mx/esquemas/retencionpago/1/PlataformasTecnologicas10");
            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

        }

        /// <summary>
        /// This builds one message line as "code - text." plus a newline. Every trailing dot is
        /// removed first, so "Texto." and "Texto.." both become "SPT105 - Texto.", ending in a
        /// single dot.
        /// </summary>
        string formaMsgError(string codigoError, string descripcion)
        {
            if (descripcion.EndsWith("."))
            {
                descripcion = descripcion.TrimEnd('.');
            }
            return string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        #region Metodos para validar las claves del XML de servicios mediante plataformas tecnologicas de versión 1.0

        /// <summary>
        /// Metodo principal que contendra todas las validaciones para un XML de retenciones que contiene la version 1.0 de Servicios de Plataformas Tecnologicas
        /// </summary>
        /// <returns>
        /// True si el documento es valido segun las reglas de negocio definidas en el SAT
        /// False si existen inconsistencias y el xml no cumple con las regalas de negocio definidas en el SAT
        /// </returns>
        public bool esServiciosPlataformasTecnologicasValidoReglasSAT(ref string strMsgError)
        {                       
            // The message buffer is cleared so that calling this method twice on the same instance
            // does not repeat the errors of the first call.
            msgError = "";
            // The checks only add to msgError and never stop early, so one call reports every rule
            // broken at once. Their order sets the order of the codes in the returned text.
            validaNodoRetenciones();
            validaNodoReceptor();
            // validaNodoPeriodo must run before validaNodoServiciosPlataformasTecnologicas,
            // because it sets the ejerc field. The FechaServ year check and the ISR rate lookup
            // both read that field. Without this step ejerc keeps its initial 0.
            validaNodoPeriodo();
            validaNodoTotales();
            //Si existe el complemento del XML
            if (xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms) != null)
                validaNodoServiciosPlataformasTecnologicas();
            
            // This hands back the joined messages. The result is true only when no check added
            // text.
            strMsgError = msgError;
            return (msgError == "");
        }

        /// <summary>
        /// Metodo que valida las reglas de negocio de las claves del nodo totales del XML y si existe el complemento de servicios mediante platafoarmas tecnologicas
        /// </summary>
        private void validaNodoServiciosPlataformasTecnologicas()
        {
            // The caller checks that this node exists before calling. Each attribute read below
            // with .Value must be present, or a NullReferenceException ends the whole validation.
            XmlNode ndSerPlatTec = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms);

            //Obtenemos los atributos Periodicidad del complemento de servicios de plataformas tecnologicas
            String Periodicidad = ndSerPlatTec.Attributes["Periodicidad"].Value;

            XElement xeSerPlatTec = ndSerPlatTec.GetXElement();
            //Numero de Hijos que tiene el nodo Servicios 
            resulOperXpath = xeSerPlatTec.XPathEvaluate("count(./plataformasTecnologicas:Servicios/plataformasTecnologicas:DetallesDelServicio)", nms);
            // XPath count() returns a double. If there are no DetallesDelServicio it returns 0.0,
            // which becomes 0.
            int NumeroDeserviciosSumados = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);

            //Obtenemos los atributos MonTotServSIVA del complemento de servicios de plataformas tecnologicas
            decimal MonTotServSIVA = Convert.ToDecimal(ndSerPlatTec.Attributes["MonTotServSIVA"].Value);

            //Obtenemos la suma de los atributos PrecioServSinIVA de los nodos hijos DetallesDelServicio del complemento de servicios de plataformas tecnologicas
            decimal PrecioServSinSIVASumados = xeSerPlatTec.Element(servPlatTec + "Servicios").
                                        Elements(servPlatTec + "DetallesDelServicio").
                                        Select( nm => Decimal.Parse(nm.Attribute("PrecioServSinIVA").Value)).
                                        Sum();

            //Obtenemos el total del IVATrasladado de el nodo hijo ImpuestosTrasladadosdelServicio del XML
            decimal TotIVATrasladado = Convert.ToDecimal(ndSerPlatTec.Attributes["TotalIVATrasladado"].Value);

            //Realizamos la suma del atributo Importe con Impuesto = "02" de los nodos hijos ImpuestosTrasladadosdelServicio
            decimal TotalIVATrasladado = xeSerPlatTec.Descendants(servPlatTec + "Servicios")
                .Elements(servPlatTec + "DetallesDelServicio")
                .Elements(servPlatTec + "ImpuestosTrasladadosdelServicio")
                .Where(imptras => (string)imptras.Attribute("Impuesto") == "02")
                .Select(imptras => (decimal)(imptras.Attribute("Importe")))
                .Sum();

            //Contamos el numero de nodo hijo ImpuestosTrasladadosdelServicio
            resulOperXpath = xeSerPlatTec.XPathEvaluate("count(./plataformasTecnologicas:Servicios/plataformasTecnologicas:DetallesDelServicio/plataformasTecnologicas:ImpuestosTrasladadosdelServicio)", nms);
            int NumeroDeImpuestosTrasladados = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);
            
            //Obtenemos el total del IVARetenido de el nodo hijo ImpRetenidos del XML
            decimal TotIVARetenido = Convert.ToDecimal(ndSerPlatTec.Attributes["TotalIVARetenido"].Value);

            //Obtenemos el total del ISRRetenido de el nodo hijo ImpRetenidos del XML
            decimal TotISRRetenido = Convert.ToDecimal(ndSerPlatTec.Attributes["TotalISRRetenido"].Value);

            //Obtenemos los atributos DifIVAEntregadoPrestServ del complemento de servicios de plataformas tecnologicas
            decimal DifIVAEntregadoPrestServ = Convert.ToDecimal(ndSerPlatTec.Attributes["DifIVAEntregadoPrestServ"].Value);

            //Obtenemos los atributos MonTotalporUsoPlataforma del complemento de servicios de plataformas tecnologicas
            decimal MonTotalporUsoPlataforma = Convert.ToDecimal(ndSerPlatTec.Attributes["MonTotalporUsoPlataforma"].Value);

            //Realizamos la suma de los atributos Importe de los nodos hijos ComisionDelServicio
            decimal ImporteDelServicioSumados = xeSerPlatTec.Descendants(servPlatTec + "Servicios")
                .Elements(servPlatTec + "DetallesDelServicio")
                .Elements(servPlatTec + "ComisionDelServicio") 
                .Select(comServ => (decimal)(comServ.Attribute("Importe")))
                .Sum();

            //Contamos el numero de nodo hijo ContribucionGubernamental
            resulOperXpath = xeSerPlatTec.XPathEvaluate("count(./plataformasTecnologicas:Servicios/plataformasTecnologicas:DetallesDelServicio/plataformasTecnologicas:ContribucionGubernamental)", nms);
            int NumeroDeContribucionesGubernametales = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);
            
            //Realizamos la suma de los atributos ImpContrib de los nodos hijos ContribucionGubernamental
            decimal ContrimonTotalSumados = xeSerPlatTec.Descendants(servPlatTec + "Servicios")
                .Elements(servPlatTec + "DetallesDelServicio")
                .Elements(servPlatTec + "ContribucionGubernamental")
                .Select(contrGub => (decimal)(contrGub.Attribute("ImpContrib")))
                .Sum();

            //Sumamos los total de IVARetenido y los total de ISRRetenido de los nodos hijos ImpRetenidos
            resulOperXpath = xDocReten.XPathEvaluate("sum(/retenciones:Retenciones/retenciones:Totales/retenciones:ImpRetenidos[(@ImpuestoRet = '002')]/@MontoRet)", nms);
            decimal TotIVARetenidoSumados = (resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0);

            resulOperXpath = xDocReten.XPathEvaluate("sum(/retenciones:Retenciones/retenciones:Totales/retenciones:ImpRetenidos[(@ImpuestoRet = '001')]/@MontoRet)", nms);
            decimal TotISRRetenidoSumados = (resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0);
            
            //Contamos el numero de nodo hijo ImpuestosRetenidos
            resulOperXpath = xDocReten.XPathEvaluate("count(/retenciones:Retenciones/retenciones:Totales/retenciones:ImpRetenidos[(@ImpuestoRet = '001')])", nms);
            // Only ISR (001) nodes are counted. This count drives the TotalISRRetenido rule below.
            int NumeroDeImpuestosRetenidos = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);

            //Realizamos la suma del atributo Importe de los nodos ImpuestosTrasladadosdelServicio que tengan FormaPagoServ = "01"
            resulOperXpath = xeSerPlatTec.XPathEvaluate("sum(./plataformasTecnologicas:Servicios/plataformasTecnologicas:DetallesDelServicio[(@FormaPagoServ = '01')]/plataformasTecnologicas:ImpuestosTrasladadosdelServicio/@Importe)", nms);
            decimal IvaTrasPago = (resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0);

            //Obtenemos el atributo NacionalidadR de el receptor del XML
            string NacionalidadR = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor", nms).Attributes["NacionalidadR"].Value;

            //===========================VALIDA CLAVES==============================================================================================
            //Validamos el atributo Periodicidad de el complemento de servicios de plataformas tecnologicas
            if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_periodicidad_reten, Periodicidad))
                msgError +=  formaMsgError("SPT125", string.Format("El atributo Periodicidad <{0}> tiene un valor no permitido.", Periodicidad));

            //===========================VALIDA REGLAS DE NEGOCIO============================================================================================

            //Validamos que la suma de los nodos hijos servicios sea igual al atributos NumServ
            if (Convert.ToInt32(ndSerPlatTec.Attributes["NumServ"].Value) != NumeroDeserviciosSumados)            
                msgError += formaMsgError("SPT123", string.Format("El número registrado (NumServ) <{0}> es diferente de la suma de los elementos hijo del nodo Servicios <{1}>.",ndSerPlatTec.Attributes["NumServ"].Value, NumeroDeserviciosSumados));

            //Comprobar que el atributo MonTotServSIVA del complemento de servicios de plataforma tecnologica sea igual a la suma de los atributos 
            //PrecioServSinIVA de los nodos DetallesDelServicio del complemento de servicios de plataforma tecnologica
            if (MonTotServSIVA != (truncar ? TruncateDecimalPlaces(PrecioServSinSIVASumados, 2) : RedondeaADecimales(PrecioServSinSIVASumados, 2, tipoRedondeo)))
            {
                msgError +=  formaMsgError("SPT127", string.Format("El valor del atributo MonTotServSIVA <{0}> es diferente de la suma de los atributos PrecioServSinIVA <{1}> registrados en los nodos hijos DetallesDelServicio ({2} a 2 decimales)."
                    , MonTotServSIVA, (truncar ? TruncateDecimalPlaces(PrecioServSinSIVASumados, 2) : RedondeaADecimales(PrecioServSinSIVASumados, 2, tipoRedondeo)), (truncar ? "Truncado" : "Redondeado")));
            }

            //Validamos que exista el nodo hijo ImpuestoTrasladado ya que el atributo TotIVATrasladado no debe ser mayor a 0.00
            if (NumeroDeImpuestosTrasladados > 0)
            {
                //Validamos que TotIVATrasladado del atributos del XML sea igual a la suma del atributo Importe de nodo hijo ImpuestosTrasladadosdelServicio con Impuesto = "02"
                if (TotIVATrasladado != TotalIVATrasladado)
                {
                    msgError +=  formaMsgError("SPT128", string.Format("El valor del atributo TotalIVATrasladado <{0}> es diferente de la suma de los atributos Importe <{1}> del nodo ImpuestosTrasladadosdelServicio; o es diferente de 0.00 sin que exista un nodo ImpuestosTrasladadosdelServicio." ,TotIVATrasladado,  TruncateDecimalPlaces(TotalIVATrasladado, 2)));
                }
            }
            else if (ndSerPlatTec.Attributes["TotalIVATrasladado"].Value != "0.00")
            {
                msgError +=  formaMsgError("SPT128", string.Format("El valor del atributo TotalIVATrasladado <{0}> es diferente de la suma de los atributos Importe del nodo ImpuestosTrasladadosdelServicio; o es diferente de 0.00 sin que exista un nodo ImpuestosTrasladadosdelServicio.", ndSerPlatTec.Attributes["TotalIVATrasladado"].Value));
            }

            //Validamos que exista el nodo hijo ImpuestosTrasladadosdelServicio ya que el atributo TotIVARetenido no debe ser mayor a 0.00
            if (NumeroDeImpuestosTrasladados > 0)
            {
                //Validamos que TotIVARetenido del atributos del XML sea igual a la suma de los impuestos retenudos con clave 002 IVA 
                if (TotIVARetenido != TotIVARetenidoSumados)
                {
                   msgError +=  formaMsgError("SPT129", string.Format("El valor del atributo TotalIVARetenido <{0}> es diferente del atributo MontoRet <{1}> y el valor registrado en el atributo ImpuestoRet del nodo ImpRetenidos es <002> (IVA); o es diferente de 0.00 sin que exista un nodo ImpuestosTrasladadosdelServicio." , ndSerPlatTec.Attributes["TotalIVARetenido"].Value, TotIVARetenidoSumados));
                }
            }
            else if (ndSerPlatTec.Attributes["TotalIVARetenido"].Value != "0.00")
            {
                msgError +=  formaMsgError("SPT129", string.Format("El valor del atributo TotalIVARetenido <{0}> es diferente del atributo MontoRet y el valor registrado en el atributo ImpuestoRet del nodo ImpRetenidos es 002 (IVA); o es diferente de <0.00> sin que exista un nodo ImpuestosTrasladadosdelServicio." ,ndSerPlatTec.Attributes["TotalIVARetenido"].Value));
            }

            //Validamos que exista el nodo hijo ImpRetenidos con la clave "001" ISR ya que el atributo TotISRRetenido no debe ser mayor a 0.00
            if (NumeroDeImpuestosRetenidos > 0)
            {
                //Validamos que TotISRRetenido del atributos del XML sea igual a la suma de los impuestos retenudos con clave 001 ISR 
                if (TotISRRetenido != TotISRRetenidoSumados)
                {
                    msgError += formaMsgError("SPT130", string.Format("El valor del atributo TotalISRRetenido <{0}> es diferente del atributo MontoRet <{1}> y el valor registrado en el atributo ImpuestoRet del nodo ImpRetenidos es 001 (ISR); o es diferente de <0.00> sin que exista un nodo ImpRetenidos.",TotISRRetenido, TotISRRetenidoSumados) );
                }
            }
            else if (ndSerPlatTec.Attributes["TotalISRRetenido"].Value != "0.00")
            {
                msgError +=  formaMsgError("SPT130", string.Format("El valor del atributo TotalISRRetenido <{0}> es diferente del atributo MontoRet y el valor registrado en el atributo ImpuestoRet del nodo ImpRetenidos es 001 (ISR); o es diferente de <0.00> sin que exista un nodo ImpRetenidos.",ndSerPlatTec.Attributes["TotalISRRetenido"].Value));
            }

            //DifIVAEntregadoPrestServ
            decimal DifIVAEntregadoPrestServ_CALCULADO = TotIVATrasladado - IvaTrasPago - TotIVARetenido;
            // With Completo the difference keeps every decimal it has. Truncar cuts it to 2
            // places, and any other mode rounds with tipoRedondeo.
            DifIVAEntregadoPrestServ_CALCULADO = (manejoDecimales == tipoManejoDecimales.Completo ? DifIVAEntregadoPrestServ_CALCULADO :
                                                 manejoDecimales ==tipoManejoDecimales.Truncar  ? TruncateDecimalPlaces(DifIVAEntregadoPrestServ_CALCULADO, 2) :
                                                                    RedondeaADecimales(DifIVAEntregadoPrestServ_CALCULADO, 2, tipoRedondeo) );

            if (DifIVAEntregadoPrestServ != DifIVAEntregadoPrestServ_CALCULADO)
            {
               msgError +=  formaMsgError("SPT131", string.Format("El valor del atributo DifIVAEntregadoPrestServ <{0}> es diferente al valor del atributo TotalIVATrasladado <{1}> menos la suma <{2}> de los atributos Importe del nodo ImpuestosTrasladadosdelServicio si el valor registrado en el atributo FormaPagoServ es 01 (Efectivo) menos el valor del atributo TotalIVARetenido <{3}> = <{4}>",DifIVAEntregadoPrestServ,TotIVATrasladado,IvaTrasPago,TotIVARetenido, DifIVAEntregadoPrestServ_CALCULADO ));
            }

            //Validamos que el atributo DifIVAEntregadoPrestServ cuando la NacionalidadR = "Extrajero" sea igual a cero
            if (NacionalidadR == "Extranjero" && ndSerPlatTec.Attributes["DifIVAEntregadoPrestServ"].Value != "0.00")
            {
                msgError +=  formaMsgError("SPT132", string.Format("El valor de este atributo (DifIVAEntregadoPrestServ) <{0}> es diferente de cero 0.00",ndSerPlatTec.Attributes["DifIVAEntregadoPrestServ"].Value));
            }

            //Calculamos el MonTotalporUsoPlataforma
            if (MonTotalporUsoPlataforma != (manejoDecimales == tipoManejoDecimales.Completo ? ImporteDelServicioSumados :
                                                 manejoDecimales == tipoManejoDecimales.Truncar  ? TruncateDecimalPlaces(ImporteDelServicioSumados, 2) :
                                                                    RedondeaADecimales(ImporteDelServicioSumados, 2, tipoRedondeo) ))
            {
                msgError +=  formaMsgError("SPT133", string.Format("El valor del atributo MonTotalporUsoPlataforma <{0}> es diferente la suma de los atributos Importe de los nodos ComisiondelServicio <{1}> ({2} a 2 decimales).",MonTotalporUsoPlataforma,
                                                                       (manejoDecimales == tipoManejoDecimales.Completo ? ImporteDelServicioSumados :
                                                                        manejoDecimales == tipoManejoDecimales.Truncar  ? TruncateDecimalPlaces(ImporteDelServicioSumados, 2) :
                                                                                                                          RedondeaADecimales(ImporteDelServicioSumados, 2, tipoRedondeo) ),
                                                                                                                          (manejoDecimales == tipoManejoDecimales.Completo ? "Completo" :
                                                                                                                           manejoDecimales == tipoManejoDecimales.Truncar  ? "Truncado" : "Redondeado")
                                                                ));
            }

            //Validamos que si NumeroDeContribucionesGubernametales es mayor a 0, exista el atributo MonTotalContribucionGubernamental y sea igual a la suma de los hijos ContribucionGubernamental
            if (NumeroDeContribucionesGubernametales > 0)
            {
                if (ndSerPlatTec.Attributes["MonTotalContribucionGubernamental"] == null) //Entra si no tiene 
                {
                    msgError +=  formaMsgError("SPT134", string.Format("Se debe registrar el MonTotalContribucionGubernamental siempre que exista el nodo ContribucionGubernamental o su valor es diferente al resultado de la suma del atributo ImpContrib de los nodos hijos ContribucionGubernamental del nodo hijo DetallesDelServicio (Se debe registrar el atributo MonTotalContribucionGubernamental ya que hay <{0}> nodos ContribucionGubernamental).",NumeroDeContribucionesGubernametales));
                }
                else 
                {
                    // The sum is only adjusted to the decimal mode when it is about to be
                    // compared.
                    ContrimonTotalSumados = (manejoDecimales == tipoManejoDecimales.Completo ? ContrimonTotalSumados :
                                                 manejoDecimales == tipoManejoDecimales.Truncar  ? TruncateDecimalPlaces(ContrimonTotalSumados, 2) :
                                                                    RedondeaADecimales(ContrimonTotalSumados, 2, tipoRedondeo) );

                    //Si el atributo MonTotalContribucionGubernamental es diferente a la sumatoria de los hijos ContribucionGubernamental mandamos un mensaje de error
                    if (Convert.ToDecimal(ndSerPlatTec.Attributes["MonTotalContribucionGubernamental"].Value) != ContrimonTotalSumados)
                    {
                        msgError +=  formaMsgError("SPT134", string.Format("Se debe registrar el MonTotalContribucionGubernamental siempre que exista el nodo ContribucionGubernamental o su valor <{0}> es diferente al resultado de la suma del atributo ImpContrib de los nodos hijos ContribucionGubernamental del nodo hijo DetallesDelServicio <{1}> ({2} a 2 decimales).",ndSerPlatTec.Attributes["MonTotalContribucionGubernamental"].Value, ContrimonTotalSumados, strManejoDecimales));
                    }
                }
            }
            else
            {
                //Si no hay nodos ContribucionGubernamental y el atributo MonTotalContribucionGubernamental existe mandamos un mensaje de error
                if (ndSerPlatTec.Attributes["MonTotalContribucionGubernamental"] != null)
                {
                    msgError +=  formaMsgError("SPT134", string.Format("Se debe registrar el MonTotalContribucionGubernamental siempre que exista el nodo ContribucionGubernamental o su valor es diferente al resultado de la suma del atributo ImpContrib de los nodos hijos ContribucionGubernamental del nodo hijo DetallesDelServicio (No se debe registrar el atributo MonTotalContribucionGubernamental ya que no hay nodos ContribucionGubernamental).",""));
                }
            }

            //Realizamos validaciones de DetallesDelServicio

            List<string> lsTipoSErv = new List<string>();
            // This walks the children of the complement's first child node, which is taken to be
            // Servicios. Any node found there, including a comment or whitespace node, is passed
            // to validaDetallesDelServicio.
            foreach (XmlNode ndDetServ in ndSerPlatTec.FirstChild.ChildNodes)
            {
                validaDetallesDelServicio(ndDetServ, ref lsTipoSErv);
            }

            // lsTipoSErv holds each distinct TipoDeServ once. Two or more entries mean the
            // services mix types, and all the types are listed in the message.
            if (lsTipoSErv.Count > 1)
                msgError += formaMsgError("SPT137", string.Format("Las claves de tipo de servicio registradas en los atributos TipoDeServ deben ser las mismas. (Existen: {0})",string.Join(", ", lsTipoSErv.ToArray()) ));
        }

        /// <summary>
        /// Metodo que valida los hijos DetallesDelServicio de el nodo Servicios del XML de Retenciones
        /// </summary>
        /// <param name="ndDetServ"></param>
        private void validaDetallesDelServicio(XmlNode ndDetServ, ref List<string> lsTipoSErv)
        {
            // The Periodo node is read again for each service.
            int MesIni = Convert.ToInt32(xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Periodo", nms).Attributes["MesIni"].Value);
            int MesFin = Convert.ToInt32(xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Periodo", nms).Attributes["MesFin"].Value);
            // The indexer takes the first child with this qualified name. It matches on the
            // "plataformasTecnologicas" prefix as written in the document, not on the namespace
            // manager.
            XmlNode ndImpTrasladados = ndDetServ["plataformasTecnologicas:ImpuestosTrasladadosdelServicio"];
            XmlNode ndContriGub = ndDetServ["plataformasTecnologicas:ContribucionGubernamental"];
            DateTime FechaServ = Convert.ToDateTime(ndDetServ.Attributes["FechaServ"].Value);
            decimal PrecioServSinIVA = Convert.ToDecimal(ndDetServ.Attributes["PrecioServSinIVA"].Value);
            decimal BaseTrasladada = 0;

            // Without a transferred-tax node, BaseTrasladada stays 0. The Base-versus-price check
            // below is skipped in that case.
            if (ndImpTrasladados != null)
            {
                BaseTrasladada = Convert.ToDecimal(ndImpTrasladados.Attributes["Base"].Value);
            }

            //Validamos que la clave de FormaPagoServ se encuentre en el catalogo c_FormaPagoServ
            if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_formapagoserv_reten, ndDetServ.Attributes["FormaPagoServ"].Value))
            {
                msgError +=  formaMsgError("SPT135", string.Format("La clave registrada en el atributo FormaPagoServ <{0}> es diferente a las contenidas en el catálogo c_FormaPagoServ.", ndDetServ.Attributes["FormaPagoServ"].Value));
            }

            //Validamos que la clave de TipoDeServ se encuentre en el catalogo c_TipoDeServ
            if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_tipodeserv_reten, ndDetServ.Attributes["TipoDeServ"].Value))
            {
                msgError +=  formaMsgError("SPT136", string.Format("El atributo TipoDeServ <{0}> tiene una clave diferente a las establecidas en el catálogo c_TipoDeServ.",ndDetServ.Attributes["TipoDeServ"].Value ));
            }


            if (!lsTipoSErv.Contains(ndDetServ.Attributes["TipoDeServ"].Value))
                lsTipoSErv.Add(ndDetServ.Attributes["TipoDeServ"].Value);

            //Valida que el attributo SubTipServ sea el de el catalogo de c_SubTipoServ
            if (consultaCatSat.getDebeRegistrarSubtipo(ndDetServ.Attributes["TipoDeServ"].Value)) //Si debe registrarse debe existir el atributo
            {
                //Validamos que la clave de SubTipoServ se encuentre en el catalogo de c_SubTipoServ en el campo id_tiposervicio del catalogo correspondiente
                if (ndDetServ.Attributes["SubTipServ"] == null)
                {
                    msgError +=  formaMsgError("SPT138", string.Format("El valor del atributo SubTipServ es diferente a la relación del catálogo c_SubTipoServ con el tipo de servicio <{0}> (Se debe registrar).", ndDetServ.Attributes["TipoDeServ"].Value));           
                }
                else if (!consultaCatSat.esSubtipoYTipoValidos(ndDetServ.Attributes["TipoDeServ"].Value, ndDetServ.Attributes["SubTipServ"].Value))
                {
                    msgError +=  formaMsgError("SPT138", string.Format("El valor del atributo SubTipServ <{0}> es diferente a la relación del catálogo c_SubTipoServ con el tipo de servicio <{1}>.",ndDetServ.Attributes["SubTipServ"].Value, ndDetServ.Attributes["TipoDeServ"].Value));
                }                
            }
            else //Si no debe registrarse no debe de existir el atributo
            {
                if (ndDetServ.Attributes["SubTipServ"] != null)
                {
                    msgError +=  formaMsgError("SPT138", string.Format("El valor del atributo SubTipServ <{0}> es diferente a la relación del catálogo c_SubTipoServ con el tipo de servicio <{1}> (No se debe registrar).", ndDetServ.Attributes["SubTipServ"].Value, ndDetServ.Attributes["TipoDeServ"].Value));          
                }
            }

            //Valida que el RFC no sea generico
            if (ndDetServ.Attributes["RFCTerceroAutorizado"] != null)
            {
                if (ndDetServ.Attributes["RFCTerceroAutorizado"].Value == "XAXX010101000" || ndDetServ.Attributes["RFCTerceroAutorizado"].Value == "XEXX010101000")
                {
                    msgError +=  formaMsgError("SPT139", string.Format("El valor capturado en el atributo RFCTerceroAutorizado <{0}> es inválido según la lista de RFC inscritos no cancelados en el SAT (l_RFC).", ndDetServ.Attributes["RFCTerceroAutorizado"].Value));
                }
            }

            //Validamos que el valor del atributo FechaServ sea igual a los registrados en los atributos Ejercicio, MesIni y MesFin que se reporta la retención
            if ((FechaServ.Month != MesIni) || (FechaServ.Month != MesFin) || (FechaServ.Year != this.ejerc))
            {
                msgError += formaMsgError("SPT140", string.Format("El valor del atributo FechaServ <{0}> no corresponde con los valores registrados en los atributos Ejercicio <{1}>, MesIni <{2}> y MesFin <{3}> en los que se reporta la retención.", ndDetServ.Attributes["FechaServ"].Value, ejerc, MesIni, MesFin));           
            }
            
            //Ponemos la validacion que solo si es FormaPagoServ diferente de "09" debe existir el nodo ImpuestosTrasladadosdelServicio
            if (ndDetServ.Attributes["FormaPagoServ"].Value == "09") //Si es "09" Otros ingresos no debe existir el nodo ImpuestosTrasladadosdelServicio
            {
                if (ndImpTrasladados != null)
                {
                    msgError += formaMsgError("SPT141", string.Format("El nodo ImpuestosTrasladadosdelServicio no debe existir siempre que se registre en el atributo FormaPagoServ la clave <09> (Otros ingresos por Premios, Bonificaciones o análogos)."));  
                }
            }
            else  //Si es diferente de "09" otros ingresos si debe de existir
            {
                if (ndImpTrasladados == null)
                {
                    msgError += formaMsgError("SPT141", string.Format("El nodo ImpuestosTrasladadosdelServicio no debe existir siempre que se registre en el atributo FormaPagoServ la clave <09> (Otros ingresos por Premios, Bonificaciones o análogos)."));
                }
            }
            
            //Comprobar que el Base del nodo ImpuestosTrasladadosdelServicio sea igual al atributo PrecioServSinIVA
            if (ndImpTrasladados != null && BaseTrasladada != PrecioServSinIVA)
            {
                msgError +=  formaMsgError("SPT142", string.Format("El valor del atributo Base <{0}> del nodo ImpuestosTrasladadosdelServicio es diferente al valor del atributo PrecioServSinIVA <{1}>." , BaseTrasladada, PrecioServSinIVA));
            }

            if (ndImpTrasladados != null)
            {
                //Comprobar que el atributo Importe del nodo hijo ImpuestosTrasladadosdelServicio sea igual al atributo Base multiplicado por el atributo TasaCuota del nodo ImpuestosTrasladadosdelServicio
                decimal Importe_CALC = 0;
                string TipoTruncado = "";
                if (truncar)
                {
                    Importe_CALC = TruncateDecimalPlaces(BaseTrasladada * Convert.ToDecimal(ndImpTrasladados.Attributes["TasaCuota"].Value), 6);
                    TipoTruncado = "Truncado";
                }
                else
                {
                    Importe_CALC = RedondeaADecimales(BaseTrasladada * Convert.ToDecimal(ndImpTrasladados.Attributes["TasaCuota"].Value), 6, tipoRedondeo);
                    TipoTruncado = "Redondeado";
                }
                if (Convert.ToDecimal(ndImpTrasladados.Attributes["Importe"].Value) != Importe_CALC)
                {
                    msgError +=  formaMsgError("SPT143", string.Format("El valor del atributo Importe <{0}>, del nodo ImpuestosTrasladadosdelServicio es diferente del producto obtenido al multiplicar el valor del atributo Base por el valor del atributo TasaCuota del nodo hijo ImpuestosTrasladadosdelServicio <{1}> ({2} a 6 decimales)." ,ndImpTrasladados.Attributes["Importe"].Value, Importe_CALC, TipoTruncado));  
                }
            }

            if (ndContriGub != null)
            {
                //Comprobar que la clave EntidadDondePagaLaContribucion exista en c_EntidadesFederativas
                if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_entidadesfederativas_reten, ndContriGub.Attributes["EntidadDondePagaLaContribucion"].Value))
                {
                    msgError +=  formaMsgError("SPT144", string.Format("El valor del atributo EntidadDondePagaLaContribucion <{0}> es diferente de la clave del catálogo c_EntidadesFederativas.", ndContriGub.Attributes["EntidadDondePagaLaContribucion"].Value ));
                }

                //Validamos que el importe de la contribucion gubernamental sea mayor a 1
                if (Convert.ToDecimal(ndContriGub.Attributes["ImpContrib"].Value) <= (decimal)1) 
                {
                    msgError += formaMsgError("SPT145", string.Format("El valor del atributo ImpContrib <{0}> es menor a 1.00.", ndContriGub.Attributes["ImpContrib"].Value));
                }
            }

            //Ponemos la validacion que solo si es FormaPagoServ diferente de "09" debe existir el nodo ComisionDelServicio
            if (ndDetServ.Attributes["FormaPagoServ"].Value == "09") //Si es "09" Otros ingresos no debe existir el nodo ComisionDelServicio
            {
                if (ndDetServ["plataformasTecnologicas:ComisionDelServicio"] != null)
                {
                    msgError +=  formaMsgError("SPT146", string.Format("El nodo ComisionDelServicio existe no obstante que  el atributo FormaPagoServ contiene la clave <09> (Otros ingresos por Premios, Bonificaciones o análogos)."));             
                }
            }
            else //Si es diferente de "09" otros ingresos si debe de existir el nodo ComisionDelServicio
            {
                if (ndDetServ["plataformasTecnologicas:ComisionDelServicio"] == null)
                {
                    msgError +=  formaMsgError("SPT146", "El nodo ComisionDelServicio existe no obstante que  el atributo FormaPagoServ <" + ndDetServ.Attributes["FormaPagoServ"].Value + "> contiene la clave <09> (Otros ingresos por Premios, Bonificaciones o análogos). (Debe existir)");     
                }
            }

            //Validamos que el atributo Importe de el nodo ComisionDelServicio si existe sea mayor a 0.00
            if (ndDetServ["plataformasTecnologicas:ComisionDelServicio"] != null && Convert.ToDecimal(ndDetServ["plataformasTecnologicas:ComisionDelServicio"].Attributes["Importe"].Value) <= 0)
            {
                msgError +=  formaMsgError("SPT147", "El valor del atributo Importe <" + ndDetServ["plataformasTecnologicas:ComisionDelServicio"].Attributes["Importe"].Value + "> del nodo “ComisiondelServicio” es igual a cero.");    
            }
        }

        public DateTime ConvertToLastDayOfMonth(DateTime date)
        {
            // This returns the last day of the given month, keeping the year. For example
            // 2020-02-10 gives 2020-02-29.
            return new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
        }
        /// <summary>
        /// Metodo que valida del atributos de el nodo de Totales
        /// </summary>
        private void validaNodoTotales()
        {
            //Obtenemos el nodo totales
            XmlNode ndTotales = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Totales", nms);

            //Obtenemos los atributos de el nodo de totales
            decimal MontoTotOperacion = Convert.ToDecimal(ndTotales.Attributes["MontoTotOperacion"].Value);
            decimal MontoTotGrav = Convert.ToDecimal(ndTotales.Attributes["MontoTotGrav"].Value);
            // MontoTotExent is kept as text so that it can be compared literally with "0.00".
            string MontoTotExent = ndTotales.Attributes["MontoTotExent"].Value;
            decimal MontoTotRet = Convert.ToDecimal(ndTotales.Attributes["MontoTotRet"].Value);
            //Obtenemos las atributos MonTotServSIVA de el complemento de servicios de plataformas tecnologicas
            XmlNode ndServPlatTec = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms);
            decimal MonTotServSIVA = ndServPlatTec != null ? Convert.ToDecimal(ndServPlatTec.Attributes["MonTotServSIVA"].Value) : 0;

            //Obtenemos la suma de los atributos MontoRet de los nodos ImpRetenidos
            decimal MontoTotRetSumados = xDocReten.Element(retenciones + "Retenciones").Element(retenciones + "Totales").
                    Elements(retenciones + "ImpRetenidos").
                        Select(nm => Decimal.Parse(nm.Attribute("MontoRet").Value)).
                            Sum();

            //Contamos el numero de nodo hijo ImpRetenidos con clave 001 de ISR
            int NumeroDeImpuestosRetenidos = 0;
            resulOperXpath = xDocReten.XPathEvaluate(string.Format("count(//retenciones:Retenciones/retenciones:Totales/retenciones:ImpRetenidos[@ImpuestoRet = '{0}'])", "001"), nms);
            NumeroDeImpuestosRetenidos = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);

            //Contamos el numero de nodo hijo ImpRetenidos con clave 002 de IVA
            int NumeroDeImpuestosRetenidos02 = 0;
            resulOperXpath = xDocReten.XPathEvaluate(string.Format("count(//retenciones:Retenciones/retenciones:Totales/retenciones:ImpRetenidos[@ImpuestoRet = '{0}'])", "002"), nms);
            NumeroDeImpuestosRetenidos02 = (resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0);


            //Obtenemos el atributo RfcE de el emisor del XML
            string RfcE = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Emisor ", nms).Attributes["RfcE"].Value;
            decimal TotalIVATrasladado = 0;

            //Validamos que existan nodos ImpuestosTrasladadosdelServicio para obtener la suma de los atributos Importe 
            if (xmlReten.DocumentElement.SelectNodes("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas/plataformasTecnologicas:Servicios/plataformasTecnologicas:DetallesDelServicio/plataformasTecnologicas:ImpuestosTrasladadosdelServicio", nms).Count > 0)
            {
                TotalIVATrasladado = xDocReten.Element(retenciones + "Retenciones").Element(retenciones + "Complemento").
                        Element(servPlatTec + "ServiciosPlataformasTecnologicas").Element(servPlatTec + "Servicios").
                        Elements(servPlatTec + "DetallesDelServicio").
                        Elements(servPlatTec + "ImpuestosTrasladadosdelServicio").
                            Select(nm => Decimal.Parse(nm.Attribute("Importe").Value)).
                                Sum();
            }

            //Determinamos si el receptor es extranjero con el atributo NumRegIdTribR
            bool esExtrajero = false;
            // The recipient counts as foreign only if one Extranjero node exists and carries
            // NumRegIdTribR.
            if (xmlReten.DocumentElement.SelectNodes("/retenciones:Retenciones/retenciones:Receptor/retenciones:Extranjero", nms).Count == 1)
            {
                esExtrajero = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor/retenciones:Extranjero", nms).Attributes["NumRegIdTribR"] == null ? false : true;
            }

            if (ndServPlatTec != null && MontoTotOperacion != MonTotServSIVA)
            {
                msgError += formaMsgError("SPT107", string.Format("El valor del atributo MontoTotOperacion <{0}> es diferente al valor registrado en el atributo MonTotServSIVA <{1}>.", MontoTotOperacion, MonTotServSIVA));
            }

            if (MontoTotGrav != MontoTotOperacion)
            {
                msgError += formaMsgError("SPT108", string.Format("El valor del atributo MontoTotGrav <{0}> es diferente al valor del atributo MontoTotOperacion <{1}>.", MontoTotGrav, MontoTotOperacion));
            }

            if (!MontoTotExent.Equals("0.00"))
            {
                msgError += formaMsgError("SPT109", string.Format("El valor del atributo MontoTotExent <{0}> es diferente de 0.00.", MontoTotExent));
            }

            //Comprobamos que el atributo MontoTotRet sea igual a la suma de los atributos MontoRet de los nodos hijos ImpRetenidos
            if (MontoTotRet != MontoTotRetSumados)
            {
                msgError += formaMsgError("SPT110", string.Format("El valor del atributo MontoTotRet <{0}> es diferente de la suma de los atributos MontoRet del nodo ImpRetenidos <{1}>.", MontoTotRet, MontoTotRetSumados));
            }

            // A 13-character RfcE, together with any ISR retention, gives SPT111.
            if (RfcE.Length == 13 && NumeroDeImpuestosRetenidos != 0)
            {
                msgError += formaMsgError("SPT111", string.Format("El nodo ImpRetenidos contiene el valor <001> en el atributo ImpuestoRet y el RfcE tiene una longitud de 13 posiciones. (Existen <{0}> nodos con valor Impuesto 001)", NumeroDeImpuestosRetenidos));
            }

            // IVA retention (002) must appear if and only if transferred IVA adds up to more than
            // zero. Two or more 002 nodes skip this check and are reported by SPT113 instead.
            switch (NumeroDeImpuestosRetenidos02)
            {
                //Si la suma del IVA trasladado de Servicios de Plataformas tecnologicas es mayor a cero debe existir el nodo IVA Retenido
                case 0:
                    if (TotalIVATrasladado > 0)
                    {
                        msgError += formaMsgError("SPT112", string.Format("No existe el nodo ImpRetenidos con la clave <002> en el atributo ImpuestoRet, no obstante que la suma de los atributos Importe del nodo ImpuestosTrasladadosdelServicio es mayor a cero.", NumeroDeImpuestosRetenidos02));
                    }
                    break;
                case 1:
                    if (TotalIVATrasladado == 0)
                    {
                        msgError += formaMsgError("SPT999", string.Format("Error no clasificado. Existe el nodo ImpRetenidos con la clave <002> en el atributo ImpuestoRet, no obstante que la suma de los atributos Importe del nodo ImpuestosTrasladadosdelServicio es 0.", NumeroDeImpuestosRetenidos02));
                    }
                    break;
                default:
                    break;
            }

            //validamos solo haya un nodo ImpRetenidos por cada tipo de impuesto
            if (NumeroDeImpuestosRetenidos > 1 || NumeroDeImpuestosRetenidos02 > 1)
            {
                msgError += formaMsgError("SPT113", string.Format("Existe más de 1 nodo de ImpRetenidos para cada tipo de impuesto ISR (001) <{0}> o para IVA (002) <{1}>.", NumeroDeImpuestosRetenidos, NumeroDeImpuestosRetenidos02 ));
            }

            //Si es extranjero y no hay nodo ImpRetenidos con el atributo ImpuestoRet igual a "002" manda mensaje de error
            if (esExtrajero && NumeroDeImpuestosRetenidos02 != 1)
            {
                msgError += formaMsgError("SPT114", string.Format("No existe un nodo ImpRetenidos, para el atributo ImpuestoRet con el valor <002> (IVA).", NumeroDeImpuestosRetenidos02));
            }

            // When the complement exists, every child of Totales is checked as a retention, and
            // MontoTotOperacion is passed on as the ISR base.
            if (ndServPlatTec != null)
            foreach (XmlNode ndImpRet in ndTotales.ChildNodes)
            {
                validaNodoImpRetenido(ndImpRet, MontoTotOperacion);
            }
        }

        /// <summary>
        /// These are the rules for one ImpRetenidos node. The ISR base and IVA base are worked out
        /// from the complement on every call.
        /// </summary>
        private void validaNodoImpRetenido(XmlNode ndImpRet, decimal MontoTotOperacion)
        {
            decimal? baseRet;
            decimal MontoRet = Convert.ToDecimal(ndImpRet.Attributes["MontoRet"].Value);
            String PeriodicidadRet = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms).Attributes["Periodicidad"].Value;

            decimal BaseRet01_SUMAS = 0;

            XElement retps = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms).GetXElement();

            // The ISR base is MontoTotOperacion minus the services paid in cash. Example: 1000.00
            // - 300.00 = 700.00.
            BaseRet01_SUMAS = retps.Descendants(servPlatTec + "Servicios")
                .Elements(servPlatTec + "DetallesDelServicio")
                .Where(ds => (string)ds.Attribute("FormaPagoServ") == "01")
                .Select(ds => (decimal)ds.Attribute("PrecioServSinIVA"))
                .Sum();


            decimal TotalIVATrasladado = 0; 

            // The IVA base sums transferred tax only from services not paid with "01", the reverse
            // filter of the one above.
            TotalIVATrasladado = retps.Descendants(servPlatTec + "Servicios")
                .Elements(servPlatTec + "DetallesDelServicio")
                .Where(ds => (string)ds.Attribute("FormaPagoServ") != "01")
                .Elements(servPlatTec + "ImpuestosTrasladadosdelServicio")
                .Select(its => (decimal)its.Attribute("Importe"))
                .Sum();

            // Only the first service's TipoDeServ drives the rate and foreign rules. SPT137
            // reports when the services' types differ.
            string TipoDeServicioLetras = retps.Element(servPlatTec + "Servicios").Elements(servPlatTec + "DetallesDelServicio").Select(nm => nm.Attribute("TipoDeServ").Value).FirstOrDefault();

            string RfcReceptorNacional = "";
            string numeroIDFiscalExt = "";

            if (xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor/retenciones:Nacional", nms) != null)
            {
                RfcReceptorNacional = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor/retenciones:Nacional", nms).Attributes["RfcR"].Value;
            }

            if (xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor/retenciones:Extranjero", nms) != null)
            {
                // If an Extranjero node has no NumRegIdTribR, numeroIDFiscalExt stays empty.
                XmlAttribute attNumRegIdTribR = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor/retenciones:Extranjero", nms).Attributes["NumRegIdTribR"];
                numeroIDFiscalExt = attNumRegIdTribR != null ? attNumRegIdTribR.Value : "";
            }
            //Validamos el atributo BaseRet segun el tipo de impuesto:
            //ISR (001): MontoTotOperacion menos la suma de los atributos PrecioServSinIVA con FormaPagoServ = '01'
            //IVA (002): suma de los atributos Importe de los nodos ImpuestosTrasladadosdelServicio con FormaPagoServ diferente de '01'
            if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["BaseRet"] != null)
            {
                baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);
                switch (ndImpRet.Attributes["ImpuestoRet"].Value)
                {
                    case "001":
                        // The expected base is cut to 2 places, never rounded. For example 700.009
                        // becomes 700.00.
                        if (baseRet != TruncateDecimalPlaces(MontoTotOperacion - BaseRet01_SUMAS,2))
                        {
                            msgError += formaMsgError("SPT115", string.Format("El atributo BaseRet <{0}> del tipo de impuesto con valor <001> (ISR), es diferente al MontoTotOperacion, o es diferente al valor del MontoTotOperacion menos la suma de los atributos PrecioServSinIVA, cuando el atributo FormaPagoServ contiene el valor <01> (Efectivo), truncado a 2 decimales <{1}>.", baseRet, TruncateDecimalPlaces(MontoTotOperacion - BaseRet01_SUMAS,2)));
                        }
                        break;
                    case "002":
                        if (baseRet != TruncateDecimalPlaces(TotalIVATrasladado, 2))
                        {
                            msgError += formaMsgError("SPT116", string.Format("El atributo BaseRet del tipo de impuesto con valor <002> (IVA) <{0}>, es diferente a la suma de los valores del atributo ImpuestoRet del nodo ImpuestosTrasladadosdelServicio, o es diferente a la suma de los atributos Importe, cuando el atributo FormaPagoServ contiene el valor <01> (Efectivo) <{1}>.", baseRet, TruncateDecimalPlaces(TotalIVATrasladado, 2)));
                        }
                        break;
                    default:
                        break;
                }
            }

            //Se validará que el Monto de Impuesto Retenido corresponda con el 50% o 100% del Monto de la Base de Retención cuando el atributo ImpuestoRet tenga el valor 002
            //IVA y el RfcR del receptor nacional sea distinto de XAXX010101000
            if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["BaseRet"] != null && ndImpRet.Attributes["ImpuestoRet"].Value == "002" &&
                !string.IsNullOrEmpty(RfcReceptorNacional) && RfcReceptorNacional != "XAXX010101000")
            {
                baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);

                // Both options are truncated to 2 places. For example BaseRet 160.05 allows 80.02
                // or 160.05.
                if (MontoRet != TruncateDecimalPlaces(baseRet.Value * (decimal).50, 2) && MontoRet != TruncateDecimalPlaces(baseRet.Value * (decimal)1.00, 2))
                {
                    msgError += formaMsgError("SPT117", string.Format("El atributo MontoRet <{0}> es diferente al 50% <{1}> o 100% <{2}> del valor registrado en BaseRet, cuando el atributo ImpuestoRet del nodo ImpRetenidos tiene el valor <002> (IVA) y el RFC <{3}> es distinto de XAXX010101000.", MontoRet,
                        TruncateDecimalPlaces(baseRet.Value * (decimal).50, 2), TruncateDecimalPlaces(baseRet.Value * (decimal)1.00, 2), RfcReceptorNacional));
                }
            }

            //Validamos que el MontoRet del ISR sea igual a la BaseRet por la baseRet de retención para ISR del catálogo c_TipoDeServ
            if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["ImpuestoRet"].Value == "001" && !string.IsNullOrEmpty(TipoDeServicioLetras))
            {
                if (ndImpRet.Attributes["BaseRet"] == null)
                {
                    msgError += formaMsgError("SPT118", string.Format("El atributo MontoRet <{0}> es diferente del producto obtenido de multiplicar el valor registrado en BaseRet <NULO> por el valor de la baseRet de retención de acuerdo al valor de la columna 'Tasa de retención para ISR' del catálogo c_TipoDeServ aplicado al tipo de servicio registrado en el atributo TipoDeServ <{1}>, considerando el valor registrado en el atributo Ejercicio <{2}>", MontoRet, TipoDeServicioLetras, ejerc));
                }
                else
                {
                    baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);

                    // The ISR rate comes from the catalog by service type and year. When the
                    // catalog has no rate, the comparison is skipped without an error.
                    decimal? tasaRetencion = conssultaCatSat40.getTasaRetenISR(TipoDeServicioLetras, ejerc.ToString());

                    if (tasaRetencion.HasValue && MontoRet != TruncateDecimalPlaces(baseRet.Value * tasaRetencion.Value, 2))
                    {
                        msgError += formaMsgError("SPT118", string.Format("El atributo MontoRet <{0}> es diferente del producto obtenido de multiplicar el valor registrado en BaseRet <{1}> por el valor de la baseRet de retención <{2}> de acuerdo al valor de la columna 'Tasa de retención para ISR' del catálogo c_TipoDeServ aplicado al tipo de servicio registrado en el atributo TipoDeServ <{3}>, considerando el valor registrado en el atributo Ejercicio <{4}>", MontoRet, baseRet.Value, tasaRetencion, TipoDeServicioLetras, ejerc));
                    }
                }
            }

            //Si el RFC del receptor es XAXX010101000 validamos el MontoRet contra la BaseRet del nodo ImpRetenidos
            if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["BaseRet"] != null)
            {
                baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);
                switch (ndImpRet.Attributes["ImpuestoRet"].Value)
                {
                    case "002":
                        // For the generic RFC, the whole IVA base must be retained.
                        if (RfcReceptorNacional == "XAXX010101000")
                        {
                            if (MontoRet != TruncateDecimalPlaces(baseRet.Value, 2))
                            {
                                msgError += formaMsgError("SPT119", string.Format("El valor del atributo MontoRet <{0}> es diferente al valor registrado en BaseRet <{1}> para el impuesto con valor <002> del nodo ImpRetenidos y el RFC receptor registrado es <XAXX010101000>", MontoRet, TruncateDecimalPlaces(baseRet.Value, 2)));
                            }
                        }
                        break;
                    case "001": // #MontoRet = 20% BaseRet
                        // For the generic RFC, ISR must be 20% of the base, truncated. For example
                        // 700.05 × 0.20 = 140.01.
                        if ((RfcReceptorNacional == "XAXX010101000" && MontoRet != TruncateDecimalPlaces(baseRet.Value * (decimal).20, 2)))         
                        {
                            msgError += formaMsgError("SPT120", string.Format("El valor del atributo MontoRet <{0}> es diferente del 20% del valor registrado en BaseRet <{1}> para el impuesto con valor <001> del nodo ImpRetenidos y el RFC del receptor registrado es <XAXX010101000>", MontoRet, TruncateDecimalPlaces(baseRet.Value * (decimal).20, 2)));
                        }
                        break;
                    default:
                        break;
                }
            }
            

            //Valida el MontoRet en los nodos de ImpRetenidos donde el ImpuestoRet = 002 y donde el TipoServ 
            //contenga las clave 07, 08 o 09
            //y donde el campo NumRegIDTribR exista
            //Reglas específicas EXTRANJEROS
            if (!string.IsNullOrEmpty(numeroIDFiscalExt))
            {
                if (TipoDeServicioLetras == "07" || TipoDeServicioLetras == "08" || TipoDeServicioLetras == "09")
                {
                    if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["ImpuestoRet"].Value == "002" && ndImpRet.Attributes["BaseRet"] != null)
                    {
                        baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);

                        if (MontoRet != TruncateDecimalPlaces(baseRet.Value, 2))
                        {
                            msgError += formaMsgError("SPT121", string.Format("El valor del atributo MontoRet <{0}> es diferente al valor registrado en BaseRet <{1}> para el impuesto con valor <002> del nodo ImpRetenidos", MontoRet, TruncateDecimalPlaces(baseRet.Value, 2)));
                        }
                    }
                }
            }

            //Valida el MontoRet en los nodos de ImpRetenidos donde el ImpuestoRet = 001 y donde el TipoServ 
            //contenga las clave 07, 08 o 09
            //y donde el campo NumRegIDTribR exista
            //Reglas específicas EXTRANJEROS
            if (!string.IsNullOrEmpty(numeroIDFiscalExt))
            {
                if (TipoDeServicioLetras == "07" || TipoDeServicioLetras == "08" || TipoDeServicioLetras == "09")
                {
                    // Like the 002 rule above, this only runs when BaseRet is present.
                    if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["ImpuestoRet"].Value == "001" && ndImpRet.Attributes["BaseRet"] != null)
                    {
                        baseRet = Convert.ToDecimal(ndImpRet.Attributes["BaseRet"].Value);

                        if (MontoRet != TruncateDecimalPlaces(baseRet.Value, 2))
                        {
                            msgError += formaMsgError("SPT122", "El atributo ImpuestoRet del nodo ImpRetenidos tiene el valor <001> (ISR)");
                        }
                    }
                }
            }

            if (ndImpRet.Attributes["ImpuestoRet"] != null && ndImpRet.Attributes["ImpuestoRet"].Value == "001")
            {
                // An empty TipoDeServicioLetras also triggers SPT123 here.
                if (string.IsNullOrEmpty(TipoDeServicioLetras) || TipoDeServicioLetras == "07" || TipoDeServicioLetras == "08" || TipoDeServicioLetras == "09")
                {
                    msgError += formaMsgError("SPT123", string.Format("El valor del atributo TipoServ <{0}> contiene la clave 07, 08 o 09", TipoDeServicioLetras));
                }                    
                if (!(string.IsNullOrEmpty(numeroIDFiscalExt)))
                {
                    msgError += formaMsgError("SPT124", string.Format("Existe información en el atributo NumRegIdTribR <{0}>", numeroIDFiscalExt));
                }
            }
        }

        /// <summary>
        /// This computes expected ISR from range catalogs by periodicity. Periodicity "05" instead
        /// takes a day count from FolioInt.
        /// </summary>
        private void validaMontoRetParaImpuesto01(decimal montoRet, string periodicidad, decimal baseRet, string tipoDeServicio)
        {
            decimal tasaISR = 0;
            // For periodicities other than "05", a base that falls in no range gives the "(Valor
            // no encontrado)" message.
            if (periodicidad != "05")
            {
                if (consultaCatSat.getIsrFromRangoRetencionesByBaseRetAndPeriodicidad(baseRet, periodicidad, ejerc, tipoDeServicio, ref tasaISR))
                {
                    decimal montoRetCalculado = TruncateDecimalPlaces((baseRet * tasaISR), 2);
                    if (montoRet != montoRetCalculado)
                    {
                        msgError += formaMsgError("SPT118", string.Format("El valor del atributo montoRet <{0}> se encuentra fuera de alguno de los rangos establecidos en el catálogo c_RangoDiarioRet, c_RangoSemRet, c_RangoQuinRet o c_RangoMenRet de acuerdo a la clave del tipo de servicio <{1}> por el que se efectúa la retención en función de la periodicidad registrada <{2}> para el impuesto con valor 01 del nodo ImpRetenidos (montoRet calculado <{3}>: baseRet <{4}> * tasaISR <{5}>); o el valor del atributo montoRet se encuentra fuera de los rangos establecidos en la tabla calculada que corresponda, de acuerdo al número de días registrados en el campo FolioInt y el valor registrado en el atributo Periodicidad es 05.", montoRet, tipoDeServicio, periodicidad, montoRetCalculado, baseRet, tasaISR));
                    }
                }
                else
                {
                    msgError += formaMsgError("SPT118", "El valor del atributo montoRet se encuentra fuera de alguno de los rangos establecidos en el catálogo c_RangoDiarioRet, c_RangoSemRet, c_RangoQuinRet o c_RangoMenRet de acuerdo a la clave del tipo de servicio por el que se efectúa la retención en función de la periodicidad registrada para el impuesto con valor 01 del nodo ImpRetenidos; o el valor del atributo montoRet se encuentra fuera de los rangos establecidos en la tabla calculada que corresponda, de acuerdo al número de días registrados en el campo FolioInt y el valor registrado en el atributo Periodicidad es 05. (Valor no encontrado)");
                }
            }
            else
            {
                string folioInt = "";
                if (xmlReten.DocumentElement.HasAttribute("FolioInt"))
                {
                    folioInt = xmlReten.DocumentElement.Attributes["FolioInt"].Value;
                }
                // If FolioInt fails the pattern, the method reports SPT121 and returns without any
                // lookup.
                if (!Utils.ValidaRegexRetenciones.es_SPT_FolioIntPeriodicidad05(folioInt))
                {
                    this.msgError += formaMsgError("SPT121", string.Format("El número de días registrado no corresponde con el patrón definido (FolioInt: <{0}>) o no coincide con el valor <05> registrado en el atributo Periodicidad.", folioInt));
                    return;
                }
                else
                {
                    // The day count is taken by removing every "P" and "D". For example "P15D"
                    // becomes 15.
                    int diasPeriodicididad = Convert.ToInt32(folioInt.Replace("P","").Replace("D",""));
                    if (this.consultaCatSat.getIsrFromRangoRetencionesByBaseRetAndPeriodicidad05(baseRet, ejerc, diasPeriodicididad, tipoDeServicio, ref tasaISR))
                    {
                        decimal montoRetCalculado = TruncateDecimalPlaces((baseRet * tasaISR), 2);
                        if (montoRet != montoRetCalculado)
                        {
                            this.msgError += formaMsgError("SPT118", string.Format("El valor del atributo montoRet se encuentra fuera de alguno de los rangos establecidos en el catálogo c_RangoDiarioRet, c_RangoSemRet, c_RangoQuinRet o c_RangoMenRet de acuerdo a la clave del tipo de servicio por el que se efectúa la retención en función de la periodicidad registrada para el impuesto con valor 01 del nodo ImpRetenidos; o el valor del atributo montoRet <{0}> se encuentra fuera de los rangos establecidos en la tabla calculada que corresponda, de acuerdo al número de días registrados en el campo FolioInt <{1}> y el valor registrado en el atributo Periodicidad es 05. (montoRet calculado <{2}>: baseRet <{3}> * tasaISR <{4}>)", montoRet, diasPeriodicididad, montoRetCalculado, baseRet, tasaISR));
                        }
                    }
                    else
                    {
                        msgError += formaMsgError("SPT118", "El valor del atributo montoRet se encuentra fuera de alguno de los rangos establecidos en el catálogo c_RangoDiarioRet, c_RangoSemRet, c_RangoQuinRet o c_RangoMenRet de acuerdo a la clave del tipo de servicio por el que se efectúa la retención en función de la periodicidad registrada para el impuesto con valor 01 del nodo ImpRetenidos; o el valor del atributo montoRet se encuentra fuera de los rangos establecidos en la tabla calculada que corresponda, de acuerdo al número de días registrados en el campo FolioInt y el valor registrado en el atributo Periodicidad es " + periodicidad + ". (Valor no encontrado)");
                    }
                }
            }
        }

        /// <summary>
        /// Validamos los atributos del nodo periodo
        /// </summary>
        private void validaNodoPeriodo()
        {
            XmlNode ndPeriodo = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Periodo", nms);
            int MesIni = Convert.ToInt32(ndPeriodo.Attributes["MesIni"].Value);
            int MesFin = Convert.ToInt32(ndPeriodo.Attributes["MesFin"].Value);
            // ejerc is a field set here and used by later steps, so this method must run first
            // among the users of ejerc.
            ejerc = Convert.ToInt32(ndPeriodo.Attributes["Ejercicio"].Value);

            //SPT-105: El valor de [Periodo@MesFin], es diferente de [Periodo@MesIni]
            if (MesFin != MesIni)
            {
                msgError +=  formaMsgError("SPT105", string.Format("El valor del nodo MesFin <{0}> es diferente al valor del atributo MesIni <{1}>",MesFin, MesIni));
            }

            // Ejercicio must be 2019 or later and no later than the year of FechaExp.
            if (ejerc <= 2018 || ejerc > Convert.ToDateTime(xmlReten.DocumentElement.Attributes["FechaExp"].Value).Year)
            {
                msgError +=  formaMsgError("SPT106", string.Format("El valor del atributo Ejercicio <{0}> es menor a 2019 o mayor al valor del año de la fecha de emisión del comprobante <{1}>.",ejerc, Convert.ToDateTime(xmlReten.DocumentElement.Attributes["FechaExp"].Value).Year));
            }
        }

        /// <summary>
        /// Metodo que valida los atributos del nodo receptor
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode ndReceptor = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Receptor", nms);

            //validamos que el RfcR sea valido
            if (ndReceptor.Attributes["NacionalidadR"].Value.Equals("Nacional")) //Este caso es por si es nacional
            {
                // A national recipient with the foreign generic RFC gets SPT103 and stops this
                // check.
                if (ndReceptor["retenciones:Nacional"].Attributes["RfcR"].Value == "XEXX010101000")
                {
                    msgError +=  formaMsgError("SPT103", string.Format("El atributo RfcR <{0}> no es <XAXX010101000> o bien no existe en la lista de RFC inscritos no cancelados en el SAT (l_RFC).",ndReceptor["retenciones:Nacional"].Attributes["RfcR"].Value));
                    return;
                }
            }
            else //Este caso es por si es extranjero
            {
                // A foreign recipient must carry a non-empty NumRegIdTribR on its Extranjero node.
                if (ndReceptor["retenciones:Extranjero"].Attributes["NumRegIdTribR"] == null || string.IsNullOrEmpty(ndReceptor["retenciones:Extranjero"].Attributes["NumRegIdTribR"].Value))
                {
                    msgError +=  formaMsgError("SPT104", string.Format("El atributo NumRegIdTribR  se encuentra vacío  o bien no contiene el valor XEXX010101000" ));                        
                }
            }
        }

        /// <summary>
        /// Metodo que valida los atributos del nodo principal de Retenciones
        /// </summary>
        private void validaNodoRetenciones()
        {
            int NumeroDeServiciosPlataformasTecno = xmlReten.DocumentElement.SelectNodes("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms).Count;

            // This reads Periodicidad only when exactly one complement exists, and the value is
            // not used further.
            if (NumeroDeServiciosPlataformasTecno == 1)
            {
               String Periodicidad = xmlReten.DocumentElement.SelectSingleNode("/retenciones:Retenciones/retenciones:Complemento/plataformasTecnologicas:ServiciosPlataformasTecnologicas", nms).Attributes["Periodicidad"].Value;
            }

            //Validamos que el atributo CveRetenc tenga valor 26
            if (xmlReten.DocumentElement.Attributes["CveRetenc"].Value == "26") //(Servicios mediante Plataformas Tecnológicas)
            {
                // With CveRetenc "26", exactly one complement must exist.
                if (NumeroDeServiciosPlataformasTecno != 1)
                {
                    msgError +=  formaMsgError("SPT102", string.Format("El atributo CveRetenc contiene una clave distinta a <26> (Servicios mediante Plataformas Tecnológicas). (Tiene <{0}>) nodos del complemento.", NumeroDeServiciosPlataformasTecno));
                }
            }
            else
            {
                msgError +=  formaMsgError("SPT102", string.Format("El atributo CveRetenc <{0}> contiene una clave distinta a <26> (Servicios mediante Plataformas Tecnológicas)", xmlReten.DocumentElement.Attributes["CveRetenc"].Value));
                // With any other key, a second SPT102 is added if a complement is present.
                if (NumeroDeServiciosPlataformasTecno > 0)
                    msgError += formaMsgError("SPT102", string.Format("El atributo CveRetenc <{0}> contiene una clave distinta a <26> (Servicios mediante Plataformas Tecnológicas). El complemento “Servicios de Plataformas Tecnológicas” no debe existir ", xmlReten.DocumentElement.Attributes["CveRetenc"].Value));
            }
        }

        #region Funciones de utilería para el manejo de truncados, redondeados y otros

        /// <summary>
        /// This cuts digits toward zero, without rounding. For example 12.349 at 2 places gives
        /// 12.34, and -1.239 gives -1.23.
        /// </summary>
        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal step = default(decimal);
            decimal tmp = default(decimal);
            decimal res = 0;
            if (precision < 0)
                throw new System.ArgumentOutOfRangeException("Precision cannot be less than zero");
            try
            {
                // A zero value returns 0 at once. A very large value times 10^precision can
                // overflow decimal, and the exception is rethrown.
                if (value != 0)
                {
                    // Math.Pow works in double, and the result is cast to decimal. This is exact
                    // for small precisions such as 2 or 6.
                    step =  (decimal)Math.Pow(10, precision);
                    tmp =  Math.Truncate(step * value);
                    res = tmp / step;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return res;
        }

        private static decimal RedondeaADecimales(decimal value, int precision, System.MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
                throw new System.ArgumentOutOfRangeException("Precision cannot be less than zero");
            // The midpoint rule decides ties only. For example 0.125 at 2 places gives 0.13 with
            // AwayFromZero and 0.12 with ToEven.
            return Math.Round(value, precision, pTipoRedondeo);
        }

        #endregion
        #endregion


    }
}
