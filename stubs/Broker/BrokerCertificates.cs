// Stand-in for the broker's TLS set-up: the public CA and the server certificate the real broker host has.
// Here a test CA and a server certificate for 127.0.0.1 / localhost are made at start, and .NET is made to trust
// the CA through SSL_CERT_FILE, so the app's strict certificate check (SslPolicyErrors.None, revocation checked
// online) stays in force: the certificate names a CRL on loopback, served by the broker's HTTP side.
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Broker
{
    public static class BrokerCertificates
    {
        public const string CaFileName = "ca.pem";
        public const string CaKeyFileName = "ca.pfx";
        public const string ServerFileName = "server.pfx";

        /// <summary>
        /// Makes a test CA in folder unless one is there (ca.pem, and ca.pfx with its key), then a new server certificate
        /// signed by it for localhost, 127.0.0.1 and ::1 (server.pfx, no password), whose CRL distribution point is crlUrl
        /// (the app checks revocation online: BuildCrl gives what that URL must serve). Returns the full path of ca.pem.
        /// </summary>
        public static string Generate(string folder, string crlUrl)
        {
            Directory.CreateDirectory(folder);
            var caPath = Path.GetFullPath(Path.Combine(folder, CaFileName));
            var notBefore = DateTimeOffset.UtcNow.AddDays(-1);
            var notAfter = DateTimeOffset.UtcNow.AddYears(2);

            using var ca = LoadOrCreateCa(folder, caPath, notBefore, notAfter);
            using var serverKey = RSA.Create(2048);
            var serverRequest = new CertificateRequest("CN=localhost", serverKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddDnsName("localhost");
            san.AddIpAddress(IPAddress.Loopback);
            san.AddIpAddress(IPAddress.IPv6Loopback);
            serverRequest.CertificateExtensions.Add(san.Build());
            serverRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            serverRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            serverRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            serverRequest.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
            serverRequest.CertificateExtensions.Add(CertificateRevocationListBuilder.BuildCrlDistributionPointExtension(new[] { crlUrl }));
            using var signed = serverRequest.Create(ca, notBefore, notAfter.AddDays(-1), NewSerial());
            using var server = signed.CopyWithPrivateKey(serverKey);
            File.WriteAllBytes(Path.Combine(folder, ServerFileName), server.Export(X509ContentType.Pfx));
            return caPath;
        }

        static X509Certificate2 LoadOrCreateCa(string folder, string caPath, DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            var keyPath = Path.Combine(folder, CaKeyFileName);
            if (File.Exists(caPath) && File.Exists(keyPath))
                return X509CertificateLoader.LoadPkcs12FromFile(keyPath, null, X509KeyStorageFlags.Exportable);

            using var caKey = RSA.Create(2048);
            // A name of its own per CA: .NET keeps downloaded CRLs on disk by issuer.
            var caRequest = new CertificateRequest("CN=Broker Test CA " + Convert.ToHexString(NewSerial()), caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            caRequest.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caRequest.PublicKey, false));
            var ca = caRequest.CreateSelfSigned(notBefore, notAfter.AddYears(1));
            File.WriteAllBytes(keyPath, ca.Export(X509ContentType.Pfx));
            File.WriteAllText(caPath, ca.ExportCertificatePem() + "\n");
            return ca;
        }

        static byte[] NewSerial()
        {
            var serial = new byte[16];
            RandomNumberGenerator.Fill(serial);
            serial[0] &= 0x7F;
            return serial;
        }

        /// <summary>The server certificate with its key, as written by Generate.</summary>
        public static X509Certificate2 LoadServerCertificate(string folder)
        {
            return X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(folder, ServerFileName), null, X509KeyStorageFlags.Exportable);
        }

        /// <summary>An empty CRL (nothing revoked) signed by the folder's CA, valid for a week: what the CRL URL serves.</summary>
        public static byte[] BuildCrl(string folder)
        {
            using var ca = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(folder, CaKeyFileName), null, X509KeyStorageFlags.Exportable);
            var now = DateTimeOffset.UtcNow;
            return new CertificateRevocationListBuilder().Build(ca, new System.Numerics.BigInteger(now.ToUnixTimeSeconds()), now.AddDays(7), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        [DllImport("libc", SetLastError = true)]
        static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// Points SSL_CERT_FILE at caPath for this process. .NET on Linux reads it through OpenSSL, i.e. from the native
        /// environment (Environment.SetEnvironmentVariable alone does not reach it), and only once, at the first
        /// certificate chain it builds: call this before the process makes its first TLS connection.
        /// The system's certificate folder (SSL_CERT_DIR, /etc/ssl/certs) stays trusted too.
        /// </summary>
        public static void TrustCa(string caPath)
        {
            Environment.SetEnvironmentVariable("SSL_CERT_FILE", caPath);
            if (!OperatingSystem.IsWindows())
                setenv("SSL_CERT_FILE", caPath, 1);
        }
    }
}
