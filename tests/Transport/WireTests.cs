using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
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
                foreach (var type in new[] { typeof(PeerDriverMessage), typeof(PeerValidation), typeof(PeerValidationAck), typeof(TranEncapsulationMessage) })
                {
                    p.RegisterReceivedMessageHandler(type, (s, m, t) => received.Add(m));
                }
            };
            using (host.Start())
            {
                var client = Client.Tcp(port, version).Start();
                Assert.Equal(version, Take(host.Proxies).MessageVersion);
                var from = new LogicalUnitID { NetworkNumber = 3, Priority = 4 };
                var to = new LogicalUnitID { NetworkNumber = 5, Priority = 6 };
                var tran = new byte[20000];
                new Random(1).NextBytes(tran);

                client.Proxy.Send(new PeerDriverMessage(from, to, new byte[] { 1, 2, 3 }));
                client.Proxy.Send(Validation("drv"));
                client.Proxy.Send(new PeerValidationAck(to, true));
                client.Proxy.Send(new TranEncapsulationMessage { Type = 7, Length = tran.Length, Data = tran });

                var driver = (PeerDriverMessage)Take(received);
                Assert.Equal(5, driver.ToUnit.NetworkNumber);
                Assert.Equal(new byte[] { 1, 2, 3 }, driver.Data);
                var validation = (PeerValidation)Take(received);
                Assert.Equal("drv", validation.DriverName);
                Assert.Equal("IODev1", validation.IODeviceName);
                Assert.Equal(2, validation.Unit.Priority);
                Assert.True(((PeerValidationAck)Take(received)).Success);
                var encapsulated = (TranEncapsulationMessage)Take(received);
                Assert.Equal(7, encapsulated.Type);
                Assert.Equal(tran, encapsulated.Data);
                client.Stop();
            }
        }

        private sealed class Provider : ISecureStreamConfigurationProvider
        {
            private readonly string _thumbprint;
            public Provider(string thumbprint) { _thumbprint = thumbprint; }
            public SecurityMode GetSecurityMode() { return SecurityMode.Required; }
            public bool CheckCertificateRevocation() { return false; }
            public string GetCertifcateThumbprint() { return _thumbprint; }
        }

        [Fact]
        public void TlsSecuresTheSessionWithTheServerCertificate()
        {
            X509Certificate2 certificate = MakeCertificate("localhost");
            try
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
                    Assert.StartsWith("TLS", client.Session.SecurityDescription);
                    Assert.StartsWith("TLS", serverProxy.Session.SecurityDescription);
                    client.Proxy.Send(Validation("secure"));
                    Assert.Equal("secure", Take(received).DriverName);
                    client.Stop();
                }
                serverFactory.Dispose();
                clientFactory.Dispose();
            }
            finally
            {
                foreach (var name in new[] { StoreName.My, StoreName.Root })
                {
                    using (var store = new X509Store(name, StoreLocation.LocalMachine))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(certificate);
                    }
                }
            }
        }

        /// <summary>
        /// A self-signed server certificate with its private key, put where the server looks it up
        /// by thumbprint (LocalMachine My) and trusted as a root.
        /// </summary>
        private static X509Certificate2 MakeCertificate(string commonName)
        {
            using (RSA rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + commonName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                var sans = new SubjectAlternativeNameBuilder();
                sans.AddDnsName(commonName);
                request.CertificateExtensions.Add(sans.Build());
                using (X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    var certificate = new X509Certificate2(created.Export(X509ContentType.Pfx, "pw"), "pw",
                        X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                    foreach (var name in new[] { StoreName.My, StoreName.Root })
                    {
                        using (var store = new X509Store(name, StoreLocation.LocalMachine))
                        {
                            store.Open(OpenFlags.ReadWrite);
                            store.Add(certificate);
                        }
                    }
                    return certificate;
                }
            }
        }
    }
}
