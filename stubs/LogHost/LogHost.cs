// Stands in for the maker's log web server, which takes the game logs that GameLogShipper uploads and lists the
// shipped logs for MasterLogFormatter. Over HTTPS on loopback (System.Net only: a TcpListener, an SslStream and a
// minimal HTTP/1.1 reader), in one folder DIR:
// - POST (WebClient.UploadFile's multipart form) to any path: each file part is stored as DIR/<its file name>;
// - GET PATH (default /logs/): an HTML page with a line <a href="NAME">NAME</a> for each file in DIR;
// - GET PATH<NAME>: that file.
// The certificate (self-signed, for 127.0.0.1 and localhost) is made on the first start and kept in DIR/.cert:
// loghost.crt is the one to trust, loghost.pfx holds its key.
//   dotnet run --project stubs/LogHost -- --port 27130 --dir DIR [--path /logs/]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

public sealed class LogHost : IDisposable
{
    public readonly string dir;
    public readonly string path;
    public readonly int port;
    public readonly X509Certificate2 certificate;
    readonly TcpListener listener;

    public static int Main(string[] args)
    {
        int port = 27130;
        string dir = "loghost", path = "/logs/";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--dir") dir = args[i + 1];
            else if (args[i] == "--path") path = args[i + 1];
            else { Console.Error.WriteLine("usage: LogHost [--port N] [--dir DIR] [--path /logs/]"); return 2; }
        }
        using (var host = new LogHost(port, dir, path))
        {
            Console.WriteLine("log host on https://127.0.0.1:" + host.port + host.path + " for " + host.dir);
            Console.WriteLine("certificate to trust: " + host.CertificateFile);
            Thread.Sleep(Timeout.Infinite);
        }
        return 0;
    }

    /// <summary>Listens on 127.0.0.1:port (0: a free port, then read <see cref="port"/>) at once.</summary>
    public LogHost(int port, string dir, string path = "/logs/")
    {
        this.dir = Path.GetFullPath(dir);
        this.path = path;
        Directory.CreateDirectory(this.dir);
        certificate = Certificate(Path.Combine(this.dir, ".cert"));
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        this.port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public string CertificateFile { get { return Path.Combine(dir, ".cert", "loghost.crt"); } }

    public void Dispose()
    {
        listener.Stop();
    }

    // The kept certificate, or a new one: RSA, self-signed, a CA of its own so that it can be trusted as a root.
    static X509Certificate2 Certificate(string folder)
    {
        string pfx = Path.Combine(folder, "loghost.pfx");
        if (!File.Exists(pfx))
        {
            Directory.CreateDirectory(folder);
            using (RSA key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=127.0.0.1, O=LogHost stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                names.AddDnsName("localhost");
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature
                    | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5)))
                {
                    File.WriteAllBytes(pfx, made.Export(X509ContentType.Pfx));
                    File.WriteAllText(Path.Combine(folder, "loghost.crt"), made.ExportCertificatePem() + "\n");
                }
            }
        }
        return X509CertificateLoader.LoadPkcs12FromFile(pfx, null);
    }

    void Accept()
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Serve(client));
        }
    }

    // One request a connection, then the connection closes.
    void Serve(TcpClient client)
    {
        using (client)
        using (var tls = new SslStream(client.GetStream()))
        {
            try
            {
                client.ReceiveTimeout = client.SendTimeout = 15000;
                tls.AuthenticateAsServer(certificate);
                Handle(tls);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("log host: " + e.Message);
            }
        }
    }

    void Handle(Stream stream)
    {
        string[] request = ReadLine(stream).Split(' ');
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (string line = ReadLine(stream); line != ""; line = ReadLine(stream))
        {
            int colon = line.IndexOf(':');
            if (colon > 0) headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
        }
        string target = Uri.UnescapeDataString(request.Length > 1 ? request[1].Split('?')[0] : "");
        string name = target.StartsWith(path) ? target.Substring(path.Length) : null;
        if (request[0] == "POST")
        {
            string expect;
            if (headers.TryGetValue("Expect", out expect) && expect.ToLowerInvariant() == "100-continue")
                Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            string length;
            byte[] body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
            for (int read = 0, n; read < body.Length; read += n)
                if ((n = stream.Read(body, read, body.Length - read)) == 0) throw new IOException("the upload ended early");
            string type;
            int stored = headers.TryGetValue("Content-Type", out type) ? StoreParts(body, type) : 0;
            Respond(stream, stored > 0 ? "200 OK" : "400 Bad Request", "text/plain", Encoding.UTF8.GetBytes(stored + " file(s) stored\n"));
        }
        else if (request[0] != "GET")
            Respond(stream, "405 Method Not Allowed", "text/plain", new byte[0]);
        else if (name == "")
            Respond(stream, "200 OK", "text/html; charset=utf-8", Encoding.UTF8.GetBytes(Listing()));
        else if (name != null && name == Path.GetFileName(name) && !name.StartsWith(".") && File.Exists(Path.Combine(dir, name)))
            Respond(stream, "200 OK", "application/octet-stream", File.ReadAllBytes(Path.Combine(dir, name)));
        else
            Respond(stream, "404 Not Found", "text/plain", Encoding.UTF8.GetBytes("not found\n"));
    }

    string Listing()
    {
        var page = new StringBuilder("<html><head><title>Index of " + path + "</title></head><body>\n");
        string[] files = Directory.GetFiles(dir);
        Array.Sort(files, StringComparer.Ordinal);
        foreach (string file in files)
        {
            string name = Path.GetFileName(file);
            if (!name.StartsWith(".")) page.Append("<a href=\"" + Uri.EscapeDataString(name) + "\">" + WebUtility.HtmlEncode(name) + "</a>\n");
        }
        return page.Append("</body></html>\n").ToString();
    }

    // Stores the parts of a multipart form that carry a file name, each under the last part of that name.
    int StoreParts(byte[] body, string contentType)
    {
        int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (at < 0) return 0;
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"'));
        byte[] endOfHeaders = Encoding.ASCII.GetBytes("\r\n\r\n");
        int stored = 0;
        for (int start = Find(body, delimiter, 0); start >= 0;)
        {
            int headersAt = start + delimiter.Length + 2;
            int next = Find(body, delimiter, headersAt);
            int contentAt = Find(body, endOfHeaders, headersAt);
            if (next < 0 || contentAt < 0 || contentAt > next) break;
            string partHeaders = Encoding.UTF8.GetString(body, headersAt, contentAt - headersAt);
            int nameAt = partHeaders.IndexOf("filename=\"", StringComparison.OrdinalIgnoreCase);
            if (nameAt >= 0)
            {
                string fileName = Path.GetFileName(partHeaders.Substring(nameAt + 10, partHeaders.IndexOf('"', nameAt + 10) - nameAt - 10).Replace('\\', '/'));
                if (fileName != "" && !fileName.StartsWith("."))
                {
                    int content = contentAt + 4;
                    using (FileStream file = File.Create(Path.Combine(dir, fileName)))
                        file.Write(body, content, next - 2 - content);
                    stored++;
                }
            }
            start = next;
        }
        return stored;
    }

    static int Find(byte[] data, byte[] pattern, int from)
    {
        for (int i = from; i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j]) j++;
            if (j == pattern.Length) return i;
        }
        return -1;
    }

    static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
        {
            if (b < 0) throw new IOException("the connection closed mid-request");
            if (b != '\r') line.Append((char)b);
        }
        return line.ToString();
    }

    static void Respond(Stream stream, string status, string type, byte[] body)
    {
        Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
        stream.Write(body, 0, body.Length);
        stream.Flush();
    }

    static void Write(Stream stream, string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        stream.Write(bytes, 0, bytes.Length);
    }
}
