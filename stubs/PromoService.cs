// Stand-in for the promo (CRM) service, a game's server that is not rebuilt here. It listens on 127.0.0.1 only; the
// host points WebRequest.DefaultWebProxy at it, so the scripts' requests to their fixed hosts reach it in absolute
// form, and it routes on the path alone: .../check answers the campaign list it was given with "__seen__", .../seen
// counts the posted id, .../mark is recorded, any other GET answers the file of that path under its folder, else 404.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using gs;
using gs.data;

namespace stubs {
    public class PromoService {
        public record Request(string Method, string Url, string UserAgent, string Body);

        public object Campaigns;
        public readonly ConcurrentQueue<Request> Requests = new ConcurrentQueue<Request>();
        public readonly int Port;
        private readonly string _folder;
        private readonly Dictionary<string, object> _seen = new Dictionary<string, object>();
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public PromoService(object campaigns, string folder) {
            Campaigns = campaigns;
            _folder = folder;
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(serve) { IsBackground = true }.Start();
        }

        private void serve() {
            while (true) {
                using (TcpClient client = _listener.AcceptTcpClient()) {
                    try {
                        answer(client.GetStream());
                    } catch (Exception e) {
                        Console.WriteLine("promo service: " + e.Message);
                    }
                }
            }
        }

        private void answer(NetworkStream stream) {
            StreamReader reader = new StreamReader(stream);
            string[] requestLine = reader.ReadLine().Split(' ');
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string line = reader.ReadLine(); line != ""; line = reader.ReadLine()) {
                headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            char[] body = new char[int.Parse(headers.GetValueOrDefault("Content-Length", "0"))];
            reader.ReadBlock(body, 0, body.Length);
            Uri url = new Uri(new Uri("http://127.0.0.1/"), requestLine[1]);
            Requests.Enqueue(new Request(requestLine[0], url.ToString(), headers.GetValueOrDefault("User-Agent"), new string(body)));

            string path = url.AbsolutePath;
            string file = Path.Combine(_folder, path.TrimStart('/'));
            byte[] content = new byte[0];
            string status = "200 OK";
            if (path.EndsWith("/check")) {
                IDictionary<string, object> list = (IDictionary<string, object>)Data.Clone(Campaigns);
                list["__seen__"] = new List<object> { Data.Clone(_seen) };
                content = Encoding.UTF8.GetBytes(JSON.Stringify(list));
            } else if (path.EndsWith("/seen")) {
                string id = HttpUtility.ParseQueryString(new string(body))["id"];
                _seen[id] = (_seen.TryGetValue(id, out object count) ? (int)count : 0) + 1;
            } else if (File.Exists(file)) {
                content = File.ReadAllBytes(file);
            } else if (!path.EndsWith("/mark")) {
                status = "404 Not Found";
            }
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
        }
    }
}
