// Stand-in for the Unity engine, which is not rebuilt here: Object, GameObject, MonoBehaviour, Debug, Screen and
// Resources with only the members the scripts call, and Engine, with which the host (the example, the tests) plays frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        // Destroys at once, not at the frame's end; a destroyed behaviour runs no more coroutines, invokes or OnGUI.
        public static void Destroy(Object obj) {
            obj.destroyed = true;
            if (obj is GameObject gameObject) {
                GameObject.live.Remove(gameObject);
                gameObject.components.ForEach(c => c.destroyed = true);
            } else if (obj is MonoBehaviour behaviour) {
                behaviour.gameObject.components.Remove(behaviour);
            }
        }
    }

    public class GameObject : Object {
        // stand-in only: the GameObjects not destroyed, which the frames run
        public static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name) {
            this.name = name;
            live.Add(this);
        }

        public static GameObject Find(string name) {
            return live.Find(g => g.name == name);
        }

        // finds the MonoBehaviour class by its name in the loaded assemblies
        public MonoBehaviour AddComponent(string className) {
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(loadableTypes)
                .First(t => t.Name == className && t.IsSubclassOf(typeof(MonoBehaviour)));
            MonoBehaviour behaviour = (MonoBehaviour)Activator.CreateInstance(type);
            behaviour.name = name;
            behaviour.gameObject = this;
            components.Add(behaviour);
            return behaviour;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }

        private static IEnumerable<Type> loadableTypes(Assembly assembly) {
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException e) {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public class MonoBehaviour : Object {
        private class Invocation {
            public string method;
            public DateTime due;
            public float rate;
        }

        public GameObject gameObject;
        private readonly List<IEnumerator> _coroutines = new List<IEnumerator>();
        private readonly Dictionary<IEnumerator, string> _startedByName = new Dictionary<IEnumerator, string>();
        private readonly List<Invocation> _invokes = new List<Invocation>();

        // runs the coroutine at once up to its first yield, as Unity does
        public void StartCoroutine(IEnumerator routine) {
            _coroutines.Add(routine);
            step(routine);
        }

        // starts the iterator method of that name (with its one argument, if given), so StopCoroutine(methodName) can stop it
        public void StartCoroutine(string methodName, object value = null) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            IEnumerator routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            _startedByName[routine] = methodName;
            StartCoroutine(routine);
        }

        // stops the coroutines that StartCoroutine(methodName) started; as in Unity, not those started from an IEnumerator
        public void StopCoroutine(string methodName) {
            _coroutines.RemoveAll(c => _startedByName.GetValueOrDefault(c) == methodName);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate) {
            _invokes.Add(new Invocation { method = methodName, due = DateTime.UtcNow.AddSeconds(time), rate = repeatRate });
        }

        public void CancelInvoke(string methodName) {
            _invokes.RemoveAll(i => i.method == methodName);
        }

        // fires the due invokes, then resumes each coroutine whose yield is over: a WWW when done, anything else after a frame
        internal void frame() {
            IEnumerator[] coroutines = _coroutines.ToArray();
            foreach (Invocation invocation in _invokes.ToArray()) {
                if (!destroyed && _invokes.Contains(invocation) && DateTime.UtcNow >= invocation.due) {
                    invocation.due = invocation.due.AddSeconds(invocation.rate);
                    call(invocation.method);
                }
            }
            foreach (IEnumerator coroutine in coroutines) {
                if (!destroyed && _coroutines.Contains(coroutine) && !(coroutine.Current is WWW www && !www.isDone)) {
                    step(coroutine);
                }
            }
        }

        // calls a (private) method by its name; what it throws is logged and the frame goes on, as in Unity
        internal void call(string methodName) {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try {
                method?.Invoke(this, null);
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException);
            }
        }

        private void step(IEnumerator routine) {
            bool more = false;
            try {
                more = routine.MoveNext();
            } catch (Exception e) {
                Debug.LogError(e);
            }
            if (!more) {
                _coroutines.Remove(routine);
                _startedByName.Remove(routine);
            }
        }
    }

    // stand-in only: the host's side of Unity's frame loop
    public static class Engine {
        // plays one frame: invokes and coroutines, then each live behaviour's OnGUI, whose draws GUI.draws then holds
        public static void Frame() {
            GUI.draws.Clear();
            foreach (MonoBehaviour behaviour in behaviours()) {
                behaviour.frame();
            }
            foreach (MonoBehaviour behaviour in behaviours()) {
                if (!behaviour.destroyed) {
                    behaviour.call("OnGUI");
                }
            }
            GUI.click = null;
        }

        // plays frames, about 60 a second, until done() or the seconds are over; returns done()
        public static bool Frames(Func<bool> done, float seconds) {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && DateTime.UtcNow < end) {
                Frame();
                Thread.Sleep(16);
            }
            return done();
        }

        private static MonoBehaviour[] behaviours() {
            return GameObject.live.SelectMany(g => g.components).ToArray();
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message) {
            Console.WriteLine("warning: " + message);
        }

        public static void LogError(object message) {
            Console.WriteLine("error: " + message);
        }
    }

    public static class Screen {
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Resources {
        // there are no assets here
        public static Object Load(string path) {
            return null;
        }
    }
}
