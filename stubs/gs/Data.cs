// A small working replacement of the gs SDK's data helpers, written from the scripts' calls: dictionaries and lists
// as JSON gives them, reached by a dotted path ("shared.shadow.distance").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace gs.data {
    public static class Data {
        public static object Obj() {
            return new Dictionary<string, object>();
        }

        // a deep copy of dictionaries and lists
        public static object Clone(object data) {
            if (data is IDictionary<string, object> dict) {
                return dict.ToDictionary(p => p.Key, p => Clone(p.Value));
            }
            if (data is List<object> list) {
                return list.Select(Clone).ToList();
            }
            return data;
        }

        // true when the path leads to a value that Get<T> can return
        public static bool Has<T>(object data, string path) {
            return find(data, path, out T value);
        }

        public static T Get<T>(object data, string path) {
            if (!find(data, path, out T value)) {
                throw new KeyNotFoundException("no " + typeof(T).Name + " at " + path);
            }
            return value;
        }

        public static T Opt<T>(object data, string path, T fallback) {
            return find(data, path, out T value) ? value : fallback;
        }

        public static void Set<T>(object data, string path, T value) {
            parent(data, path, out string key)[key] = value;
        }

        public static void Del(object data, string path) {
            parent(data, path, out string key).Remove(key);
        }

        // the value as a T, converted where it can be: an int read as a string gives "3", "24" read as an int 24,
        // an int or bool read as the other
        private static bool find<T>(object data, string path, out T value) {
            value = default(T);
            object current = data;
            foreach (string key in path.Split('.')) {
                if (!(current is IDictionary<string, object> dict) || !dict.TryGetValue(key, out current)) {
                    return false;
                }
            }
            if (current is T found) {
                value = found;
                return true;
            }
            if (!(current is IConvertible) || !typeof(IConvertible).IsAssignableFrom(typeof(T))) {
                return false;
            }
            try {
                value = (T)Convert.ChangeType(current, typeof(T), CultureInfo.InvariantCulture);
                return true;
            } catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) {
                return false;
            }
        }

        private static IDictionary<string, object> parent(object data, string path, out string key) {
            int dot = path.LastIndexOf('.');
            key = path.Substring(dot + 1);
            return dot < 0 ? (IDictionary<string, object>)data : Get<IDictionary<string, object>>(data, path.Substring(0, dot));
        }
    }
}
