using System;
using System.ServiceModel;
using IEX.Utilities;
using Ralnoren.Common.Utilities;
using Ralnoren.VideoExtractor.WCFLibrary;

namespace Ralnoren.VideoExtractor.Host
{
    /// <summary>
    /// Console host of DuplexVEService: reads Ralnoren.ini and serves the endpoint of App.config until Enter is pressed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Blocks until Enter is pressed, then closes the host.
        /// </summary>
        public static void Main()
        {
            ServiceHost host = Start();
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();
            host.Close();
            Tracer.Write(Tracer.TraceLevel.Info, "DuplexVEService host closed.", "Ralnoren");
        }

        /// <summary>
        /// Reads the settings and opens the DuplexVEService host.
        /// </summary>
        /// <returns>The opened host</returns>
        public static ServiceHost Start()
        {
            // The settings are read before the host opens and starts taking calls.
            Config.Init();
            // With only the service type given, the endpoints and bindings come from the
            // application configuration.
            ServiceHost host = new ServiceHost(typeof(DuplexVEService));
            host.Open();
            // Logs each configured address so it is visible where the service listens.
            foreach (var endpoint in host.Description.Endpoints)
            {
                Tracer.Write(Tracer.TraceLevel.Info, "DuplexVEService listens on " + endpoint.Address, "Ralnoren");
            }
            return host;
        }
    }
}
