using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Addendas
{
    /// <summary>
    /// Addenda of a primary-sector CFDI stamped with getCFDISign: the issuer's CSD certificate and
    /// key, both Base64, and the key's password, so that the stamping service seals the document.
    /// </summary>
    [DebuggerStepThrough]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [Serializable]
    public sealed class SectorPrimarioBRALADOR
    {
        private string certificadoField;

        private string keyField;

        private string claveKeyField;

        public string certificado
        {
            get
            {
                return this.certificadoField;
            }
            set
            {
                this.certificadoField = value;
            }
        }

        public string key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        public string claveKey
        {
            get
            {
                return this.claveKeyField;
            }
            set
            {
                this.claveKeyField = value;
            }
        }
    }
}
