/*
 * Holds three plain strings, Prefijo, UrlNS and SchemaLocation, set through the constructor or the
 * properties; the parameterless constructor also changes the calling thread's culture.
 */
namespace MiteRia.Utils
{
    public sealed class namespaces
    {
        private string prefijo;
        
        private string urlNS;
        
        private string schemaLocation;
        
        public namespaces()
        {
            // Side effect on the whole thread: later number and date formatting on it uses en-US,
            // ignoring user overrides because of the false argument.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
        }
        
        /// <summary>
        /// Unlike the parameterless constructor, this one leaves the thread culture unchanged.
        /// </summary>
        public namespaces(string prefijo, string urlNS, string schemaLoc)
        {
            this.Prefijo = prefijo;
            this.UrlNS = urlNS;
            this.schemaLocation = schemaLoc;
        }
        
        public string SchemaLocation
        {
            get
            {
                return this.schemaLocation;
            }
            set
            {
                this.schemaLocation = value;
            }
        }
        
        public string UrlNS
        {
            get
            {
                return this.urlNS;
            }
            set
            {
                this.urlNS = value;
            }
        }
        
        public string Prefijo
        {
            get
            {
                return this.prefijo;
            }
            set
            {
                this.prefijo = value;
            }
        }
    }
}
