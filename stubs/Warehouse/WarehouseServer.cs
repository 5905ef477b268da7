// Stands in for the data warehouse server: a small working replacement that checks the digest and keeps what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Warehouse
{
    /// <summary>
    /// Serves http://127.0.0.1:{port}/: POST /api/data/hex/{site}/?digest=... with the form body
    /// data=HEX, accepted when digest is the lowercase MD5 of HEX + ":" + the site's code, and
    /// GET /api/revision/, which answers the newest program revision as plain text.
    /// </summary>
    public class WarehouseServer : IDisposable
    {
        private static readonly Regex HexPattern = new Regex("^([0-9A-Fa-f]{2} ?)*$");

        private readonly Dictionary<string, string> siteCodes;
        private readonly List<(string Site, string Hex)> received = new List<(string Site, string Hex)>();
        private readonly HttpListener listener = new HttpListener();
        private Thread serverthread;

        public WarehouseServer(int port, IDictionary<string, string> siteCodes, string revision, string storePath = null)
        {
            Port = port;
            this.siteCodes = new Dictionary<string, string>(siteCodes, StringComparer.Ordinal);
            Revision = revision;
            StorePath = storePath;
            listener.Prefixes.Add(Url + "/");
        }

        /// <summary>
        /// The base address to put in the JY1WarehouseUrl setting, without a trailing slash.
        /// </summary>
        public string Url => "http://127.0.0.1:" + Port;

        public int Port { get; }

        public string Revision { get; set; }

        /// <summary>
        /// File that each accepted frame is appended to (time, site and hex, tab-separated), or null.
        /// </summary>
        public string StorePath { get; }

        /// <summary>
        /// A copy of the frames accepted so far, oldest first.
        /// </summary>
        public List<(string Site, string Hex)> Received
        {
            get
            {
                lock (received)
                {
                    return new List<(string Site, string Hex)>(received);
                }
            }
        }

        /// <summary>
        /// The digest that the server expects: lowercase hex MD5 of the ASCII text hex + ":" + code.
        /// </summary>
        public static string Digest(string hex, string code)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder digest = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(hex + ":" + code)))
                {
                    digest.Append(b.ToString("x2"));
                }
                return digest.ToString();
            }
        }

        public void Start()
        {
            listener.Start();
            serverthread = new Thread(Serve) { IsBackground = true, Name = "WarehouseServer" };
            serverthread.Start();
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        public void Dispose() => Stop();

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    int status = Handle(context.Request, out string text);
                    byte[] body = Encoding.UTF8.GetBytes(text + "\n");
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "text/plain; charset=utf-8";
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
        }

        private int Handle(HttpListenerRequest request, out string text)
        {
            string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');

            if (parts.Length == 2 && parts[0] == "api" && parts[1] == "revision")
            {
                text = Revision ?? "no revision known";
                return request.HttpMethod != "GET" ? 405 : Revision == null ? 404 : 200;
            }

            if (parts.Length != 4 || parts[0] != "api" || parts[1] != "data" || parts[2] != "hex")
            {
                text = "not found";
                return 404;
            }

            if (request.HttpMethod != "POST")
            {
                text = "POST only";
                return 405;
            }

            string site = Uri.UnescapeDataString(parts[3]);
            string digest = request.QueryString["digest"];
            string hex = ReadForm(request, "data");

            if (string.IsNullOrEmpty(digest) || hex == null || !HexPattern.IsMatch(hex))
            {
                text = "malformed request: digest and hex data are needed";
                return 400;
            }

            if (!siteCodes.TryGetValue(site, out string code) || digest != Digest(hex, code))
            {
                text = "refused: unknown site or wrong digest";
                return 403;
            }

            lock (received)
            {
                received.Add((site, hex));
                if (StorePath != null)
                {
                    File.AppendAllText(StorePath, DateTime.UtcNow.ToString("o") + "\t" + site + "\t" + hex + Environment.NewLine);
                }
            }

            text = "OK";
            return 200;
        }

        /// <summary>
        /// One field of an application/x-www-form-urlencoded body, or null when it is absent.
        /// </summary>
        private static string ReadForm(HttpListenerRequest request, string name)
        {
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                if (Uri.UnescapeDataString(key.Replace('+', ' ')) == name)
                {
                    return eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            return null;
        }
    }
}
