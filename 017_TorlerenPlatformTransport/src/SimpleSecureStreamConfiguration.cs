/*
 * Holds TLS settings for a transport: the security mode, the revocation flag, and an optional
 * server certificate found by thumbprint. IsValidCertificate checks a remote certificate by
 * building its chain with the policy it was given. The certificate lookup searches the
 * LocalMachine My store and then the Root store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torleren.Platform.Transport
{
	public class SimpleSecureStreamConfiguration : ISecureStreamConfiguration
	{
		private string _serverCertificateThumbprint;

		
		/// <summary>
		/// No server certificate is set, and revocation checking is left to the caller.
		/// </summary>
		public SimpleSecureStreamConfiguration(bool checkCertificateRevocation, SecurityMode securityMode)
		{
			_serverCertificateThumbprint = null;
			ServerCertificate = null;
			CheckCertificateRevocation = checkCertificateRevocation;
			SecurityMode = securityMode;
		}

		public SimpleSecureStreamConfiguration(string serverCertificateThumbprint, SecurityMode securityMode)
		{
			_serverCertificateThumbprint = serverCertificateThumbprint;

			// My results come before Root results, so the first match with a private key, taken
			// from My if possible, becomes ServerCertificate. The result is null when nothing
			// matches or the thumbprint is null or empty.
			IEnumerable<X509Certificate2> certificates = FindPrivateCertificates(StoreName.My, StoreLocation.LocalMachine, _serverCertificateThumbprint)
				.Concat(FindPrivateCertificates(StoreName.Root, StoreLocation.LocalMachine, _serverCertificateThumbprint));
			
			ServerCertificate = certificates.FirstOrDefault();

            // We don't check certificate revocation 
			CheckCertificateRevocation = false;
			SecurityMode = securityMode;
		}
		

		public SecurityMode SecurityMode { get; }

		public X509Certificate2 ServerCertificate { get; }

		public bool CheckCertificateRevocation { get; }

		/// <summary>
		/// A name mismatch is always rejected. Other policy errors are ignored, and the verdict
		/// depends only on whether the chain builds. A CryptographicException yields false, and the
		/// chain is reset on every path.
		/// </summary>
		public bool IsValidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			try
			{
				if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
				{
					return false;
				}
				X509Certificate2 certToValidate =	certificate != null ? new X509Certificate2(certificate) : null;
				// Mono's TLS hands in a chain that cannot be built again, so a new one with the same policy is tried.
				return certToValidate != null && (chain.Build(certToValidate) || new X509Chain { ChainPolicy = chain.ChainPolicy }.Build(certToValidate));
			}
			catch (CryptographicException)
			{
				return false;
			}
			finally
			{
				chain.Reset();
			}
		}


		private static IEnumerable<X509Certificate2> FindPrivateCertificates(
			StoreName storeName, StoreLocation storeLocation, string thumbprint)
		{
			// A null or empty thumbprint returns nothing without opening a store.
			if (string.IsNullOrEmpty(thumbprint))
			{
				return Enumerable.Empty<X509Certificate2>();
			}
			// Set only after Open succeeds, so Close is called only on an opened store. Dispose
			// runs either way.
			bool found = false;
			X509Store certStore = new X509Store(storeName, storeLocation);

			try
			{
				certStore.Open(OpenFlags.OpenExistingOnly);
				found = true;
                var certs = certStore.Certificates.Cast<X509Certificate2>().ToList();
                List<X509Certificate2> subjectCertificates = new List<X509Certificate2>();
				foreach (X509Certificate2 certificate in certs)
				{
					if (certificate.HasPrivateKey &&
						string.Compare(thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase) == 0)
					{
						subjectCertificates.Add(certificate);
					}
				}
				return subjectCertificates;
			}
			finally
			{
				if (found)
					certStore.Close();

				certStore.Dispose();
			}
		}
	}
}
