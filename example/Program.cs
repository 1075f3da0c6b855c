// The example: the host's part of a game (it plays Unity's frame loop and makes the game's calls), running the
// scripts against the stand-ins in stubs/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using crm;
using popupmanager;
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
            popupJobs();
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

            Console.WriteLine("== before init");
            Console.WriteLine("checkForEvent(level_up) -> " + id(crm.checkForEvent("level_up")));

            Console.WriteLine("== init(game1, player1, ios, 1.0)");
            crm.init("game1", "player1", "ios", "1.0");
            Console.WriteLine(state);
            printRequests();

            Console.WriteLine("== checkForEvent(level_up)");
            IDictionary<string, object> e = crm.checkForEvent("level_up");
            Console.WriteLine("-> " + id(e));
            Console.WriteLine("== markEventShown(" + id(e) + ")");
            crm.markEventShown(e);
            printRequests();
            Console.WriteLine("== markEventCompletion(" + id(e) + ")");
            crm.markEventCompletion(e);
            printRequests();
            Console.WriteLine("== checkForEvent(level_up) again -> " + id(crm.checkForEvent("level_up")));
            Console.WriteLine("checkForEvent(store_open) -> " + id(crm.checkForEvent("store_open")));
            Console.WriteLine("checkForEvent(store_open) -> " + id(crm.checkForEvent("store_open")));

            Console.WriteLine("== init(game1, player1, facebook) through CRMEventLoader");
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

            Console.WriteLine("== init against a port where nothing listens");
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            useProxy(((IPEndPoint)closed.LocalEndpoint).Port);
            closed.Stop();
            state = "waiting";
            crm.init("game1", "player1", "ios", "1.0");
            Console.WriteLine(state);
            useProxy(_service.Port);
        }

        private static void popupJobs() {
            IDictionary<string, object> layouts = JSON.Parse<IDictionary<string, object>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "popups.json")));
            Popup popup = null;
            bool timerComplete = false;
            bool failed = false;
            Console.WriteLine("== render(offer), 1600x900, on a 1024x768 screen");
            PopupManager.render(Data.Get<IDictionary<string, object>>(layouts, "offer"), delegate(Popup p) {
                popup = p;
                p.OnButtonClick += delegate(object sender, EventArgs args) { Console.WriteLine("OnButtonClick: ButtonId " + ((ButtonClickArgs)args).ButtonId); };
                p.OnTimerComplete += delegate { timerComplete = true; };
            }, delegate { failed = true; });
            Engine.Frames(() => popup != null, 5);
            printFrame(popup);

            Console.WriteLine("== a click on the button");
            GUI.Draw button = GUI.draws.Find(d => d.what == "button");
            GUI.click = (button.rect.x + 10, button.rect.y + 10);
            Engine.Frame();

            Console.WriteLine("== the timer counts down");
            DateTime start = DateTime.UtcNow;
            string label = null;
            Engine.Frames(delegate {
                if (GUI.draws.Count > 0 && GUI.draws.Last().name != label) {
                    label = GUI.draws.Last().name;
                    Console.WriteLine((DateTime.UtcNow - start).TotalSeconds.ToString("0.0") + "s " + label);
                }
                return timerComplete;
            }, 6);
            Console.WriteLine((DateTime.UtcNow - start).TotalSeconds.ToString("0.0") + "s OnTimerComplete");

            Console.WriteLine("== X = 0, Y = 0");
            popup.X = 0;
            popup.Y = 0;
            printFrame(popup);
            Console.WriteLine("== scaleToScreen(0.5)");
            popup.scaleToScreen(0.5F);
            printFrame(popup);
            popup.Hide();
            Engine.Frame();
            Console.WriteLine("Hide(): " + GUI.draws.Count + " draws");
            popup.Show();
            Engine.Frame();
            Console.WriteLine("Show(): " + GUI.draws.Count + " draws");
            popup.destroy();

            Console.WriteLine("== render(broken), whose image is missing");
            PopupManager.render(Data.Get<IDictionary<string, object>>(layouts, "broken"), delegate { Console.WriteLine("callback"); }, delegate { failed = true; });
            Engine.Frames(() => failed, 5);
            Console.WriteLine("failCallback: " + failed + "; popupGameObject " + (GameObject.Find("popupGameObject") == null ? "gone" : "still there"));
        }

        private static void printFrame(Popup popup) {
            Console.WriteLine("X " + popup.X + ", Y " + popup.Y + ", Width " + popup.Width + ", Height " + popup.Height + ", Scale " + popup.Scale);
            Engine.Frame();
            GUI.draws.ForEach(Console.WriteLine);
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
