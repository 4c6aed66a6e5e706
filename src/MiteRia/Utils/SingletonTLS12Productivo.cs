/*
 * Turns on TLS 1.2 for the whole process once, by lazily creating a single instance whose
 * constructor adds the flag to ServicePointManager.
 */
using System;
using System.Net;
using System.Security.Authentication;

namespace MiteRia.Utils
{
    class SingletonTLS12Productivo
    {
        const System.Security.Authentication.SslProtocols _Tls12 = System.Security.Authentication.SslProtocols.Tls12;
        const System.Net.SecurityProtocolType Tls12 = System.Net.SecurityProtocolType.Tls12;

        private static SingletonTLS12Productivo _instance = null;
        private static readonly object _lock = new object();

        private SingletonTLS12Productivo()
        {
            try
            {
                // Adds TLS 1.2 with a bitwise OR so protocols already enabled stay enabled; any
                // exception is swallowed.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Regesa la instacncia creada de esta clase, para encablezar el uso de SSL
        /// </summary>
        /// <returns></returns>
        public static SingletonTLS12Productivo GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads from both constructing it.
            if (_instance == null)
                lock (_lock)
                    if (_instance == null)
                    {
                        _instance = new SingletonTLS12Productivo();
                    }

            return _instance;
        }
    }
}
