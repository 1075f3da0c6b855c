// A small working replacement of the gs SDK's JSON, handing on to Newtonsoft.Json: objects come back as
// Dictionary<string, object>, arrays as List<object>, whole numbers as int (long when too big), others as double,
// bool, string or null, since the scripts cast to these.
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace gs {
    public static class JSON {
        public static T Parse<T>(string json) {
            return (T)plain(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
        }

        public static string Stringify(object data) {
            return JsonConvert.SerializeObject(data);
        }

        private static object plain(JToken token) {
            switch (token.Type) {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => plain(p.Value));
                case JTokenType.Array:
                    return token.Select(plain).ToList();
                case JTokenType.Integer:
                    long number = (long)token;
                    return number == (int)number ? (object)(int)number : number;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
