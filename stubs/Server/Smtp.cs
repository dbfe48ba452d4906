// Stands in for the mail server that the app's feedback goes to (MailSender's SMTP host): STARTTLS with a certificate for 127.0.0.1 from a CA made at start, the login, and each mail it receives logged.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;

namespace Server
{
    static class Smtp
    {
        /// <summary>Listens on 127.0.0.1:port; the CA's certificate goes to smtp-ca.pem in the working directory, for the app's SSL_CERT_FILE.</summary>
        public static void Start(int port)
        {
            var caFile = Path.GetFullPath("smtp-ca.pem");
            var certificate = Certificate(caFile);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"Mail stand-in listening on 127.0.0.1:{port} (SMTP with STARTTLS); the app trusts it with SSL_CERT_FILE={caFile}");
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client, certificate));
                }
            });
        }

        static X509Certificate2 Certificate(string caFile)
        {
            var now = DateTimeOffset.UtcNow;
            using var caKey = RSA.Create(2048);
            var caRequest = new CertificateRequest("CN=Mail stand-in CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
            using var ca = caRequest.CreateSelfSigned(now.AddDays(-1), now.AddYears(1));
            File.WriteAllText(caFile, ca.ExportCertificatePem());

            var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            // For a TLS server (id-kp-serverAuth).
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var signed = request.Create(ca, now.AddDays(-1), now.AddDays(30), RandomNumberGenerator.GetBytes(8));
            return signed.CopyWithPrivateKey(key);
        }

        static async Task Serve(TcpClient client, X509Certificate2 certificate)
        {
            using var _ = client;
            Stream stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
            var tls = false;
            string from = null;
            var to = new List<string>();
            await writer.WriteLineAsync("220 127.0.0.1 ESMTP");
            try
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var words = line.Split(' ');
                    switch (words[0].ToUpperInvariant())
                    {
                        case "EHLO":
                        case "HELO":
                            await writer.WriteLineAsync("250-127.0.0.1");
                            await writer.WriteLineAsync(tls ? "250 AUTH LOGIN" : "250 STARTTLS");
                            break;
                        case "STARTTLS":
                            await writer.WriteLineAsync("220 Ready to start TLS");
                            var ssl = new SslStream(stream);
                            await ssl.AuthenticateAsServerAsync(certificate);
                            stream = ssl;
                            reader = new StreamReader(stream, Encoding.ASCII);
                            writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                            tls = true;
                            break;
                        case "AUTH":
                            // AUTH LOGIN: the user name may come with the command, the password always on a line of its own.
                            if (words.Length < 3)
                                await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                            var user = Base64(words.Length < 3 ? await reader.ReadLineAsync() : words[2]);
                            await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                            // The password line is read and discarded, so every AUTH LOGIN ends in
                            // 235 whatever the password is, whereas an SMTP server that offers
                            // AUTH checks the credentials and answers 535 when they fail.
                            await reader.ReadLineAsync();
                            Console.WriteLine("smtp: login " + user);
                            await writer.WriteLineAsync("235 Authentication successful");
                            break;
                        case "MAIL":
                            from = Address(line);
                            to.Clear();
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "RCPT":
                            to.Add(Address(line));
                            await writer.WriteLineAsync("250 OK");
                            break;
                        case "DATA":
                            await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                            var data = new StringBuilder();
                            while ((line = await reader.ReadLineAsync()) != null && line != ".")
                                data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            Log(from, to, data.ToString());
                            await writer.WriteLineAsync("250 OK queued");
                            break;
                        case "QUIT":
                            await writer.WriteLineAsync("221 Bye");
                            return;
                        default:
                            // Any command not handled above gets 250 OK here, while an SMTP server
                            // following RFC 5321 answers an unrecognized command with 500 or 502.
                            await writer.WriteLineAsync("250 OK");
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is AuthenticationException)
            {
                // the client hung up, or refused the certificate
            }
        }

        static string Address(string line) => line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>');

        static string Base64(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text.Trim()));

        /// <summary>The mail as MailSender writes it: headers, a blank line, and the body.</summary>
        static void Log(string from, List<string> to, string data)
        {
            var split = data.IndexOf("\r\n\r\n");
            var headers = Regex.Replace(data.Substring(0, split), @"\r\n[ \t]+", " ");
            var body = data.Substring(split + 4);
            string Header(string name) => Regex.Match(headers, $@"^{name}:\s*(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase).Groups[1].Value.Trim();

            // .NET writes UTF-8 text in base64: the subject in encoded words (=?utf-8?B?...?=), the body as a whole.
            var subject = Regex.Replace(Header("Subject"), @"=\?[^?]+\?[Bb]\?([^?]*)\?=\s*", m => Base64(m.Groups[1].Value));
            if (Header("Content-Transfer-Encoding").ToLowerInvariant() == "base64")
                body = Base64(body.Replace("\r\n", ""));
            Console.WriteLine($"smtp: mail from {from} to {string.Join(", ", to)}, subject \"{subject}\", body \"{body.TrimEnd()}\"");
        }
    }
}
