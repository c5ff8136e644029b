// Stand-in for the search service's TLS certificate: the Azure Search client accepts only https
// endpoints, so the hub also listens with a self-signed certificate for 127.0.0.1 and localhost,
// made once and kept in a file, and added to the current user's trusted roots so clients here accept it.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ContentHub;

public static class HubCertificate
{
    public static X509Certificate2 Load(string file, bool trust)
    {
        if (!File.Exists(file))
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=ContentHub localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, made.Export(X509ContentType.Pfx));
        }
        var certificate = X509CertificateLoader.LoadPkcs12FromFile(file, null);
        if (trust)
        {
            try
            {
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
                    store.Add(X509CertificateLoader.LoadCertificate(certificate.Export(X509ContentType.Cert)));
            }
            catch (CryptographicException e)
            {
                Console.Error.WriteLine("ContentHub could not trust its certificate: " + e.Message);
            }
        }
        return certificate;
    }
}
