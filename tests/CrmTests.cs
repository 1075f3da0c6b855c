using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using crm;
using gs;
using gs.data;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace tests {
    // runs beforeInit first, while SGNCRMManager.instance() is not inited yet
    public class BeforeInitFirst : ITestCaseOrderer {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase {
            return testCases.OrderBy(t => t.TestMethod.Method.Name != nameof(CrmTests.beforeInit_warnsAndDoesNothing)).ThenBy(t => t.TestMethod.Method.Name);
        }
    }

    [TestCaseOrderer("tests.BeforeInitFirst", "Tests")]
    public class CrmTests {
        private readonly SGNCRMManager crm = SGNCRMManager.instance();

        // inits against the promo service answering these campaigns (through the proxy port given), playing frames
        // until InitSuccess or InitFailure, which it returns
        private string init(string campaigns, string platform = "ios", bool staging = false, int port = 0) {
            Host.service.Campaigns = JSON.Parse<object>(campaigns);
            Host.useProxy(port == 0 ? Host.service.Port : port);
            string raised = null;
            EventHandler success = delegate { raised = "InitSuccess"; };
            EventHandler failure = delegate { raised = "InitFailure"; };
            crm.InitSuccess += success;
            crm.InitFailure += failure;
            crm.init("game", "user", platform, "1.2", staging, 1);
            Engine.Frames(() => raised != null, 5);
            crm.InitSuccess -= success;
            crm.InitFailure -= failure;
            Host.useProxy(Host.service.Port);
            return raised;
        }

        private string next(string trigger) {
            IDictionary<string, object> e = crm.checkForEvent(trigger);
            return e == null ? null : Data.Get<string>(e, "_id");
        }

        private static string lastRequest() {
            stubs.PromoService.Request request = Host.service.Requests.Last();
            return request.Method + " " + request.Url + " " + request.Body;
        }

        private static IDictionary<string, object> lastTracked(string eventId) {
            return GS.Api.Analytics.Tracked.Last(t => t.eventId == eventId).prms;
        }

        private static string time(int fromNow) {
            return (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + fromNow).ToString();
        }

        [Fact]
        public void beforeInit_warnsAndDoesNothing() {
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            Assert.Null(crm.checkForEvent("t0"));
            crm.markEventCompletion(JSON.Parse<IDictionary<string, object>>("{'_id': 'a0', 'type': 'sale'}"));
            Console.SetOut(stdout);
            Assert.Contains("must be inited before checking", console.ToString());
            Assert.Contains("must be inited before marking", console.ToString());
            Assert.DoesNotContain(GS.Api.Analytics.Tracked, t => (string)t.prms["campaign_id"] == "a0");
        }

        [Fact]
        public void init_loadsTheListForSizePlatformAndStaging() {
            Screen.SetResolution(1280, 720, false);
            Assert.Equal("InitSuccess", init("{'t1': [{'_id': 'a1'}]}"));
            Screen.SetResolution(1024, 768, false);
            Assert.Matches(@"^GET http://promo-service\.example/crm/game/user/check\?ts=\d+&v=1\.2&size=2x $", lastRequest());
            Assert.Contains("SGNPLATFORM=ios", Host.service.Requests.Last().UserAgent);
            Assert.Equal("a1", next("t1"));

            Assert.Equal("InitSuccess", init("{'t1': [{'_id': 'b1'}]}", staging: true));
            Assert.StartsWith("GET http://promo-staging.example:82/crm/game/user/check?", lastRequest());
            Assert.Equal("b1", next("t1"));
        }

        [Fact]
        public void initFailure_whenUnreachableOrTooSlow() {
            TcpListener listener = Host.silentListener();
            int port = Host.port(listener);
            Assert.Equal("InitFailure", init("{}", "facebook", port: port));
            // an answer after the timeout is not taken
            bool late = false;
            EventHandler success = delegate { late = true; };
            crm.InitSuccess += success;
            using (TcpClient client = listener.AcceptTcpClient()) {
                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\n{}"));
                Assert.False(Engine.Frames(() => late, 1));
            }
            crm.InitSuccess -= success;
            listener.Stop();
            Assert.Equal("InitFailure", init("{}", "facebook", port: port));
            Assert.Equal("InitFailure", init("{}", port: port));
        }

        [Fact]
        public void webPlayer_loadsAndPostsThroughCRMEventLoader() {
            Assert.Equal("InitSuccess", init("{'t2': [{'_id': 'a2', 'actionId': 2}]}", "facebook"));
            Assert.EndsWith("&size=1x&platform=facebook ", lastRequest());
            Assert.NotNull(GameObject.Find("CRMEventLoader").GetComponent<CRMEventLoader>());
            IDictionary<string, object> e = crm.checkForEvent("t2");
            crm.markEventShown(e);
            crm.markEventCompletion(e);
            Assert.True(Engine.Frames(() => Host.service.Requests.Count(r => r.Body == "id=a2" || r.Body == "actionId=2") == 2, 5));
        }

        [Fact]
        public void checkForEvent_byPriority_andTimesPerSessionBringsOneBack() {
            init("{'t3': [{'_id': 'a3', 'timesPerSession': 2}, {'_id': 'b3'}], 'u3': []}");
            Assert.Equal(new[] { "a3", "b3", "a3", null }, new[] { next("t3"), next("t3"), next("t3"), next("t3") });
            Assert.Null(next("u3"));
            Assert.Null(next("none"));
        }

        [Fact]
        public void checkForEvent_skipsOutsideTimesAndInCooldown() {
            init("{'t6': [{'_id': 'future', 'startTime': " + time(3600) + "}, {'_id': 'past', 'endTime': " + time(-3600) + "},"
                + " {'_id': 'open', 'startTime': " + time(-60) + ", 'endTime': " + time(3600) + ", 'timesPerSession': 2, 'cooldown': 3600},"
                + " {'_id': 'later'}]}");
            Assert.Equal(new[] { "open", "later", null }, new[] { next("t6"), next("t6"), next("t6") });
        }

        [Fact]
        public void markEventShown_tracksPostsAndCountsToMaxTimesShown() {
            init("{'t4': [{'_id': 'a4', 'type': 'sale', 'maxTimesShown': 1, 'timesPerSession': -1}, {'_id': 'b4', 'maxTimesShown': 2}]}");
            IDictionary<string, object> e = crm.checkForEvent("t4");
            crm.markEventShown(e);
            Assert.Equal("{\"campaign_id\":\"a4\",\"promo_type\":\"sale\",\"trigger_type\":\"t4\"}", JSON.Stringify(lastTracked("APP_PROMO_SHOWED")));
            Assert.Equal("POST http://promo-service.example/crm/game/user/seen id=a4", lastRequest());
            Assert.Equal("b4", next("t4"));

            // a new session counts what the service's __seen__ says
            init("{'t4': [{'_id': 'a4', 'maxTimesShown': 1}, {'_id': 'b4', 'maxTimesShown': 2}]}");
            Assert.Equal("b4", next("t4"));
        }

        [Fact]
        public void markEventCompletion_tracksPostsAndTakesItOutOfEveryList() {
            init("{'t5': [{'_id': 'a5', 'type': 'sale', 'actionId': 5, 'timesPerSession': 3, 'data': {'package': 'sku5'}}, {'_id': 'b5'}],"
                + " 'u5': [{'_id': 'c5', 'actionId': 5}, {'_id': 'd5'}]}");
            IDictionary<string, object> e = crm.checkForEvent("t5");
            crm.markEventCompletion(e);
            Assert.Equal("sku5", lastTracked("APP_PROMO_ACCEPTED")["product_sku"]);
            Assert.Equal("POST http://promo-service.example/crm/game/user/mark actionId=5", lastRequest());
            Assert.Equal(new[] { "b5", null, "d5" }, new[] { next("t5"), next("t5"), next("u5") });

            crm.markEventCompletion(JSON.Parse<IDictionary<string, object>>("{'_id': 'e5', 'type': 'sale_bundle', 'data': {'name': 'starter', 'variation_id': 'v2'}}"));
            Assert.Equal("starter:v2", lastTracked("APP_PROMO_ACCEPTED")["item_id"]);
        }
    }
}
