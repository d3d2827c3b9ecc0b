// Stand-in for the forum server at http://bbs.et8.net/: a small working forum with the boards bbs/
// and live/, its state in memory, seeded from forum.json beside it. It listens on 127.0.0.1 only
// and takes the client's requests through the proxy setting, so they arrive with the full URL.
// Usage: CcfForum [port]  (0 or none: a free port). It prints "listening on 127.0.0.1:PORT".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace CcfForum
{
    public class User { public string Name { get; set; } public string Password { get; set; } public DateTime LastVisit { get; set; } public List<int> Subscriptions { get; set; } = new List<int>(); }
    public class Forum { public int Id { get; set; } public string Board { get; set; } public string Category { get; set; } public int Parent { get; set; } public string Name { get; set; } }
    public class Thread { public int Id { get; set; } public int Forum { get; set; } public string Title { get; set; } }
    public class Post { public int Id { get; set; } public int Thread { get; set; } public string Author { get; set; } public DateTime Date { get; set; } public string Html { get; set; } public List<int> Attachments { get; set; } = new List<int>(); }
    public class Attachment { public int Id { get; set; } public string Name { get; set; } public string File { get; set; } }

    public class Seed
    {
        public int PageSize { get; set; }
        public List<User> Users { get; set; }
        public List<Forum> Forums { get; set; }
        public List<Thread> Threads { get; set; }
        public List<Post> Posts { get; set; }
        public List<Attachment> Attachments { get; set; }
    }

    public class Response
    {
        public int Status = 200;
        public string Location;
        public string Cookie;
        public string ContentType = "text/html; charset=utf-8";
        public byte[] Body = new byte[0];
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            var dir = AppContext.BaseDirectory;
            var forum = new Site(JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(dir, "forum.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }), dir);
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 0);
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, forum));
            }
        }

        /// <summary>One request per connection: request line, headers, form body; the answer closes it.</summary>
        private static void Serve(TcpClient client, Site forum)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = ReadLine(stream).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string line;
                    while ((line = ReadLine(stream)).Length > 0)
                    {
                        var colon = line.IndexOf(':');
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                    var body = new byte[headers.TryGetValue("Content-Length", out var len) ? int.Parse(len) : 0];
                    for (var read = 0; read < body.Length;) read += stream.Read(body, read, body.Length - read);
                    var url = new Uri(head[1].StartsWith("/") ? "http://" + headers["Host"] + head[1] : head[1]);
                    headers.TryGetValue("Cookie", out var cookie);
                    Response r;
                    lock (forum) r = forum.Handle(head[0], url, Encoding.UTF8.GetString(body), cookie);
                    var sb = new StringBuilder();
                    sb.Append("HTTP/1.1 ").Append(r.Status).Append(r.Status == 302 ? " Found" : r.Status == 404 ? " Not Found" : " OK").Append("\r\n");
                    sb.Append("Content-Type: ").Append(r.ContentType).Append("\r\nContent-Length: ").Append(r.Body.Length).Append("\r\nConnection: close\r\n");
                    if (r.Location != null) sb.Append("Location: ").Append(r.Location).Append("\r\n");
                    if (r.Cookie != null) sb.Append("Set-Cookie: ").Append(r.Cookie).Append("\r\n");
                    sb.Append("\r\n");
                    var bytes = Encoding.UTF8.GetBytes(sb.ToString());
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Write(r.Body, 0, r.Body.Length);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private static string ReadLine(Stream s)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = s.ReadByte()) >= 0 && b != '\n') if (b != '\r') bytes.Add((byte)b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
