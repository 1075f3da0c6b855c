// Stand-in for Unity's WWW and WWWForm: the request starts at once in the background through WebClient, so http and
// file URLs work and WebRequest.DefaultWebProxy applies. A texture is named after its URL; no image is decoded.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWW {
        private readonly string _url;
        private readonly Task<byte[]> _request;

        public WWW(string url) : this(url, null) {}

        public WWW(string url, WWWForm form) {
            _url = url;
            _request = Task.Run(() => {
                using (WebClient client = new WebClient()) {
                    return form == null ? client.DownloadData(url) : client.UploadValues(url, form.fields);
                }
            });
        }

        public bool isDone { get { return _request.IsCompleted; } }

        // null on success; the message on any failure, an HTTP error status included
        public string error { get { return _request.IsFaulted ? _request.Exception.InnerException.Message : null; } }

        public string text { get { return Encoding.UTF8.GetString(_request.Result); } }

        public Texture2D texture { get { return new Texture2D(0, 0, TextureFormat.ARGB32, false) { name = _url }; } }
    }

    public class WWWForm {
        internal readonly NameValueCollection fields = new NameValueCollection();

        public void AddField(string fieldName, string value) {
            fields.Add(fieldName, value);
        }
    }
}
