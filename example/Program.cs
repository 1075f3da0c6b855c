// The example: the host's part of a game (it plays Unity's frame loop and makes the game's calls), running the
// scripts against the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using crm;
using gs;
using gs.data;
using stubs;
using UnityEngine;

namespace example {
    public class Program {
        private static PromoService _service;
        private static int _printed;

        public static void Main() {
            Screen.SetResolution(1024, 768, false);
            _service = new PromoService(JSON.Parse<object>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "campaigns.json"))), AppContext.BaseDirectory);
            useProxy(_service.Port);
            crmJobs();
        }

        // the scripts' fixed hosts reach the promo service stand-in on this machine through the proxy
        private static void useProxy(int port) {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        private static void crmJobs() {
            SGNCRMManager crm = SGNCRMManager.instance();
            string state = "waiting";
            crm.InitSuccess += delegate(object sender, EventArgs args) { state = "InitSuccess"; };
            crm.InitFailure += delegate(object sender, EventArgs args) { state = "InitFailure"; };

            Console.WriteLine("== C3 before init");
            Console.WriteLine("checkForEvent(level_up) -> " + id(crm.checkForEvent("level_up")));

            Console.WriteLine("== C1 init(game1, player1, ios, 1.0)");
            crm.init("game1", "player1", "ios", "1.0");
            Console.WriteLine(state);
            printRequests();

            Console.WriteLine("== C3 checkForEvent(level_up)");
            IDictionary<string, object> e = crm.checkForEvent("level_up");
            Console.WriteLine("-> " + id(e));
            Console.WriteLine("== C4 markEventShown(" + id(e) + ")");
            crm.markEventShown(e);
            printRequests();
            Console.WriteLine("== C5 markEventCompletion(" + id(e) + ")");
            crm.markEventCompletion(e);
            printRequests();
            Console.WriteLine("== C3 again: checkForEvent(level_up) -> " + id(crm.checkForEvent("level_up")));
            Console.WriteLine("checkForEvent(store_open) -> " + id(crm.checkForEvent("store_open")));
            Console.WriteLine("checkForEvent(store_open) -> " + id(crm.checkForEvent("store_open")));

            Console.WriteLine("== C2 init(game1, player1, facebook) through CRMEventLoader");
            state = "waiting";
            crm.init("game1", "player1", "facebook");
            Engine.Frames(() => state != "waiting", 5);
            Console.WriteLine(state);
            printRequests();
            e = crm.checkForEvent("level_up");
            Console.WriteLine("checkForEvent(level_up) -> " + id(e));
            crm.markEventShown(e);
            crm.markEventCompletion(e);
            Engine.Frames(() => _service.Requests.Count == _printed + 2, 5);
            printRequests();

            Console.WriteLine("== C1 init against a port where nothing listens");
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            useProxy(((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            state = "waiting";
            crm.init("game1", "player1", "ios", "1.0");
            Console.WriteLine(state);
            useProxy(_service.Port);
        }

        private static string id(IDictionary<string, object> e) {
            return e == null ? "null" : Data.Get<string>(e, "_id");
        }

        private static void printRequests() {
            foreach (PromoService.Request request in _service.Requests.Skip(_printed)) {
                Console.WriteLine("service got: " + request.Method + " " + request.Url + " User-Agent: '" + request.UserAgent + "' " + request.Body);
                _printed++;
            }
        }
    }
}
