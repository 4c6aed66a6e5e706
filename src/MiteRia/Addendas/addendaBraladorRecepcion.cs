using MiteRia.Addendas;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MiteRia.Addendas
{
    public sealed class addendaBraladorRecepcion
    {
        private braladorRecepcion obj;
        private List<braladorRecepcionCampo> lista;
        
        public addendaBraladorRecepcion()
        {
            obj = new braladorRecepcion();
            obj.version = 1.0M;
            obj.owner = "";
            obj.emailTo = "";
            obj.incluirPdf = "";
            obj.pdfImpl = "";
            obj.emailImpl = "";
            obj.cpp = "";
            obj.asunto = "";
            obj.cuerpo = "";
            obj.etiqueta = "";
            obj.sucursal = "";
            obj.pdfUseCustomColor = "";
            obj.pdfMainColor = "";
            obj.pdfSecundaryColor = "";
            obj.pdfUseCustomLogo = "";
            obj.pdfLogoURL = "";
            obj.direccion = new braladorRecepcionDireccion();
            obj.direccion.pais = "";
            obj.direccion.estado = "";
            obj.direccion.cp = "";
            obj.direccion.calle = "";
            obj.direccion.colonia = "";
            obj.direccion.ciudad = "";

            lista = new List<braladorRecepcionCampo>();
        }

        public void setOwner(string value)
        {
            obj.owner = value;
        }

        public void setPdfImpl(string value)
        {
            obj.pdfImpl = value;
        }

        public void setEmailImpl(string value)
        {
            obj.emailImpl = value;
        }

        public void setInfoMail(string mailTo, string cpp, string asunto, string cuerpo, bool incluirPdf)
        {
            obj.emailTo = mailTo;
            obj.incluirPdf = (incluirPdf) ? "Si" : "No";
            obj.cpp = cpp;
            obj.asunto = asunto;
            obj.cuerpo = cuerpo;
        }

        public void setEtiqueta(string value)
        {
            obj.etiqueta = value;
        }

        public void setSucursal(string value)
        {
            obj.sucursal = value;
        }

        public void setPdfCustomValues(bool useCustomColor, string mainColor, string secundaryColor, bool useCustomLogo, string logoUrl)
        {
            obj.pdfUseCustomColor = (useCustomColor) ? "Si" : "No";
            obj.pdfMainColor = mainColor;
            obj.pdfSecundaryColor = secundaryColor;
            obj.pdfUseCustomLogo = (useCustomLogo) ? "Si" : "No";
            obj.pdfLogoURL = logoUrl;
        }

        public void addCampoAdicional(string name, string value)
        {
            lista.Add(new braladorRecepcionCampo()
            {
                name = name,
                Value = value
            });
        }

        public void setDireccion(string pais, string estado, string cp, string calle, string colonia, string ciudad)
        {
            obj.direccion = new braladorRecepcionDireccion()
            {
                pais = pais,
                estado = estado,
                calle = calle,
                colonia = colonia,
                cp = cp,
                ciudad = ciudad
            };
        }

        public XmlElement generaXml()
        {
            obj.camposAdicionales = lista.ToArray();
            try
            {
                MemoryStream ms = new MemoryStream();
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                XmlTextWriter xt = new XmlTextWriter(ms, Encoding.UTF8);
                xt.Formatting = Formatting.Indented;
                xt.Indentation = 4;
                XmlSerializer serializer = new XmlSerializer(typeof(braladorRecepcion));
                serializer.Serialize(xt, obj, ns);
                StreamReader streamReader = new StreamReader(ms);
                ms.Seek(0, SeekOrigin.Begin);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(streamReader.ReadToEnd());
                xt.Close();
                return doc.DocumentElement;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [Serializable]
    public sealed class braladorRecepcion
    {
        private string ownerField;

        private string emailToField;

        private string incluirPdfField;

        private string pdfImplField;

        private string emailImplField;

        private string cppField;

        private string asuntoField;

        private string cuerpoField;

        private string etiquetaField;

        private string sucursalField;

        private string pdfUseCustomColorField;

        private string pdfMainColorField;

        private string pdfSecundaryColorField;

        private string pdfUseCustomLogoField;

        private string pdfLogoURLField;

        private braladorRecepcionCampo[] camposAdicionalesField;

        private braladorRecepcionDireccion direccionField;

        private decimal versionField;

        public string owner
        {
            get
            {
                return this.ownerField;
            }
            set
            {
                this.ownerField = value;
            }
        }

        public string emailTo
        {
            get
            {
                return this.emailToField;
            }
            set
            {
                this.emailToField = value;
            }
        }

        public string incluirPdf
        {
            get
            {
                return this.incluirPdfField;
            }
            set
            {
                this.incluirPdfField = value;
            }
        }

        public string pdfImpl
        {
            get
            {
                return this.pdfImplField;
            }
            set
            {
                this.pdfImplField = value;
            }
        }

        public string emailImpl
        {
            get
            {
                return this.emailImplField;
            }
            set
            {
                this.emailImplField = value;
            }
        }

        public string cpp
        {
            get
            {
                return this.cppField;
            }
            set
            {
                this.cppField = value;
            }
        }

        public string asunto
        {
            get
            {
                return this.asuntoField;
            }
            set
            {
                this.asuntoField = value;
            }
        }

        public string cuerpo
        {
            get
            {
                return this.cuerpoField;
            }
            set
            {
                this.cuerpoField = value;
            }
        }

        public string etiqueta
        {
            get
            {
                return this.etiquetaField;
            }
            set
            {
                this.etiquetaField = value;
            }
        }

        public string sucursal
        {
            get
            {
                return this.sucursalField;
            }
            set
            {
                this.sucursalField = value;
            }
        }

        public string pdfUseCustomColor
        {
            get
            {
                return this.pdfUseCustomColorField;
            }
            set
            {
                this.pdfUseCustomColorField = value;
            }
        }

        public string pdfMainColor
        {
            get
            {
                return this.pdfMainColorField;
            }
            set
            {
                this.pdfMainColorField = value;
            }
        }

        public string pdfSecundaryColor
        {
            get
            {
                return this.pdfSecundaryColorField;
            }
            set
            {
                this.pdfSecundaryColorField = value;
            }
        }

        public string pdfUseCustomLogo
        {
            get
            {
                return this.pdfUseCustomLogoField;
            }
            set
            {
                this.pdfUseCustomLogoField = value;
            }
        }

        public string pdfLogoURL
        {
            get
            {
                return this.pdfLogoURLField;
            }
            set
            {
                this.pdfLogoURLField = value;
            }
        }

        [XmlArrayItem("campo", IsNullable = false)]
        public braladorRecepcionCampo[] camposAdicionales
        {
            get
            {
                return this.camposAdicionalesField;
            }
            set
            {
                this.camposAdicionalesField = value;
            }
        }

        public braladorRecepcionDireccion direccion
        {
            get
            {
                return this.direccionField;
            }
            set
            {
                this.direccionField = value;
            }
        }

        [XmlAttribute]
        public decimal version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    [GeneratedCode("xsd", "4.0.30319.17929")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public sealed class braladorRecepcionCampo
    {
        private string nameField;

        private string valueField;

        [XmlAttribute]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlText]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }

    [GeneratedCode("xsd", "4.0.30319.17929")]
    [Serializable]
    [DebuggerStepThrough]
    [XmlType(AnonymousType = true)]
    [DesignerCategory("code")]
    public sealed class braladorRecepcionDireccion
    {
        private string paisField;

        private string estadoField;

        private string cpField;

        private string calleField;

        private string coloniaField;

        private string ciudadField;

        public string pais
        {
            get
            {
                return this.paisField;
            }
            set
            {
                this.paisField = value;
            }
        }

        public string estado
        {
            get
            {
                return this.estadoField;
            }
            set
            {
                this.estadoField = value;
            }
        }

        public string cp
        {
            get
            {
                return this.cpField;
            }
            set
            {
                this.cpField = value;
            }
        }

        public string calle
        {
            get
            {
                return this.calleField;
            }
            set
            {
                this.calleField = value;
            }
        }

        public string colonia
        {
            get
            {
                return this.coloniaField;
            }
            set
            {
                this.coloniaField = value;
            }
        }

        public string ciudad
        {
            get
            {
                return this.ciudadField;
            }
            set
            {
                this.ciudadField = value;
            }
        }
    }
}
