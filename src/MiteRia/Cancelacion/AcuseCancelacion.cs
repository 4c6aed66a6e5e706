/*
 * Holds the result of a cancellation request: the raw acknowledgement XML, date, Rfc, status and
 * seal, plus one AcuseDetalle per UUID. Each class fills Mensaje from DescripcionesEstatus
 * whenever Status is assigned. So a Mensaje set directly lasts only until the next Status
 * assignment, and the last of the two assignments decides the text.
 */
using App.Documents;
using System;
using System.Collections.Generic;

namespace MiteRia.Cancelacion
{
    public sealed class Acuse
    {
        private string cAcuseXml;
        private DateTime cFecha;
        private String cRfc;
        private String cStatus;
        private String cSello;
        private String cMensaje;
        private List<AcuseDetalle> cAcuseDetalle;

        public Acuse()
        {
            // Every new Acuse switches the calling thread's culture to es-MX, with user overrides
            // ignored. This changes how later date and number formatting and parsing behave on
            // that thread, not only inside this object.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            // String fields start empty rather than null. Mensaje stays null until Status or
            // Mensaje is assigned, and Fecha stays at DateTime.MinValue until it is set.
            this.cAcuseXml = "";
            this.cAcuseDetalle = new List<AcuseDetalle>();
            this.cStatus = "";
            this.cRfc = "";
            this.cSello = "";
        }

        public String AcuseXml
        {
            get { return cAcuseXml; }
            set { cAcuseXml = value; }
        }

        public DateTime Fecha
        {
            get { return cFecha; }
            set { cFecha = value; }
        }

        public String Rfc
        {
            get { return cRfc; }
            set { cRfc = value; }
        }

        public String Status
        {
            get { return cStatus; }
            set { 
                cStatus = value;
                cMensaje = DescripcionesEstatus.getCancelacionDescripcionEstatus(cStatus);
            }
        }

        public String Sello
        {
            get { return cSello; }
            set { cSello = value; }
        }

        public String Mensaje
        {
            get { return cMensaje; }
            set { cMensaje = value; }
        }

        public List<AcuseDetalle> AcuseDetalle
        {
            get { return cAcuseDetalle; }
            // Assigning replaces the list created by the constructor, so a null value here leaves
            // AcuseDetalle null.
            set { cAcuseDetalle = value; }
        }
    }

    public sealed class AcuseDetalle
    {
        private int cID;
        private string cUUID;
        private string cStatus;
        private String cMensaje;

        public AcuseDetalle() { }

        public string UUID
        {
            get { return cUUID; }
            set { cUUID = value; }
        }

        public string Status
        {
            get { return cStatus; }
            set { 
                // Detail entries start with null fields, so their Mensaje is null until Status is
                // set.
                cStatus = value;
                cMensaje = DescripcionesEstatus.getCancelacionDescripcionEstatus(cStatus);
            }
        }

        public String Mensaje
        {
            get { return cMensaje; }
            set { cMensaje = value; }
        }
    }
}
