using System;
using System.Net;
using System.Net.Sockets;
using stubs;
using UnityEngine;
using Xunit;

// the engine stand-in and the CRM instance are one for the process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests {
    // The host's part, as the example does it: the screen, the promo service stand-in and the proxy that leads to it.
    public static class Host {
        public static readonly PromoService service = start();

        private static PromoService start() {
            Screen.SetResolution(1024, 768, false);
            PromoService promoService = new PromoService(null, AppContext.BaseDirectory);
            useProxy(promoService.Port);
            return promoService;
        }

        public static void useProxy(int port) {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        // a loopback listener that accepts and never answers; stopped, a port where nothing listens
        public static TcpListener silentListener() {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        public static int port(TcpListener listener) {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }
    }
}
