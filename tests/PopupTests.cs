using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using gs;
using popupmanager;
using UnityEngine;
using Xunit;

namespace tests {
    public class PopupTests : IDisposable {
        private const string offer = "{'width': 1600, 'height': 900, 'bgImg': 'IMG/bg.png', 'assets': ["
            + "{'type': 'image', 'url': 'IMG/gems.png', 'x': 100, 'y': 100, 'width': 200, 'height': 200},"
            + "{'type': 'button', 'id': 'buy', 'url': 'IMG/buy.png', 'hitUrl': 'IMG/buy_hit.png', 'x': 500, 'y': 500, 'width': 400, 'height': 100},"
            + "{'type': 'timer', 'time': 1, 'x': 0, 'y': 0, 'width': 100, 'height': 50}]}";
        private Popup popup;
        private bool failed;

        // renders the layout (IMG/ served by the promo service stand-in), playing frames until callback or failCallback
        private void render(string layout, float timeout = 3F) {
            string images = "http://127.0.0.1:" + Host.service.Port + "/images/";
            PopupManager.render(JSON.Parse<IDictionary<string, object>>(layout.Replace("IMG/", images)), delegate(Popup p) { popup = p; }, delegate { failed = true; }, timeout);
            Engine.Frames(() => popup != null || failed, 5);
        }

        public void Dispose() {
            popup?.destroy();
        }

        [Fact]
        public void render_loadsScalesDownCentresAndDraws() {
            render(offer);
            Assert.Equal(new[] { 33, 115, 959, 539 }, new[] { popup.X, popup.Y, popup.Width, popup.Height });
            Engine.Frame();
            Assert.Equal(new[] { "texture bg.png", "texture gems.png", "button buy.png", "label 00:00:01" }, GUI.draws.Select(d => d.what + " " + d.name.Split('/').Last()));
            Assert.Equal(new Rect(33, 115, 959, 539), GUI.draws[0].rect);
            Assert.EndsWith("/buy_hit.png", GUI.draws[2].style.active.background.name);
        }

        [Fact]
        public void text_drawsItsFormatShadowAndOutline() {
            render("{'width': 400, 'height': 300, 'assets': ["
                + "{'type': 'text', 'text': 'Hi', 'x': 10, 'y': 20, 'width': 100, 'height': 30, 'format': {'color': 16711680, 'align': 'right', 'size': '24', 'bold': true}, 'shadow': {'distance': 2}},"
                + "{'type': 'timer', 'time': 5, 'x': 10, 'y': 60, 'width': 100, 'height': 30, 'shared': {'format': {'color': 65280, 'align': 'left'}, 'outline': {'color': 255}}},"
                + "{'type': 'text', 'text': 'Lo', 'x': 10, 'y': 100, 'width': 100, 'height': 30}]}");
            Engine.Frame();
            Assert.Equal("texture (x:312, y:234, width:400, height:300) ''", GUI.draws[0].ToString());
            Assert.Equal(new[] {
                "0 0 0 320 252 Hi", "1 0 0 322 254 Hi",
                "0 0 1 320.5 294 00:00:05", "0 0 1 323.5 294 00:00:05", "0 0 1 322 292.5 00:00:05", "0 0 1 322 295.5 00:00:05",
                "0 1 0 322 294 00:00:05", "0 0 0 322 334 Lo"
            }, GUI.draws.Skip(1).Select(d => string.Join(" ", d.style.normal.textColor.r, d.style.normal.textColor.g, d.style.normal.textColor.b, d.rect.x, d.rect.y, d.name)));
            Assert.Equal((TextAnchor.MiddleRight, 24, FontStyle.Bold), (GUI.draws[2].style.alignment, GUI.draws[2].style.fontSize, GUI.draws[2].style.fontStyle));
            Assert.Equal(TextAnchor.MiddleLeft, GUI.draws[7].style.alignment);
        }

        [Fact]
        public void click_reportsTheButtonId() {
            render(offer);
            string clicked = null;
            popup.OnButtonClick += delegate(object sender, EventArgs args) { clicked = ((ButtonClickArgs)args).ButtonId; };
            Engine.Frame();
            GUI.click = (GUI.draws[2].rect.x + 1, GUI.draws[2].rect.y + 1);
            Engine.Frame();
            Assert.Equal("buy", clicked);
        }

        [Fact]
        public void timer_countsDownAndCompletes() {
            render(offer);
            bool complete = false;
            popup.OnTimerComplete += delegate { complete = true; };
            DateTime start = DateTime.UtcNow;
            Assert.True(Engine.Frames(() => GUI.draws.Count == 4 && GUI.draws[3].name == "00:00:00", 2));
            Assert.InRange((DateTime.UtcNow - start).TotalSeconds, 0.9, 1.5);
            Assert.False(complete);
            Assert.True(Engine.Frames(() => complete, 2));
        }

        [Fact]
        public void missingOrSlowAsset_destroysThePopupAndCallsFailCallback() {
            render("{'width': 400, 'height': 300, 'bgImg': 'IMG/missing.png'}");
            Assert.True(failed);
            Assert.Null(GameObject.Find("popupGameObject"));

            TcpListener listener = Host.silentListener();
            failed = false;
            render("{'width': 400, 'height': 300, 'bgImg': 'http://127.0.0.1:" + Host.port(listener) + "/bg.png'}", 1F);
            listener.Stop();
            Assert.True(failed);
            Assert.Null(GameObject.Find("popupGameObject"));
            Assert.Null(popup);

            // destroy() while it loads stops the loading
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            GameObject loading = new GameObject("loading");
            Popup unloaded = loading.AddComponent("Popup") as Popup;
            unloaded.OnDestroy += delegate { };
            unloaded.init(JSON.Parse<IDictionary<string, object>>("{'width': 400, 'height': 300, 'bgImg': 'http://127.0.0.1:" + Host.service.Port + "/images/bg.png'}"), 3F, 0);
            unloaded.destroy();
            Engine.Frames(() => false, 0.5F);
            UnityEngine.Object.Destroy(loading);
            Console.SetOut(console);
            Assert.Equal("", log.ToString());
        }

        [Fact]
        public void place_movesScalesHidesAndShows() {
            render(offer);
            popup.X = 10;
            popup.Y = 20;
            popup.scaleToScreen(0.5F);
            Engine.Frame();
            Assert.Equal(new Rect(10, 20, popup.Width, popup.Height), GUI.draws[0].rect);
            Assert.InRange(popup.Width, 511, 512);
            popup.Hide();
            Engine.Frame();
            Assert.Empty(GUI.draws);
            popup.Show();
            Engine.Frame();
            Assert.Equal(4, GUI.draws.Count);
        }
    }
}
