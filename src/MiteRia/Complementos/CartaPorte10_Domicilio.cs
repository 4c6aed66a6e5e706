/*
 * Holds ten separate text values in a mutable object. Each public property reads and writes its
 * own private backing field directly, with no validation, conversion or cross-field checks, so the
 * properties can be assigned in any order and no call sequence is required.
 */
using System.Xml.Serialization;
using System.ServiceModel.Channels;

using System.Security.Cryptography;
using System.Xml.Schema;

namespace MiteRia.Complementos
{
    /// <summary>
    /// The class is sealed, so callers cannot subclass it to add behaviour; on a new instance every
    /// property is null until it is assigned.
    /// </summary>
    public sealed class CartaPorte10_Domicilio
    {
        /// <summary>
        /// Each backing field is touched only by its matching property, and null, empty and
        /// whitespace strings are all stored exactly as given.
        /// </summary>
        private string calle;
        private string numeroExterior;
        private string numeroInterior;
        private string colonia;
        private string localidad;
        private string referencia;
        private string municipio;
        private string estado;
        private string pais;
        private string codigoPostal;

        public string Calle
        {
            get
            {
                return this.calle;
            }
            // Setters overwrite the previous value without any change notification, so any code
            // holding this instance reads the new value immediately.
            set
            {
                this.calle = value;
            }
        }

        public string NumeroExterior
        {
            get
            {
                return this.numeroExterior;
            }
            set
            {
                this.numeroExterior = value;
            }
        }

        public string NumeroInterior
        {
            get
            {
                return this.numeroInterior;
            }
            set
            {
                this.numeroInterior = value;
            }
        }

        public string Colonia
        {
            get
            {
                return this.colonia;
            }
            set
            {
                this.colonia = value;
            }
        }

        public string Localidad
        {
            get
            {
                return this.localidad;
            }
            set
            {
                this.localidad = value;
            }
        }

        public string Referencia
        {
            get
            {
                return this.referencia;
            }
            set
            {
                this.referencia = value;
            }
        }

        public string Municipio
        {
            get
            {
                return this.municipio;
            }
            set
            {
                this.municipio = value;
            }
        }

        public string Estado
        {
            get
            {
                return this.estado;
            }
            set
            {
                this.estado = value;
            }
        }

        public string Pais
        {
            get
            {
                return this.pais;
            }
            set
            {
                this.pais = value;
            }
        }

        public string CodigoPostal
        {
            get
            {
                return this.codigoPostal;
            }
            // The value is stored as text rather than as a number, so it is kept character for
            // character; for example, "01234" keeps its leading zero instead of becoming 1234.
            set
            {
                this.codigoPostal = value;
            }
        }
    }
}
