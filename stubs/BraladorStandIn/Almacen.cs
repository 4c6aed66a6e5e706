// Memory of the BRALADOR stand-in (Program.cs): every stamp it made, for the life of the process.
using System;
using System.Collections.Generic;

namespace BraladorStandIn
{
    /// <summary>One stamp the stand-in made.</summary>
    public sealed class Timbrado
    {
        /// <summary>"CFDI" or "RETENCIONES": the contract that stamped it.</summary>
        public string Contrato;
        /// <summary>Lower-case hex SHA-256 of the UTF-8 original string of the document.</summary>
        public string Hash;
        public string Uuid;
        public string RfcEmisor;
        public DateTime Fecha;
        /// <summary>The tfd:TimbreFiscalDigital element, as text.</summary>
        public string Timbre;
        /// <summary>The zipped stamped document, as getCFDI answered it.</summary>
        public byte[] Respuesta;
        /// <summary>Cancelled through cancelaCFDI (changed under a lock on the Almacen).</summary>
        public bool Cancelado;
    }

    /// <summary>
    /// Stamps by contract and hash, by UUID and by global-invoice request id. Callers that read
    /// and then add (Servicio.Timbra) lock the Almacen; each method also locks on its own.
    /// </summary>
    public sealed class Almacen
    {
        readonly Dictionary<string, Timbrado> porHash = new Dictionary<string, Timbrado>();
        readonly Dictionary<string, Timbrado> porUuid = new Dictionary<string, Timbrado>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<long, Timbrado> porPeticion = new Dictionary<long, Timbrado>();
        long ultimaPeticion;

        public void Guarda(Timbrado t)
        {
            lock (this) { porHash[t.Contrato + " " + t.Hash] = t; porUuid[t.Uuid] = t; }
        }

        public Timbrado PorHash(string contrato, string hash)
        {
            lock (this) return porHash.TryGetValue(contrato + " " + hash, out Timbrado t) ? t : null;
        }

        public Timbrado PorUuid(string uuid)
        {
            lock (this) return uuid != null && porUuid.TryGetValue(uuid, out Timbrado t) ? t : null;
        }

        /// <summary>Files a global-invoice stamp under a new request id and returns the id.</summary>
        public long Deposita(Timbrado t)
        {
            lock (this) { porPeticion[++ultimaPeticion] = t; return ultimaPeticion; }
        }

        public Timbrado PorPeticion(long id)
        {
            lock (this) return porPeticion.TryGetValue(id, out Timbrado t) ? t : null;
        }
    }
}
