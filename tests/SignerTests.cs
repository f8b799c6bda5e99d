/*
 * Tests Signer against the shared TestCertificate fixture, whose X509 certificate is the expected
 * result and whose Model is what Signer receives. Attached signatures must decode, verify and
 * carry the UTF-8 text and signer thumbprint. Detached signatures must verify only against the
 * exact bytes signed. The store listing must expose the fixture by subject, and an unknown subject
 * must raise SignerException.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using Brarovo.Front.Api.AlcoholMarkingPlugin.ChestnyZnak.Helpers;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.Exceptions;
using Brarovo.Front.Api.AlcoholMarkingPlugin.Core.LocalConfigs;
using Xunit;

namespace Brarovo.Front.Api.AlcoholMarkingPlugin.Tests
{
    /// <summary>
    /// In the Container collection so that no other test certificate comes and goes meanwhile.
    /// </summary>
    [Collection("Container")]
    public sealed class SignerTests : IClassFixture<TestCertificate>
    {
        private readonly TestCertificate certificate;

        public SignerTests(TestCertificate certificate)
        {
            this.certificate = certificate;
        }

        [Fact]
        public void AttachedSignatureVerifiesAndCarriesTheText()
        {
            const string text = "Challenge: проверка подписи";

            var cms = new SignedCms();
            cms.Decode(Convert.FromBase64String(Signer.GetSignedString(text, certificate.Model)));

            // Passing true verifies the signature alone and skips chain building, which a
            // self-issued test certificate would fail.
            cms.CheckSignature(true);
            Assert.Equal(Encoding.UTF8.GetBytes(text), cms.ContentInfo.Content);
            Assert.Equal(certificate.Certificate.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);
        }

        [Fact]
        public void DetachedSignatureVerifiesOverTheSignedTextOnly()
        {
            const string json = "{\"participantInn\":\"7700000000\"}";
            // The third argument true asks for a detached signature, so the text must be supplied
            // again as content before decoding.
            var signature = Convert.FromBase64String(Signer.GetSignedString(json, certificate.Model, true));

            var cms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(json)), true);
            cms.Decode(signature);
            cms.CheckSignature(true);

            // Turning each '7' into '8' gives "8800000000", so the digest no longer matches and
            // verification must throw.
            var changed = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(json.Replace('7', '8'))), true);
            changed.Decode(signature);
            Assert.ThrowsAny<CryptographicException>(() => changed.CheckSignature(true));
        }

        [Fact]
        public void StoreListsTheCertificateAndFindsItBySubject()
        {
            // Single also fails if the store holds two certificates with this subject.
            var listed = Signer.GetSignerCertificates().Single(c => c.FullSubjectName == certificate.Certificate.SubjectName.Name);

            Assert.StartsWith("AMP test signer ", listed.Name);
            Assert.Equal(certificate.Certificate.NotAfter, listed.ExpirationDate);
            Assert.Equal(certificate.Certificate.Thumbprint, Signer.GetSignerCert(certificate.Model).Thumbprint);
        }

        [Fact]
        public void UnknownCertificateGivesSignerException()
        {
            // The "N" format adds 32 hyphenless hex digits, so no stored certificate should match.
            var unknown = new CertificateConfigModel { Name = "CN=Nobody " + Guid.NewGuid().ToString("N") };

            Assert.Throws<SignerException>(() => Signer.GetSignedString("text", unknown));
        }
    }
}
