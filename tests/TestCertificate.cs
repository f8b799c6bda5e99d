/*
 * Makes a self-signed RSA certificate with openssl in a temporary folder, converts it to PKCS#12
 * and adds it with its private key to CurrentUser/My through certmgr. It then checks that a CMS
 * signature can be computed with the stored copy. If that fails, the store entry and the key-pair
 * files certmgr wrote are removed and a new certificate is made, with the fifth failure throwing.
 * Dispose undoes the last try and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// A self-signed certificate made for this run with openssl and put with its private key into
    /// CurrentUser/My by Mono's certmgr; Dispose takes both out again.
    /// </summary>
    public sealed class TestCertificate : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "amp-certificate-" + Guid.NewGuid().ToString("N"));
        private readonly string keyPairsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "keypairs");
        /// <summary>
        /// Holds the key-pair files that appeared during the latest certmgr run only, because each
        /// try replaces it, so cleanup never touches key pairs that existed before.
        /// </summary>
        private string[] newKeyPairs = new string[0];

        public TestCertificate()
        {
            Directory.CreateDirectory(folder);
            // Mono cannot sign ("missing CRT") with a few stored keys in a hundred (each one seen
            // had a private number starting with a zero byte): such a key is made again.
            for (var attempt = 1; !TryCreate(); attempt++)
            {
                RemoveFromStore();
                if (attempt == 5)
                    throw new InvalidOperationException("No test certificate that Mono signs with.");
            }

            // The expiration string is in local time and is parsed back under the current culture.
            Model = new CertificateConfigModel { Name = Certificate.Subject, ExpirationDate = DateTime.Parse(Certificate.GetExpirationDateString()) };
        }

        public X509Certificate2 Certificate { get; private set; }

        /// <summary>The certificate as the config names it (subject and expiration).</summary>
        public CertificateConfigModel Model { get; }

        private bool TryCreate()
        {
            // The key is written without a passphrase (-nodes), and the random CN gives every
            // certificate a distinct subject, so the Model name differs from run to run.
            Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 30 -keyout key.pem -out cert.pem -subj \"/CN=AMP test signer {Guid.NewGuid():N}/O=Test\"");
            // Mono reads a PKCS#12 file of OpenSSL 3 only with these older algorithms.
            Run("openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            // Snapshot of existing key-pair files; the difference after certmgr runs gives the
            // files this try created.
            var keyPairsBefore = Directory.Exists(keyPairsFolder) ? Directory.GetFiles(keyPairsFolder) : new string[0];
            Run("certmgr", "-add -c -p test My cert.pfx");
            newKeyPairs = Directory.GetFiles(keyPairsFolder).Except(keyPairsBefore).ToArray();
            // Loaded from PEM, this object has no private key; signing below uses the store copy,
            // found by thumbprint.
            Certificate = new X509Certificate2(Path.Combine(folder, "cert.pem"));

            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                try
                {
                    // Signing one byte is enough to show whether Mono can use the stored key; a
                    // CryptographicException means it cannot.
                    new SignedCms(new ContentInfo(new byte[] { 1 })).ComputeSignature(new CmsSigner(store.Certificates.Find(X509FindType.FindByThumbprint, Certificate.Thumbprint, false)[0]));
                    return true;
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
        }

        private void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments)
                   {
                       WorkingDirectory = folder,
                       UseShellExecute = false,
                       RedirectStandardOutput = true,
                       RedirectStandardError = true
                   }))
            {
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither pipe can fill and stall the child process.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{program} {arguments} failed ({process.ExitCode}): {output} {error.Result}");
            }
        }

        private void RemoveFromStore()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Remove(Certificate);
            }

            foreach (var keyPair in newKeyPairs)
                File.Delete(keyPair);
        }

        public void Dispose()
        {
            RemoveFromStore();
            // A recursive delete removes key.pem, cert.pem and cert.pfx along with the folder.
            Directory.Delete(folder, true);
        }
    }
}
