/*
 * Holds a stamp's values as plain strings with no parsing or validation; each of the nine
 * properties only reads or writes its backing field, so callers either pass every value to the
 * full constructor or set them one by one after the parameterless one.
 */
using System;
using System.Globalization;
using System.Threading;

namespace MiteRia.Timbre11
{
	public sealed class TimbreBE
	{
		private string _uuid;
		private string _selloPac;
		private string _noCertificado;
		/// <summary>
		/// Kept exactly as given, so its format depends entirely on the caller.
		/// </summary>
		private string _fechaTimbre;
		private string _cadenaOriginalTimbre;
		private string _rfcProvCertif;
		private string _version;
		private string _leyenda;
		private string _selloCfd;
        
		/// <summary>
		/// Changes the culture of the whole calling thread, not just this object, so all later
		/// culture-sensitive formatting and parsing on that thread is affected; the full
		/// constructor does not do this.
		/// </summary>
		public TimbreBE()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo(App.Documents.StringResources.GetString(93), false);
		}

		public TimbreBE(string version, string uuid, string fecha, string rfcProvCertif, string leyenda, string selloCfd, string nocert, string selloSat, string cadena)
		{
			Version = version;
			_uuid = uuid;
			_fechaTimbre = fecha;
			RfcProvCertif = rfcProvCertif;
			Leyenda = leyenda;
			SelloCFD = selloCfd;
			_noCertificado = nocert;
			// The selloSat argument becomes the value exposed as SelloPAC.
			_selloPac = selloSat;
			_cadenaOriginalTimbre = cadena;
		}

		public string UUID
		{
			get
			{
				return _uuid;
			}
			set
			{
				_uuid = value;
			}
		}

		public string SelloPAC
		{
			get
			{
				return _selloPac;
			}
			set
			{
				_selloPac = value;
			}
		}

		public string NoCertificado
		{
			get
			{
				return _noCertificado;
			}
			set
			{
				_noCertificado = value;
			}
		}

		public string FechaTimbre
		{
			get
			{
				return _fechaTimbre;
			}
			set
			{
				_fechaTimbre = value;
			}
		}

		public string CadenaOriginalTimbre
		{
			get
			{
				return _cadenaOriginalTimbre;
			}
			set
			{
				_cadenaOriginalTimbre = value;
			}
		}

		public string RfcProvCertif
		{
			get
			{
				return _rfcProvCertif;
			}
			set
			{
				_rfcProvCertif = value;
			}
		}

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		public string Leyenda
		{
			get
			{
				return _leyenda;
			}
			set
			{
				_leyenda = value;
			}
		}

		public string SelloCFD
		{
			get
			{
				return _selloCfd;
			}
			set
			{
				_selloCfd = value;
			}
		}
	}
}
