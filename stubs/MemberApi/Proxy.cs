// Stand-in for the benefits API servers and the member portal. An HTTP proxy on 127.0.0.1 that
// answers CONNECT for their hosts itself, with a certificate authority of its own made at start.
// Usage: MemberApi STATE_FOLDER — keeps store.json there, and writes ca.pem and port there once
// it listens.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace MemberApi
{
    public class Request
    {
        public string Method, Host, Path, Query, Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class Response
    {
        public int Status = 200;
        public string ContentType = "application/json", Body = "", Location;
    }

    static class Proxy
    {
        static readonly string[] ApiHosts = { "service-one.example", "service-two.example", "otc-api.memberportal.example", "portal-api.example" };
        static readonly string[] PortalSuffixes = { "memberportal.example", "benefits-portal.example", "member-portal.example" };
        static readonly ConcurrentDictionary<string, X509Certificate2> certificates = new ConcurrentDictionary<string, X509Certificate2>();
        static X509Certificate2 authority;
        static Servers servers;

        static async Task Main(string[] args)
        {
            var state = args[0];
            servers = new Servers(Path.Combine(AppContext.BaseDirectory, "data.json"), Path.Combine(state, "store.json"));
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=MemberApi stand-in authority", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
            }
            File.WriteAllText(Path.Combine(state, "ca.pem"), authority.ExportCertificatePem() + "\n");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            File.WriteAllText(Path.Combine(state, "port"), ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            Console.WriteLine("MemberApi listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        }

        static bool Known(string host) => Array.IndexOf(ApiHosts, host) >= 0 || Array.Exists(PortalSuffixes, s => host == s || host.EndsWith("." + s));

        static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var raw = client.GetStream();
                    var connect = await ReadHead(raw);
                    var target = connect?[0].Split(' ');
                    var host = target != null && target[0] == "CONNECT" ? target[1].Split(':')[0].ToLowerInvariant() : null;
                    if (host == null || !Known(host))
                    {
                        await Write(raw, "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
                        return;
                    }
                    await Write(raw, "HTTP/1.1 200 Connection Established\r\n\r\n");
                    using (var tls = new SslStream(raw))
                    {
                        await tls.AuthenticateAsServerAsync(certificates.GetOrAdd(host, Certificate));
                        while (await ServeOne(tls, host))
                        {
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        static async Task<bool> ServeOne(Stream stream, string host)
        {
            var head = await ReadHead(stream);
            if (head == null)
                return false;
            var line = head[0].Split(' ');
            var request = new Request { Method = line[0], Host = host };
            var target = line[1];
            var q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            request.Query = q < 0 ? "" : target.Substring(q + 1);
            for (var i = 1; i < head.Count; i++)
            {
                var colon = head[i].IndexOf(':');
                if (colon > 0)
                    request.Headers[head[i].Substring(0, colon).Trim()] = head[i].Substring(colon + 1).Trim();
            }
            var length = request.Headers.TryGetValue("Content-Length", out var l) ? int.Parse(l) : 0;
            var body = new byte[length];
            for (var read = 0; read < length;)
                read += await stream.ReadAsync(body, read, length - read);
            request.Body = Encoding.UTF8.GetString(body);
            var response = Array.IndexOf(ApiHosts, host) >= 0 ? servers.Api(request) : servers.Portal(request);
            var bytes = Encoding.UTF8.GetBytes(response.Body);
            await Write(stream, $"HTTP/1.1 {response.Status} {Regex.Replace(((HttpStatusCode)response.Status).ToString(), "(?<=[a-z])(?=[A-Z])", " ")}\r\n" +
                (response.Location != null ? "Location: " + response.Location + "\r\n" : "") +
                $"Content-Type: {response.ContentType}; charset=utf-8\r\nContent-Length: {bytes.Length}\r\n\r\n");
            await stream.WriteAsync(bytes, 0, bytes.Length);
            Console.WriteLine($"{request.Method} https://{host}{target} -> {response.Status}");
            return true;
        }

        static async Task<List<string>> ReadHead(Stream stream)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            while (await stream.ReadAsync(one, 0, 1) == 1)
            {
                if (one[0] == '\n')
                {
                    var text = line.ToString().TrimEnd('\r');
                    if (text.Length == 0)
                        return lines;
                    lines.Add(text);
                    line.Clear();
                }
                else
                    line.Append((char)one[0]);
            }
            return null;
        }

        static Task Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        static X509Certificate2 Certificate(string host)
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName(host);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                var serial = new byte[8];
                RandomNumberGenerator.Fill(serial);
                using (var signed = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(29), serial))
                using (var withKey = signed.CopyWithPrivateKey(key))
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
            }
        }
    }
}
