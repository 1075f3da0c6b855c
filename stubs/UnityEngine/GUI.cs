// Stand-in for Unity's immediate mode GUI, which is not rebuilt here: nothing is rendered; GUI.draws lists what a
// frame drew, with its rect on the screen, and GUI.click is a click the host sets for the next frame's buttons.
using System.Collections.Generic;

namespace UnityEngine {
    public static class GUI {
        public delegate void WindowFunction(int id);

        public class Draw {
            public string what;
            public Rect rect;
            public string name;
            public GUIStyle style;

            public override string ToString() {
                string text = what + " " + rect + " '" + name + "'";
                return what == "label" ? text + " " + style.normal.textColor + " " + style.alignment : text;
            }
        }

        // stand-in only: this frame's draws, and a click in screen coordinates
        public static readonly List<Draw> draws = new List<Draw>();
        public static (float x, float y)? click;
        public static GUISkin skin = new GUISkin();
        private static Rect _origin;

        // calls func at once, with the window's rect as the origin of what it draws
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) {
            _origin = clientRect;
            func(id);
            _origin = new Rect();
            return clientRect;
        }

        public static void DrawTexture(Rect position, Texture image) {
            draw("texture", position, image.name, null);
        }

        public static void Label(Rect position, string text, GUIStyle style) {
            draw("label", position, text, style);
        }

        // true once, when the click falls in the button
        public static bool Button(Rect position, string text, GUIStyle style) {
            Rect r = draw("button", position, style.normal.background?.name, style);
            bool hit = click.HasValue && click.Value.x >= r.x && click.Value.x < r.x + r.width && click.Value.y >= r.y && click.Value.y < r.y + r.height;
            if (hit) {
                click = null;
            }
            return hit;
        }

        private static Rect draw(string what, Rect position, string name, GUIStyle style) {
            Rect onScreen = new Rect(position.x + _origin.x, position.y + _origin.y, position.width, position.height);
            draws.Add(new Draw { what = what, rect = onScreen, name = name, style = style == null ? null : new GUIStyle(style) });
            return onScreen;
        }
    }

    public class GUISkin {
        private readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>();

        // the skin's own style of that name, one for all that draw with it, as in Unity
        public GUIStyle GetStyle(string styleName) {
            if (!_styles.ContainsKey(styleName)) {
                _styles[styleName] = new GUIStyle();
            }
            return _styles[styleName];
        }
    }

    public class GUIStyleState {
        public Texture2D background;
        public Color textColor;

        internal GUIStyleState copy() {
            return (GUIStyleState)MemberwiseClone();
        }
    }

    public class GUIStyle {
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyleState hover = new GUIStyleState();
        public GUIStyleState active = new GUIStyleState();
        public Font font;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public int fontSize;

        public static GUIStyle none { get { return new GUIStyle(); } }

        public GUIStyle() {}

        public GUIStyle(GUIStyle other) {
            normal = other.normal.copy();
            hover = other.hover.copy();
            active = other.active.copy();
            font = other.font;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            fontSize = other.fontSize;
        }
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public override string ToString() {
            return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
        }
    }

    public struct Color {
        public float r, g, b, a;

        public static Color black { get { return new Color(0F, 0F, 0F); } }

        public Color(float r, float g, float b, float a = 1F) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() {
            return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
        }
    }

    public class Texture : Object {
        public int width;
        public int height;
    }

    public class Texture2D : Texture {
        public TextureFormat format;
        public bool mipmap;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width;
            this.height = height;
            this.format = format;
            this.mipmap = mipmap;
        }

        // no pixels are kept: nothing is rendered here
        public void SetPixel(int x, int y, Color color) {}

        public void Apply() {}
    }

    public class Font : Object {}

    public enum TextureFormat { ARGB32 }

    public enum FontStyle { Normal, Bold }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
}
