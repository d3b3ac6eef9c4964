/*
 * Tests the TCP transport end to end between a Loopback.Host and a Loopback.Client. Platform
 * messages sent at the current and at an older message version must arrive intact and in order. A
 * TLS session must come up with a self-signed server certificate. Switching the server's security
 * mode to Required must drop an unsecured client that is already connected. The TLS tests make a
 * throwaway certificate with openssl, install it in the machine's stores for the test's duration,
 * and remove it on disposal.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Transport;
using Torleren.Platform.Transport.Interfaces;
using Xunit;
using static Torleren.Transport.Tests.Loopback;

namespace Torleren.Transport.Tests
{
    public class WireTests
    {
        [Theory]
        [InlineData(ProductVersion.VERSION_V830_REV_0)]
        [InlineData(ProductVersion.VERSION_V700_REV_0)]
        public void PlatformMessagesRoundTripThroughTheWireFormat(MessageVersion version)
        {
            int port = FreePort();
            var received = new BlockingCollection<IMessage>();
            var host = Host.Tcp(port);
            host.Prepare = p =>
            {
                // Both TranEncapsulationMessage classes are registered because which one the
                // server decodes depends on the client's version.
                foreach (var type in new[] { typeof(PeerDriverMessage), typeof(PeerValidation), typeof(PeerValidationAck), typeof(TranEncapsulationMessage), typeof(Torleren.Platform.Net.Message.TranEncapsulationMessage) })
                {
                    p.RegisterReceivedMessageHandler(type, (s, m, t) => received.Add(m));
                }
            };
            using (host.Start())
            {
                var client = Client.Tcp(port, version).Start();
                // The server proxy reports the version the client connected with.
                Assert.Equal(version, Take(host.Proxies).MessageVersion);
                var from = new LogicalUnitID { NetworkNumber = 3, Priority = 4 };
                var to = new LogicalUnitID { NetworkNumber = 5, Priority = 6 };
                // 20000 bytes stay under short.MaxValue, so even the older version accepts them;
                // seed 1 makes the payload the same on every run.
                var tran = new byte[20000];
                new Random(1).NextBytes(tran);

                // The four messages go out over one session, and the server takes them back in the
                // same order.
                client.Proxy.Send(new PeerDriverMessage(from, to, new byte[] { 1, 2, 3 }));
                client.Proxy.Send(Validation("drv"));
                client.Proxy.Send(new PeerValidationAck(to, true));
                client.Proxy.Send(new TranEncapsulationMessage { Type = 7, Length = tran.Length, Data = tran });

                var driver = (PeerDriverMessage)Take(received);
                // Checks the destination unit's network number, 5, and the three-byte payload.
                Assert.Equal(5, driver.ToUnit.NetworkNumber);
                Assert.Equal(new byte[] { 1, 2, 3 }, driver.Data);
                var validation = (PeerValidation)Take(received);
                Assert.Equal("drv", validation.DriverName);
                Assert.Equal("IODev1", validation.IODeviceName);
                Assert.Equal(2, validation.Unit.Priority);
                Assert.True(((PeerValidationAck)Take(received)).Success);
                // A peer older than 8.20 names the message by its old home, which a newer peer reads
                // as the platform's own TranEncapsulationMessage.
                IMessage encapsulated = Take(received);
                // VERSION_V700_REV_0 takes this branch and VERSION_V830_REV_0 the other.
                if (version < ProductVersion.VERSION_V820_REV_0)
                {
                    var modern = (Torleren.Platform.Net.Message.TranEncapsulationMessage)encapsulated;
                    Assert.Equal(7, modern.Type);
                    Assert.Equal(tran, modern.Data);
                }
                else
                {
                    Assert.Equal(7, ((TranEncapsulationMessage)encapsulated).Type);
                    Assert.Equal(tran, ((TranEncapsulationMessage)encapsulated).Data);
                }
                client.Stop();
            }
        }

        private sealed class Provider : ISecureStreamConfigurationProvider
        {
            private readonly string _thumbprint;
            public Provider(string thumbprint) { _thumbprint = thumbprint; }
            /// <summary>
            /// Demands security; the server factory gets the certificate's thumbprint and the
            /// client factory gets null.
            /// </summary>
            public SecurityMode GetSecurityMode() { return SecurityMode.Required; }
            public bool CheckCertificateRevocation() { return false; }
            public string GetCertifcateThumbprint() { return _thumbprint; }
        }

        [Fact]
        public void TlsSecuresTheSessionWithTheServerCertificate()
        {
            using (var certificate = new ServerCertificate("localhost"))
            {
                int port = FreePort();
                var serverFactory = new SimpleSecureStreamConfigurationFactory(new Provider(certificate.Thumbprint));
                var clientFactory = new SimpleSecureStreamConfigurationFactory(new Provider(null));
                var received = new BlockingCollection<PeerValidation>();
                var host = Host.Tcp(port, serverFactory);
                host.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation), (s, m, t) => received.Add((PeerValidation)m));
                using (host.Start())
                {
                    var client = Client.Tcp(port, factory: clientFactory).Start();
                    var serverProxy = Take(host.Proxies);
                    // Both sessions report a security description that starts with TLS, so each
                    // side ran over TLS.
                    Assert.StartsWith("TLS", client.Session.SecurityDescription);
                    Assert.StartsWith("TLS", serverProxy.Session.SecurityDescription);
                    client.Proxy.Send(Validation("secure"));
                    Assert.Equal("secure", Take(received).DriverName);
                    client.Stop();
                }
                // The factories are disposed only after the host has stopped listening and the
                // client has stopped.
                serverFactory.Dispose();
                clientFactory.Dispose();
            }
        }

        private sealed class ModeProvider : ISecureStreamConfigurationProvider
        {
            /// <summary>
            /// Volatile because the test thread writes Mode while GetSecurityMode may read it on
            /// other threads; it starts Off so the unsecured client can connect first.
            /// </summary>
            public volatile SecurityMode Mode = SecurityMode.Off;
            public SecurityMode GetSecurityMode() { return Mode; }
            public bool CheckCertificateRevocation() { return false; }
            public string GetCertifcateThumbprint() { return "00"; }
        }

        [Fact]
        public void RequiringSecurityDropsTheUnsecuredSessions()
        {
            int port = FreePort();
            var provider = new ModeProvider();
            var serverFactory = new SimpleSecureStreamConfigurationFactory(provider);
            using (var host = Host.Tcp(port, serverFactory).Start())
            {
                var client = Client.Tcp(port).Start();
                Take(host.Proxies);
                // Switching to Required while the client is connected without TLS ends its
                // session, and the test waits for the client's Disconnected event.
                provider.Mode = SecurityMode.Required;
                Take(client.Disconnected);
                client.Stop();
            }
            serverFactory.Dispose();
        }

        /// <summary>
        /// A self-signed server certificate made with openssl, installed with its private key where
        /// the server looks it up by thumbprint (LocalMachine My) and trusted as a root; Mono's TLS
        /// reads trusted roots from its own folder of hashed names.
        /// </summary>
        private sealed class ServerCertificate : IDisposable
        {
            private readonly X509Certificate2 _certificate;
            /// <summary>
            /// A fresh temporary folder per certificate keeps each run's openssl files apart;
            /// Dispose deletes it.
            /// </summary>
            private readonly string _dir = Path.Combine(Path.GetTempPath(), "transport-tls-" + Guid.NewGuid().ToString("N"));
            private readonly string _monoTrust;

            public ServerCertificate(string commonName)
            {
                Directory.CreateDirectory(_dir);
                // Makes a 2048-bit RSA key with no passphrase and a self-signed certificate valid
                // for one day, with the common name repeated as the DNS subject alternative name,
                // in key.pem and cert.pem.
                OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 1 -keyout key.pem -out cert.pem -subj /CN=" + commonName + " -addext subjectAltName=DNS:" + commonName);
                // Bundles the key and the certificate into cert.pfx with password pw, using SHA-1
                // and 3DES for the key, the certificate and the MAC.
                OpenSsl("pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
                // Loaded from the PEM, this copy has no private key; it supplies the thumbprint
                // and the root-store entry.
                _certificate = new X509Certificate2(Path.Combine(_dir, "cert.pem"));
                // Mono.Runtime is a type that only the Mono runtime defines, so this picks the
                // Mono path.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // certmgr imports the private key and then adds the certificate to the
                    // machine's My store.
                    Run("certmgr", "-importKey -c -m -p pw My cert.pfx");
                    Run("certmgr", "-add -c -m -p pw My cert.pfx");
                    string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ".mono", "new-certs", "Trust");
                    Directory.CreateDirectory(trust);
                    // The trust file is named by the subject hash that openssl prints, with ".0"
                    // appended; the path is kept so Dispose can delete it.
                    _monoTrust = Path.Combine(trust, OpenSsl("x509 -in cert.pem -noout -subject_hash").Trim() + ".0");
                    File.Copy(Path.Combine(_dir, "cert.pem"), _monoTrust, true);
                }
                else
                {
                    // Elsewhere the PFX is loaded with its private key kept in the machine key
                    // store and persisted, so the server can use it from LocalMachine My.
                    Store(StoreName.My, s => s.Add(new X509Certificate2(Path.Combine(_dir, "cert.pfx"), "pw", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet)));
                }
                // Both paths also trust the certificate as a root.
                Store(StoreName.Root, s => s.Add(_certificate));
            }

            public string Thumbprint { get { return _certificate.Thumbprint; } }

            public void Dispose()
            {
                // Undoes the constructor's store additions, then deletes the Mono trust file if
                // one was written, then the temporary folder.
                Store(StoreName.My, s => s.Remove(_certificate));
                Store(StoreName.Root, s => s.Remove(_certificate));
                if (_monoTrust != null)
                {
                    File.Delete(_monoTrust);
                }
                Directory.Delete(_dir, true);
            }

            private static void Store(StoreName name, Action<X509Store> action)
            {
                // Every store touched is in LocalMachine and opened for writing, which needs
                // rights to change the machine's stores.
                using (var store = new X509Store(name, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    action(store);
                }
            }

            private string OpenSsl(string arguments)
            {
                return Run("openssl", arguments);
            }

            private string Run(string program, string arguments)
            {
                // Runs in the temporary folder so the relative file names given to openssl and
                // certmgr resolve there; output is captured, not shown.
                var start = new ProcessStartInfo(program, arguments) { WorkingDirectory = _dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                using (var process = Process.Start(start))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    // Standard error is read to the end to drain it; only standard output is
                    // returned.
                    process.StandardError.ReadToEnd();
                    // The test fails, naming the command, if the program has not exited within 30
                    // seconds or exits with a nonzero code.
                    Assert.True(process.WaitForExit(30000) && process.ExitCode == 0, program + " " + arguments);
                    return output;
                }
            }
        }
    }
}
