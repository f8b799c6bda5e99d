/*
 * Works with X509 certificates in the current user's personal store. GetSignedString turns text
 * into UTF-8 bytes, picks a certificate through GetSignerCert, signs the bytes as CMS/PKCS#7 and
 * returns the encoded message as Base64. GetSignerCertificates and
 * CreateCertificateByNameAndExpiration turn store certificates into Certificate summaries through
 * ParseSubjectToCertificate. That method reads the CN, SN and G subject tags through
 * GetElementFromSubjectName and the SubNameSymbols table. The class keeps no state between calls
 * except the lazily resolved logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.SimpleIoC;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
	public static class Signer
	{
		/// <summary>
		/// Resolved from the container on first use, which is only the fallback warning in
		/// GetSignerCert.
		/// </summary>
		private static readonly Lazy<ILogAlcoholMarkingPlugin> Log = new Lazy<ILogAlcoholMarkingPlugin>(() => ContainerService.Instance.Resolve<ILogAlcoholMarkingPlugin>());

		/// <summary>
		/// Subject tags matched literally by GetElementFromSubjectName; the trailing "=" keeps a
		/// tag from matching a bare attribute name.
		/// </summary>
		private static readonly Dictionary<SubjectNameElements, string> SubNameSymbols = new Dictionary<SubjectNameElements, string>
		{
			{SubjectNameElements.CommonName, "CN="},
			{SubjectNameElements.OwnerFirstName, "G="},
			{SubjectNameElements.OwnerSecondName, "SN="},
		};

		/// <summary>
		/// With detached true the signature carries no copy of the message, so the receiver must
		/// supply the original text separately. Every failure, whether lookup, encoding or signing,
		/// reaches the caller as a SignerException wrapping the cause.
		/// </summary>
		public static string GetSignedString(string stringToSign, CertificateConfigModel certificate, bool detached = false)
		{
			try
			{
				var msg = Encoding.UTF8.GetBytes(stringToSign);

				var signerCert = GetSignerCert(certificate);

				var signature = SignBytes(msg, signerCert, detached);

				return Convert.ToBase64String(signature);
			}
			catch (Exception e)
			{
				throw new SignerException(e);
			}
		}

		/// <summary>
		/// The collection is read before Close, and each certificate in it, with or without a
		/// private key, becomes one Certificate entry.
		/// </summary>
		public static List<Certificate> GetSignerCertificates()
		{
			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadOnly);

				var collection = store.Certificates;

				store.Close();

				var certificates = new List<Certificate>();

				foreach (var certificate in collection)
				{
					certificates.Add(ParseSubjectToCertificate(certificate));
				}
				return certificates;
			}
		}

		public static Certificate CreateCertificateByNameAndExpiration(CertificateConfigModel certificate)
		{
			var cert = GetSignerCert(certificate);

			return ParseSubjectToCertificate(cert);
		}

		/// <summary>
		/// Looks up by subject distinguished name with validOnly false, so expired or untrusted
		/// certificates are found too. Among the matches, it returns the first whose expiration
		/// string parses to exactly certificate.ExpirationDate. If none matches, it logs a warning
		/// and returns the first match anyway. An empty name or zero matches throws.
		/// </summary>
		public static X509Certificate2 GetSignerCert(CertificateConfigModel certificate)
		{
			if (string.IsNullOrEmpty(certificate.Name))
			{
				throw new Exception($"Certificate [{certificate.Name}] cannot be null or empty!");
			}

			using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadOnly);

				var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.Name, false);

				if (certificates.Count == 0)
				{
					throw new Exception($"Certificate [{certificate.Name}] not found in storage!");
				}

				foreach (var foundCertificate in certificates)
				{
					// A failed parse leaves certExpires at DateTime.MinValue, which matches only a
					// configured MinValue.
					DateTime.TryParse(foundCertificate.GetExpirationDateString(), out var certExpires);

					if (certExpires == certificate.ExpirationDate)
					{
						return foundCertificate;
					}
				}

				Log.Value.Warn($"Certificate [{certificate.Name}] with expiration [{certificate.ExpirationDate}] not found in storage! Used first certificate in storage with current name.");

				return certificates[0];
			}
		}

		/// <summary>
		/// The owner name puts the SN value first, then G, with one space. Example: subject
		/// "CN=Shop, SN=A, G=B" gives name "Shop" and owner "A B". If only one of the two is
		/// present, that one is used alone. If both are absent, the owner is an empty string.
		/// </summary>
		private static Certificate ParseSubjectToCertificate(X509Certificate2 certificate)
		{
			var name = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.CommonName);
			var firtNameOwner = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.OwnerSecondName);
			var secondNameOwner = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.OwnerFirstName);

			string nameOwner;
			if (string.IsNullOrWhiteSpace(firtNameOwner))
			{
				nameOwner = secondNameOwner;
			}
			else if (string.IsNullOrWhiteSpace(secondNameOwner))
			{
				nameOwner = firtNameOwner;
			}
			else
			{
				nameOwner = firtNameOwner + " " + secondNameOwner;
			}

			return new Certificate(name, nameOwner, certificate.NotAfter, certificate.SubjectName.Name);
		}

		private static byte[] SignBytes(byte[] msg, X509Certificate2 signerCert, bool detached)
		{
			// The detached flag is passed straight to SignedCms and decides whether the content is
			// embedded in the encoded output.
			var signedCms = new SignedCms(new ContentInfo(msg), detached);
			var rsaCert = new CmsSigner(signerCert);
			// Signing needs the certificate's private key; without it ComputeSignature throws, and
			// GetSignedString wraps that error.
			signedCms.ComputeSignature(rsaCert);
			return signedCms.Encode();
		}

		/// <summary>
		/// Uses an ordinal search for the first occurrence of the tag. It cuts the text at the next
		/// comma, then strips the tag, surrounding spaces and double quotes. Example: subject
		/// "CN=\"Shop\", O=X" with CommonName gives Shop. A missing tag gives an empty string, not
		/// null.
		/// </summary>
		private static string GetElementFromSubjectName(string subjectName, SubjectNameElements tagKey)
		{
			var tag = SubNameSymbols[tagKey];
			var tagIndex = subjectName.IndexOf(tag, StringComparison.Ordinal);
			if (tagIndex == -1) return string.Empty;
			return subjectName
				.Substring(tagIndex)
				.Split(',')
				.First()
				.Replace(tag, string.Empty)
				.Trim()
				.Replace("\"", "");
		}

		private enum SubjectNameElements
		{
			CommonName,
			OwnerFirstName,
			OwnerSecondName
		}
	}
}
