/*
 * Produces CMS (PKCS#7) signatures and certificate summaries from certificates in the current
 * user's personal store. GetSignedString encodes the text as UTF-8, finds the signing certificate
 * with GetSignerCert, signs the bytes and returns Base64. GetSignerCert matches the configured
 * subject distinguished name, then prefers the certificate whose expiration equals the configured
 * one. If none matches, it falls back to the first certificate found and logs a warning through
 * Deps. ParseSubjectToCertificate turns a certificate's subject into common-name and owner strings
 * for the Certificate objects returned by GetSignerCertificates and
 * CreateCertificateByNameAndExpiration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Security.Cryptography.Pkcs;
using System.Collections.Concurrent;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Dependencies;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers
{
    public static class Signer
    {
        private static ISignerDependencies _deps;

        internal static ISignerDependencies Deps
        {
            // On first read, creates a default SignerDependencies when nothing was assigned. The
            // internal setter lets other dependencies be assigned before use.
            get => _deps ?? (_deps = new SignerDependencies());
            set => _deps = value;
        }

        /// <summary>
        /// The subject parts that GetElementFromSubjectName can extract; each one maps to its
        /// prefix in SubNameSymbols.
        /// </summary>
        internal enum SubjectNameElements
        {
            CommonName,
            OwnerFirstName,
            OwnerSecondName
        }

        /// <summary>
        /// Remembers the certificate configs that have already produced the fallback warning. Only
        /// the key's presence matters, and ConcurrentDictionary makes TryAdd succeed for just one
        /// caller per key.
        /// </summary>
        private static readonly ConcurrentDictionary<Core.LocalConfigs.CertificateConfigModel, bool> certificatesWithExpirationWarning =
            new ConcurrentDictionary<Core.LocalConfigs.CertificateConfigModel, bool>();

        private static readonly Dictionary<SubjectNameElements, string> SubNameSymbols = new Dictionary<SubjectNameElements, string>
        {
            { SubjectNameElements.CommonName, "CN=" },
            { SubjectNameElements.OwnerFirstName, "G=" },
            { SubjectNameElements.OwnerSecondName, "SN=" }
        };

        /// <summary>
        /// Возвращает строку, подписанную cms-подписью
        /// </summary>
        /// <param name="detached">Отделить ли подпись от подписываемой строки</param>
        public static string GetSignedString(string stringToSign, Core.LocalConfigs.CertificateConfigModel certificate, bool detached = false)
        {
            try
            {
                var enc = Encoding.UTF8;
                var message = enc.GetBytes(stringToSign);

                var signerCert = GetSignerCert(certificate);
                // When detached is true, the encoded CMS holds only the signature and not the
                // signed bytes.
                var encodedMessage = SignBytes(message, signerCert, detached);

                return Convert.ToBase64String(encodedMessage);
            }
            catch (Exception e)
            {
                // Any failure, including a missing certificate or a signing error, reaches the
                // caller as a SignerException built from the original exception.
                throw new SignerException(e);
            }
        }

        /// <summary>
        /// Получение информации о сертификатах из хранилища организации
        /// </summary>
        public static List<Certificate> GetSignerCertificates()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                // Read-only is enough because certificates are only enumerated.
                store.Open(OpenFlags.ReadOnly);
                // Mono empties this collection when the store closes, so the using closes it after the loop.
                var certificates = store.Certificates;
                var list = new List<Certificate>();

                foreach (var certificate in certificates)
                {
                    // Every certificate in the store is included, expired ones too; there is no
                    // filter by validity or private key.
                    list.Add(ParseSubjectToCertificate(certificate));
                }

                return list;
            }
        }

        public static Certificate CreateCertificateByNameAndExpiration(Core.LocalConfigs.CertificateConfigModel certificate)
        {
            return ParseSubjectToCertificate(GetSignerCert(certificate));
        }

        public static X509Certificate2 GetSignerCert(Core.LocalConfigs.CertificateConfigModel certificate)
        {
            // An empty or null Name is rejected with a plain Exception before the store is opened.
            if (string.IsNullOrEmpty(certificate.Name))
            {
                throw new Exception("Certificate [" + certificate.Name + "] cannot be null or empty!");
            }

            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates with this distinguished
                // name are also returned.
                var certificates = store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, certificate.Name, false);
                if (certificates.Count == 0)
                {
                    throw new Exception("Certificate [" + certificate.Name + "] not found in storage!");
                }

                // Ищем среди сертификатов с таким именем тот, у которого совпадает дата окончания действия.
                foreach (var cert in certificates)
                {
                    // The TryParse result is ignored. On a failed parse, expirationDate stays at
                    // DateTime's default value, which matches only a config whose ExpirationDate
                    // is also default. The comparison is exact, so a time-of-day difference also
                    // fails.
                    DateTime.TryParse(cert.GetExpirationDateString(), out var expirationDate);
                    if (expirationDate == certificate.ExpirationDate)
                    {
                        return cert;
                    }
                }

                // Редкий случай - дата сертификата не сошлась с тем, который храниться, поэтому берем первый из найденных элементов.
                if (certificatesWithExpirationWarning.TryAdd(certificate, true))
                { // Log only very first time. Unless restarted.
                    // The logger is only resolved from Deps when this fallback is taken.
                    Deps.Log.Value.Warn(
                        $"Certificate [{certificate.Name}] with expiration [{certificate.ExpirationDate}] not found in storage! Used first certificate in storage with current name (the warning is not repeated until the plugin restarts).");
                }

                // The first certificate in the order Find returned them.
                return certificates[0];
            }
        }

        private static Certificate ParseSubjectToCertificate(X509Certificate2 certificate)
        {
            var commonName = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.CommonName);
            var ownerSecondName = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.OwnerSecondName);
            var ownerFirstName = GetElementFromSubjectName(certificate.Subject, SubjectNameElements.OwnerFirstName);
            // Example: SN=A and G=B give "A B". With no SN, the result is G alone, which may be
            // empty. With SN but no G, the result is an empty string, so SN is dropped.
            var owner = string.IsNullOrWhiteSpace(ownerSecondName)
                            ? ownerFirstName
                            : string.IsNullOrWhiteSpace(ownerFirstName)
                                ? string.Empty
                                : ownerSecondName + " " + ownerFirstName;

            // NotAfter comes from the certificate itself, and the last argument is the full
            // subject distinguished name.
            return new Certificate(
                commonName,
                owner,
                certificate.NotAfter,
                certificate.SubjectName.Name);
        }

        private static byte[] SignBytes(byte[] msg, X509Certificate2 signerCert, bool detached)
        {
            var contentInfo = new ContentInfo(msg);
            var signedCms = new SignedCms(contentInfo, detached);
            // Signing needs the certificate's private key. If ComputeSignature fails, the
            // exception surfaces through GetSignedString as a SignerException.
            var cmsSigner = new CmsSigner(signerCert);

            signedCms.ComputeSignature(cmsSigner);
            return signedCms.Encode();
        }

        internal static string GetElementFromSubjectName(string subjectName, SubjectNameElements tagKey)
        {
            // Looks up the prefix, e.g. "SN=" for OwnerSecondName.
            string value = SubNameSymbols[tagKey];
            // Ordinal, so the search is case-sensitive and takes the first occurrence of the
            // prefix anywhere in the subject.
            var startIndex = subjectName.IndexOf(value, StringComparison.Ordinal);
            if (startIndex == -1)
            {
                return string.Empty;
            }

            // Trace for subject "CN=X, SN=A, G=B" and OwnerSecondName: substring "SN=A, G=B",
            // first comma part "SN=A", prefix removed "A", then trimmed and stripped of double
            // quotes. A value containing a comma keeps only the text before the comma.
            return subjectName
                    .Substring(startIndex)
                    .Split(',')
                    .First()
                    .Replace(value, string.Empty)
                    .Trim()
                    .Replace("\"", "");
        }
    }

    /// <summary>
    /// Instance wrapper so code that depends on ISigner can reach the static
    /// Signer.CreateCertificateByNameAndExpiration.
    /// </summary>
    public class SignerAdapter : ISigner
    {
        public Certificate CreateCertificateByNameAndExpiration(Core.LocalConfigs.CertificateConfigModel certificate)
        {
            return Signer.CreateCertificateByNameAndExpiration(certificate);
        }
    }
}
