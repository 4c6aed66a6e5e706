/*
 * Collects the environment selector and the endpoint addresses for the stamping, cancellation, QR
 * lookup, withholding and authentication services, each group offering a productive variant and
 * one or more test variants that other code can choose between.
 */
namespace MiteRia.Utils
{
    public class Definiciones
    {
        /// <summary>
        /// Chooses among the productive, test and internal test environments; the numeric values
        /// are set explicitly, so reordering the members keeps each value unchanged.
        /// </summary>
        public enum TipoTimbrado
        {
            Productivo = 0,
            Pruebas = 1,
            PruebasInternas = 2
        };

        #region Servicios de timbrado
        internal const string URL_PRODUCTIVO = "https://sat.timbrado.example:8443/BRALADOR/BRALADOR?wsdl";
        internal const string URL_PRUEBAS = "https://dev007.timbrado.example/BRALADOR33/BRALADOR?wsdl";
        internal const string URL_PRUEBASINTERNAS = "http://192.168.16.251:8080/DESKTOP33/BRALADOR?wsdl";
        /// <summary>
        /// An extra test endpoint beside the three that match the enum members.
        /// </summary>
        internal const string URL_PRUEBASTLS12 = "https://devcfdi.timbrado.example:8443/BRALADOR33/BRALADOR?wsdl";
        #endregion
        #region Servicios cancelación
        internal const string URL_CANCEL_PRODUCTIVO = "https://sat.timbrado.example:9000/CancelacionBRALADOR/Cancelacion?wsdl";
        internal const string URL_CANCEL_PRUEBAS = "https://devcfdi.timbrado.example:8889/CancelacionBRALADOR/Cancelacion?wsdl";
        internal const string URL_CANCEL_PRUEBASINTERNAS = "http://192.168.16.251:8090/CancelacionBRALADOR/Cancelacion?wsdl";
        #endregion
        #region Servicios de QR
        /// <summary>
        /// This group has no internal test address, so only two of the three enum members have a
        /// matching entry here.
        /// </summary>
        internal const string URL_QR_PRODUCTIVO = "https://consultaqr.facturaelectronica.sat.gob.mx/ConsultaCFDIService.svc";
        internal const string URL_QR_PRUEBAS = "https://pruebacfdiconsultaqr.cloudapp.net/ConsultaCFDIService.svc";
        #endregion
        #region Servicios de retenciones
        internal const string URL_RETEN_PRODUCTIVO = "https://sat.timbrado.example:8443/RETENCIONES/BRALADOR?wsdl";
        internal const string URL_RETEN_PRUEBAS = "https://devcfdi.timbrado.example:8443/RETENCIONES/BRALADOR?wsdl";
        internal const string URL_RETEN_PRUEBASINTERNAS = "http://192.168.16.251:8080/RETENCIONES/BRALADOR?wsdl";
        #endregion
        #region Servicios de authentication
        /// <summary>
        /// Same three-way split as the stamping, cancellation and withholding groups.
        /// </summary>
        internal const string URL_AUTH_PRODUCTIVO = "https://cfd01.timbrado.example/cfdipac/server_WS/WSSerieCertif.php?wsdl";
        internal const string URL_AUTH_PRUEBAS = "https://devcfdi.timbrado.example/cfdipac/server_WS/WSSerieCertif.php?wsdl";
        internal const string URL_AUTH_PRUEBASINTERNAS = "http://192.168.16.101/cfdipac/server_WS/WSSerieCertif.php?wsdldl";
        #endregion
    }
}
