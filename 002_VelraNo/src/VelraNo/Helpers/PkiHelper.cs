using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace VelraNo.Helpers
{
    /// <summary>
    /// The app's small PKI (BouncyCastle): one private root CA (ECC P-384) kept under
    /// <c>basePath/ssl/private/CA</c>, and PEM certificates signed by it — site certificates in
    /// <c>&lt;dir&gt;/tls-certs/&lt;domain&gt;/&lt;domain&gt;.crt|.key</c> and client / code-signing / S/MIME
    /// certificates (with a password-protected .p12) for the Add-certificate page.
    /// </summary>
    public class PkiHelper
    {
        private const string LogTag = nameof(PkiHelper);

        private const string CaCommonName = "VelraNo Private CA ECC Root";
        private const string CaOrganization = "VelraNo";
        private const string CaOrganizationalUnit = "VelraNo Development CA";
        private const CertificateKeyLength CaKeyLength = CertificateKeyLength.ECC384;
        private const int CaValidityYears = 20;

        // Browsers refuse server certificates from user-installed roots that live longer than 825 days.
        private const int ServerValidityDays = 825;
        private const int UserValidityDays = 3 * 365;

        private static readonly object PkiLock = new object();
        private static readonly SecureRandom Random = new SecureRandom();

        private readonly string _directory;

        private enum CertificateKind
        {
            Server,
            Client,
            CodeSigning,
            Smime,
        }

        /// <summary>What GetCertificateInfo reads from a certificate file; the fields of an SslModel row.</summary>
        public class CertificateDetails
        {
            public string SerialNumber { get; set; } = string.Empty;

            public DateTime IssuedAt { get; set; }

            public DateTime ExpiresAt { get; set; }

            /// <summary>"ECDSA" or "RSA" (the AddCertificateModel wording).</summary>
            public string AlgorithmType { get; set; } = string.Empty;

            /// <summary>Curve name ("secp384r1") or RSA modulus size ("2048").</summary>
            public string KeyLength { get; set; } = string.Empty;

            /// <summary>A <see cref="CertificationStatus"/> value.</summary>
            public string CertStatus { get; set; } = string.Empty;

            public string CommonName { get; set; } = string.Empty;

            public string Issuer { get; set; } = string.Empty;

            public List<string> Sans { get; set; } = new List<string>();
        }

        /// <param name="dir">Folder that receives the issued certificates (tls-certs/… below it).</param>
        public PkiHelper(string dir)
        {
            _directory = Path.GetFullPath(string.IsNullOrWhiteSpace(dir) ? CaRootDirectory : dir);
        }

        /// <summary>Folder of the app's one private CA: basePath/ssl/private/CA.</summary>
        public static string CaDirectory => Path.Combine(CaRootDirectory, HelperClass.Ca_Dir);

        public static string CaCertFile => Path.Combine(CaDirectory, HelperClass.Server_Ca_Cert);

        public static string CaKeyFile => Path.Combine(CaDirectory, HelperClass.Server_Ca_Key);

        private static string CaRootDirectory => Path.GetFullPath(
            Path.Combine(AppSettings.basePath, Constants.kCaBaseDir, Constants.kPemDir));

        /// <summary>Where the site certificate of <paramref name="domain"/> lives below <paramref name="dir"/>.</summary>
        public static (string certFile, string keyFile) GetTlsCertFilePaths(string? dir, string domain)
        {
            var name = SafeFileName(domain);
            var folder = Path.Combine(dir ?? string.Empty, HelperClass.Tls_Certs_Dir, name);
            return (Path.Combine(folder, name + HelperClass.Server_Pem),
                Path.Combine(folder, name + HelperClass.Server_Key));
        }

        #region Private CA

        /// <summary>
        /// Creates the private root CA unless a usable one exists already (an existing root is kept,
        /// since every issued certificate chains to it).
        /// </summary>
        public void MakePrivateCA()
        {
            lock (PkiLock)
            {
                if (TryLoadCa(out _, out _))
                {
                    DebugLog.Log($"Private CA already present: {CaCertFile}", LogTag, LogTag);
                    return;
                }

                CreateCa();
            }
        }

        private static void CreateCa()
        {
            var keyPair = GenerateKeyPair(CertificateAlgorithmType.ECC, CaKeyLength);
            var subject = new X509Name(new List<DerObjectIdentifier> { X509Name.CN, X509Name.O, X509Name.OU },
                new List<string> { CaCommonName, CaOrganization, CaOrganizationalUnit });
            var now = DateTime.UtcNow;

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(NewSerialNumber());
            generator.SetIssuerDN(subject);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(now.AddDays(-1));
            generator.SetNotAfter(now.AddYears(CaValidityYears));
            generator.SetPublicKey(keyPair.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(0));
            generator.AddExtension(X509Extensions.KeyUsage, true,
                new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false,
                X509ExtensionUtilities.CreateSubjectKeyIdentifier(keyPair.Public));

            var signature = CaKeyLength.ToBouncyCastleSignatureAlgorithm(CertificateAlgorithmType.ECC);
            var caCert = generator.Generate(new Asn1SignatureFactory(signature, keyPair.Private, Random));

            Directory.CreateDirectory(CaDirectory);
            WriteKeyFile(CaKeyFile, ToPem(new Pkcs8Generator(keyPair.Private)));
            File.WriteAllText(CaCertFile, ToPem(caCert));
            DebugLog.Log($"Private CA created: {CaCertFile} (serial {caCert.SerialNumber.ToString(16).ToUpperInvariant()})", LogTag, LogTag);
        }

        /// <summary>
        /// Puts the private root CA into the current user's Windows Root store.
        /// Returns true when it was added; false when it was there already, when it could not be
        /// added, or on other systems (which have no Windows certificate store).
        /// </summary>
        public bool InstallCertificatesToWindowsStore()
        {
            if (!OperatingSystem.IsWindows())
            {
                DebugLog.Log("InstallCertificatesToWindowsStore: no Windows certificate store on this system, nothing installed", LogTag, LogTag);
                return false;
            }

            if (!File.Exists(CaCertFile))
            {
                DebugLog.Log($"InstallCertificatesToWindowsStore: CA certificate missing: {CaCertFile}", LogTag, LogTag);
                return false;
            }

            try
            {
                using var caCert = X509Certificate2.CreateFromPem(File.ReadAllText(CaCertFile));
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, caCert.Thumbprint, false).Count > 0)
                {
                    return false;
                }

                store.Add(caCert);
                DebugLog.Log($"InstallCertificatesToWindowsStore: CA {caCert.Thumbprint} added to CurrentUser\\Root", LogTag, LogTag);
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"InstallCertificatesToWindowsStore failed: {ex.Message}", LogTag, LogTag);
                return false;
            }
        }

        /// <summary>
        /// True when the private CA exists and is usable and, on Windows, trusted by the current user
        /// (it is installed into the store here when it is not yet). False when the CA still has to be made.
        /// </summary>
        public bool CheckAndInstallUserCARootCertIfNeeded()
        {
            lock (PkiLock)
            {
                if (!TryLoadCa(out _, out _))
                {
                    return false;
                }
            }

            if (!OperatingSystem.IsWindows())
            {
                return true;
            }

            try
            {
                using var caCert = X509Certificate2.CreateFromPem(File.ReadAllText(CaCertFile));
                using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                if (store.Certificates.Find(X509FindType.FindByThumbprint, caCert.Thumbprint, false).Count > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"CheckAndInstallUserCARootCertIfNeeded: reading the store failed: {ex.Message}", LogTag, LogTag);
            }

            return InstallCertificatesToWindowsStore();
        }

        #endregion

        #region Issuing

        /// <summary>
        /// Issues a site (TLS server) certificate for <paramref name="domains"/> (the first one names the files,
        /// see <see cref="GetTlsCertFilePaths"/>), signed by the private CA, which is made first if needed.
        /// </summary>
        public bool RequestPrivateCert(string name, List<string> domains, CertificateAlgorithmType algorithmType,
            CertificateKeyLength keyLength, int? validDays = null)
        {
            try
            {
                var names = SplitList(domains);
                if (names.Count == 0)
                {
                    DebugLog.Log($"RequestPrivateCert: no domain given for '{name}'", LogTag, LogTag);
                    return false;
                }

                var (certFile, keyFile) = GetTlsCertFilePaths(_directory, names[0]);
                var commonName = string.IsNullOrWhiteSpace(name) ? names[0] : name.Trim();
                Issue(CertificateKind.Server, commonName, names, algorithmType,
                    NormalizeKeyLength(algorithmType, keyLength), validDays ?? ServerValidityDays,
                    certFile, keyFile, null, null, _directory);
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"RequestPrivateCert for '{name}' failed: {ex.Message}{Environment.NewLine}{ex.StackTrace}", LogTag, LogTag);
                return false;
            }
        }

        /// <summary>
        /// Issues the certificate that the Add-certificate page describes, below <paramref name="dir"/>:
        /// a site certificate for "local development"/server purposes, otherwise a client, code-signing or
        /// S/MIME certificate whose key is encrypted with the model's password and also bundled as .p12.
        /// Returns (null, "", "") when issuing fails.
        /// </summary>
        public (CertificateDetails? details, string certFile, string keyFile) RequestCertificate(AddCertificateModel model, string dir)
        {
            try
            {
                var outputRoot = Path.GetFullPath(string.IsNullOrWhiteSpace(dir) ? _directory : dir);
                var kind = ResolveKind(model.UsagePurpose, model.Domains, model.EmailAddress);
                var (algorithmType, keyLength) = ParseAlgorithm(model.AlgorithmType, model.KeyLength);
                var commonName = (model.CommonName ?? string.Empty).Trim();

                string certFile;
                string keyFile;
                if (kind == CertificateKind.Server)
                {
                    var domains = SplitList(model.Domains);
                    if (domains.Count == 0 && commonName.Length > 0)
                    {
                        domains.Add(commonName);
                    }
                    if (domains.Count == 0)
                    {
                        DebugLog.Log("RequestCertificate: no domain given", LogTag, LogTag);
                        return (null, string.Empty, string.Empty);
                    }

                    (certFile, keyFile) = GetTlsCertFilePaths(outputRoot, domains[0]);
                    Issue(kind, commonName.Length > 0 ? commonName : domains[0], domains, algorithmType, keyLength,
                        ServerValidityDays, certFile, keyFile, null, null, outputRoot);
                }
                else
                {
                    var names = SplitList(model.EmailAddress);
                    if (commonName.Length == 0)
                    {
                        commonName = names.FirstOrDefault() ?? string.Empty;
                    }
                    if (commonName.Length == 0)
                    {
                        DebugLog.Log("RequestCertificate: no common name given", LogTag, LogTag);
                        return (null, string.Empty, string.Empty);
                    }

                    var (folder, marker) = kind switch
                    {
                        CertificateKind.CodeSigning => (HelperClass.Code_Certs_Dir, "code"),
                        CertificateKind.Smime => (HelperClass.Smime_Certs_Dir, HelperClass.SMIME),
                        _ => (HelperClass.Client_Certs_Dir, "client"),
                    };
                    var fileName = SafeFileName(commonName);
                    var certFolder = Path.Combine(outputRoot, folder, fileName);
                    certFile = Path.Combine(certFolder, $"{fileName}.{marker}{HelperClass.Cert_Pem_Suffix}");
                    keyFile = Path.Combine(certFolder, $"{fileName}.{marker}{HelperClass.Key_Pem_Suffix}");
                    var p12File = Path.Combine(certFolder, $"{fileName}.{marker}{HelperClass.P12_Suffix}");
                    Issue(kind, commonName, names, algorithmType, keyLength, UserValidityDays,
                        certFile, keyFile, string.IsNullOrEmpty(model.Password) ? null : model.Password, p12File, outputRoot);
                }

                var details = GetCertificateInfo(certFile);
                if (details == null)
                {
                    return (null, string.Empty, string.Empty);
                }

                DebugLog.Log($"RequestCertificate: issued {kind} certificate '{commonName}' -> {certFile}", LogTag, LogTag);
                return (details, certFile, keyFile);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"RequestCertificate failed: {ex.Message}{Environment.NewLine}{ex.StackTrace}", LogTag, LogTag);
                return (null, string.Empty, string.Empty);
            }
        }

        private static void Issue(CertificateKind kind, string commonName, IReadOnlyList<string> names,
            CertificateAlgorithmType algorithmType, CertificateKeyLength keyLength, int validDays,
            string certFile, string keyFile, string? password, string? p12File, string outputRoot)
        {
            lock (PkiLock)
            {
                if (!TryLoadCa(out var caCert, out var caKey))
                {
                    CreateCa();
                    if (!TryLoadCa(out caCert, out caKey))
                    {
                        throw new InvalidOperationException($"The private CA could not be made in {CaDirectory}");
                    }
                }

                var keyPair = GenerateKeyPair(algorithmType, keyLength);

                var oids = new List<DerObjectIdentifier> { X509Name.CN, X509Name.O };
                var values = new List<string> { commonName, CaOrganization };
                var email = names.FirstOrDefault(n => n.Contains('@'));
                if (kind != CertificateKind.Server && email != null)
                {
                    oids.Add(X509Name.EmailAddress);
                    values.Add(email);
                }

                var now = DateTime.UtcNow;
                var notAfter = now.AddDays(validDays > 0 ? validDays : ServerValidityDays);
                if (notAfter > caCert!.NotAfter.ToUniversalTime())
                {
                    notAfter = caCert.NotAfter.ToUniversalTime();
                }

                var generator = new X509V3CertificateGenerator();
                generator.SetSerialNumber(NewSerialNumber());
                generator.SetIssuerDN(caCert.SubjectDN);
                generator.SetSubjectDN(new X509Name(oids, values));
                generator.SetNotBefore(now.AddMinutes(-5));
                generator.SetNotAfter(notAfter);
                generator.SetPublicKey(keyPair.Public);
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsageOf(kind, algorithmType)));
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(PurposesOf(kind)));
                generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false,
                    X509ExtensionUtilities.CreateSubjectKeyIdentifier(keyPair.Public));
                generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false,
                    X509ExtensionUtilities.CreateAuthorityKeyIdentifier(caCert.GetPublicKey()));
                var altNames = names.Select(ToGeneralName).Where(n => n != null).Cast<GeneralName>().ToArray();
                if (altNames.Length > 0)
                {
                    generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(altNames));
                }

                var signature = CaKeyLength.ToBouncyCastleSignatureAlgorithm(CertificateAlgorithmType.ECC);
                var cert = generator.Generate(new Asn1SignatureFactory(signature, caKey!, Random));

                Directory.CreateDirectory(Path.GetDirectoryName(certFile)!);
                Directory.CreateDirectory(Path.GetDirectoryName(keyFile)!);
                File.WriteAllText(certFile, ToPem(cert));
                WriteKeyFile(keyFile, password == null
                    ? ToPem(new Pkcs8Generator(keyPair.Private))
                    : ToEncryptedPem(keyPair.Private, password));

                if (p12File != null)
                {
                    WritePkcs12(p12File, commonName, cert, caCert, keyPair.Private, password ?? string.Empty);
                }

                CopyCaCertificateTo(outputRoot);
            }
        }

        #endregion

        #region Reading

        /// <summary>Reads a PEM (or DER) certificate file; the first certificate of a chain file. Null when unreadable.</summary>
        public CertificateDetails? GetCertificateInfo(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    DebugLog.Log($"GetCertificateInfo: file not found: {path}", LogTag, LogTag);
                    return null;
                }

                BcCertificate? cert;
                using (var stream = File.OpenRead(path))
                {
                    cert = new X509CertificateParser().ReadCertificate(stream);
                }
                if (cert == null)
                {
                    DebugLog.Log($"GetCertificateInfo: no certificate in {path}", LogTag, LogTag);
                    return null;
                }

                var details = new CertificateDetails
                {
                    SerialNumber = cert.SerialNumber.ToString(16).ToUpperInvariant(),
                    IssuedAt = cert.NotBefore.ToLocalTime(),
                    ExpiresAt = cert.NotAfter.ToLocalTime(),
                    CommonName = FirstValue(cert.SubjectDN, X509Name.CN) ?? cert.SubjectDN.ToString(),
                    Issuer = FirstValue(cert.IssuerDN, X509Name.CN) ?? cert.IssuerDN.ToString(),
                };

                var now = DateTime.UtcNow;
                details.CertStatus = now > cert.NotAfter.ToUniversalTime()
                    ? CertificationStatus.Expired
                    : now < cert.NotBefore.ToUniversalTime() ? CertificationStatus.Bad : CertificationStatus.New;

                switch (cert.GetPublicKey())
                {
                    case ECPublicKeyParameters ec:
                        details.AlgorithmType = "ECDSA";
                        details.KeyLength = ec.Parameters.Curve.FieldSize switch
                        {
                            256 => CertificateKeyLength.ECC256.ToCurveName(),
                            384 => CertificateKeyLength.ECC384.ToCurveName(),
                            521 => CertificateKeyLength.ECC521.ToCurveName(),
                            var size => size.ToString(),
                        };
                        break;
                    case RsaKeyParameters rsa:
                        details.AlgorithmType = "RSA";
                        details.KeyLength = rsa.Modulus.BitLength.ToString();
                        break;
                    default:
                        details.AlgorithmType = cert.SigAlgName;
                        break;
                }

                var sans = cert.GetSubjectAlternativeNames();
                if (sans != null)
                {
                    foreach (var entry in sans)
                    {
                        if (entry.Count > 1 && entry[1] is string value && value.Length > 0)
                        {
                            details.Sans.Add(value);
                        }
                    }
                }

                return details;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"GetCertificateInfo({path}) failed: {ex.Message}", LogTag, LogTag);
                return null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>Loads the CA; false when it is missing, unreadable, expired or its key does not match.</summary>
        private static bool TryLoadCa(out BcCertificate? caCert, out AsymmetricKeyParameter? caKey)
        {
            caCert = null;
            caKey = null;
            if (!File.Exists(CaCertFile) || !File.Exists(CaKeyFile))
            {
                return false;
            }

            try
            {
                using (var reader = new StreamReader(CaCertFile))
                {
                    caCert = new PemReader(reader).ReadObject() as BcCertificate;
                }
                using (var reader = new StreamReader(CaKeyFile))
                {
                    caKey = new PemReader(reader).ReadObject() switch
                    {
                        AsymmetricCipherKeyPair pair => pair.Private,
                        AsymmetricKeyParameter key when key.IsPrivate => key,
                        _ => null,
                    };
                }

                if (caCert == null || caKey == null)
                {
                    DebugLog.Log($"Private CA in {CaDirectory} is unreadable; it will be made anew", LogTag, LogTag);
                    return false;
                }
                if (DateTime.UtcNow.AddDays(1) > caCert.NotAfter.ToUniversalTime())
                {
                    DebugLog.Log($"Private CA in {CaDirectory} has expired; it will be made anew", LogTag, LogTag);
                    return false;
                }

                // The key must be the one of the certificate: sign and verify a probe.
                var signature = CaKeyLength.ToBouncyCastleSignatureAlgorithm(CertificateAlgorithmType.ECC);
                var probe = new X509V3CertificateGenerator();
                probe.SetSerialNumber(BigInteger.One);
                probe.SetIssuerDN(caCert.SubjectDN);
                probe.SetSubjectDN(caCert.SubjectDN);
                probe.SetNotBefore(DateTime.UtcNow);
                probe.SetNotAfter(DateTime.UtcNow.AddMinutes(1));
                probe.SetPublicKey(caCert.GetPublicKey());
                probe.Generate(new Asn1SignatureFactory(signature, caKey, Random)).Verify(caCert.GetPublicKey());
                return true;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Private CA in {CaDirectory} is not usable ({ex.Message}); it will be made anew", LogTag, LogTag);
                caCert = null;
                caKey = null;
                return false;
            }
        }

        /// <summary>Puts a copy of the CA certificate in &lt;outputRoot&gt;/CA, where the SSL page's export looks for it.</summary>
        private static void CopyCaCertificateTo(string outputRoot)
        {
            try
            {
                var target = Path.GetFullPath(Path.Combine(outputRoot, HelperClass.Ca_Dir, HelperClass.Server_Ca_Cert));
                if (string.Equals(target, Path.GetFullPath(CaCertFile), StringComparison.Ordinal))
                {
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(CaCertFile, target, true);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Copying the CA certificate to {outputRoot} failed: {ex.Message}", LogTag, LogTag);
            }
        }

        private static AsymmetricCipherKeyPair GenerateKeyPair(CertificateAlgorithmType algorithmType, CertificateKeyLength keyLength)
        {
            if (algorithmType == CertificateAlgorithmType.ECC)
            {
                var generator = new ECKeyPairGenerator("EC");
                generator.Init(new ECKeyGenerationParameters(ECNamedCurveTable.GetOid(keyLength.ToCurveName()), Random));
                return generator.GenerateKeyPair();
            }

            var rsa = new RsaKeyPairGenerator();
            rsa.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), Random, keyLength.ToRsaKeySize(), 100));
            return rsa.GenerateKeyPair();
        }

        private static BigInteger NewSerialNumber()
        {
            var bytes = new byte[16];
            Random.NextBytes(bytes);
            bytes[0] = (byte)((bytes[0] & 0x7F) | 0x01);
            return new BigInteger(1, bytes);
        }

        private static int KeyUsageOf(CertificateKind kind, CertificateAlgorithmType algorithmType)
        {
            var exchange = algorithmType == CertificateAlgorithmType.RSA ? KeyUsage.KeyEncipherment : KeyUsage.KeyAgreement;
            return kind switch
            {
                CertificateKind.CodeSigning => KeyUsage.DigitalSignature,
                CertificateKind.Smime => KeyUsage.DigitalSignature | KeyUsage.NonRepudiation | exchange,
                CertificateKind.Client => KeyUsage.DigitalSignature | exchange,
                _ => algorithmType == CertificateAlgorithmType.RSA
                    ? KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment
                    : KeyUsage.DigitalSignature,
            };
        }

        private static KeyPurposeID[] PurposesOf(CertificateKind kind)
        {
            return kind switch
            {
                CertificateKind.CodeSigning => new[] { KeyPurposeID.id_kp_codeSigning },
                CertificateKind.Smime => new[] { KeyPurposeID.id_kp_emailProtection },
                CertificateKind.Client => new[] { KeyPurposeID.id_kp_clientAuth, KeyPurposeID.id_kp_emailProtection },
                _ => new[] { KeyPurposeID.id_kp_serverAuth, KeyPurposeID.id_kp_clientAuth },
            };
        }

        private static GeneralName? ToGeneralName(string name)
        {
            if (name.Contains('@'))
            {
                return new GeneralName(GeneralName.Rfc822Name, name);
            }
            if (IPAddress.TryParse(name, out _))
            {
                return new GeneralName(GeneralName.IPAddress, name);
            }
            // ".example.test" (a leading dot) stands for every subdomain.
            if (name.StartsWith('.') && name.Length > 1)
            {
                name = "*" + name;
            }
            return name.Length > 0 ? new GeneralName(GeneralName.DnsName, name) : null;
        }

        /// <summary>
        /// Maps the usage purpose wordings in use (AddCertificateModel's list, HelperClass, the bridge's
        /// request types) to a kind of certificate; anything naming no other kind is a server certificate.
        /// </summary>
        private static CertificateKind ResolveKind(string? usagePurpose, string? domains, string? emails)
        {
            var usage = (usagePurpose ?? string.Empty).Trim().ToLowerInvariant();
            if (usage.Contains("code"))
            {
                return CertificateKind.CodeSigning;
            }
            if (usage.Contains("smime") || usage.Contains("s/mime") || usage.Contains("encryption"))
            {
                return CertificateKind.Smime;
            }
            if (usage.Contains("server") || usage.Contains("local") || usage.Contains("website") || usage.Contains("tls"))
            {
                return CertificateKind.Server;
            }
            if (usage.Contains("client") || usage.Contains("user") || usage.Contains("mail"))
            {
                return CertificateKind.Client;
            }
            return string.IsNullOrWhiteSpace(domains) && !string.IsNullOrWhiteSpace(emails)
                ? CertificateKind.Client
                : CertificateKind.Server;
        }

        /// <summary>
        /// Reads the algorithm and key length wordings in use: "ECDSA"/"ECC"/"RSA" with curve names
        /// ("prime256v1", "secp384r1"), enum names ("ECC384") or RSA sizes ("2048").
        /// </summary>
        internal static (CertificateAlgorithmType, CertificateKeyLength) ParseAlgorithm(string? algorithm, string? keyLength)
        {
            var alg = (algorithm ?? string.Empty).Trim().ToUpperInvariant();
            var length = (keyLength ?? string.Empty).Trim().ToLowerInvariant();
            int.TryParse(length, out var bits);

            CertificateAlgorithmType type;
            if (alg.Contains("RSA"))
            {
                type = CertificateAlgorithmType.RSA;
            }
            else if (alg.StartsWith("EC"))
            {
                type = CertificateAlgorithmType.ECC;
            }
            else
            {
                type = bits >= 1024 || length.StartsWith("rsa") ? CertificateAlgorithmType.RSA : CertificateAlgorithmType.ECC;
            }

            CertificateKeyLength parsed;
            if (Enum.TryParse(length, true, out CertificateKeyLength named) && !int.TryParse(length, out _))
            {
                parsed = named;
            }
            else if (length is "prime256v1" or "secp256r1" or "p-256" or "ec-256" || (type == CertificateAlgorithmType.ECC && bits == 256))
            {
                parsed = CertificateKeyLength.ECC256;
            }
            else if (length is "secp384r1" or "p-384" or "ec-384" || (type == CertificateAlgorithmType.ECC && bits == 384))
            {
                parsed = CertificateKeyLength.ECC384;
            }
            else if (length is "secp521r1" or "p-521" or "ec-521" || (type == CertificateAlgorithmType.ECC && bits == 521))
            {
                parsed = CertificateKeyLength.ECC521;
            }
            else if (bits >= 4096)
            {
                parsed = CertificateKeyLength.RSA4096;
            }
            else if (bits >= 3072)
            {
                parsed = CertificateKeyLength.RSA3072;
            }
            else
            {
                parsed = type == CertificateAlgorithmType.RSA ? CertificateKeyLength.RSA2048 : CertificateKeyLength.ECC384;
            }

            return (type, NormalizeKeyLength(type, parsed));
        }

        /// <summary>A key length that fits the algorithm (callers sometimes pass ECC384 with RSA).</summary>
        private static CertificateKeyLength NormalizeKeyLength(CertificateAlgorithmType type, CertificateKeyLength keyLength)
        {
            var isEcc = keyLength is CertificateKeyLength.ECC256 or CertificateKeyLength.ECC384 or CertificateKeyLength.ECC521;
            if (type == CertificateAlgorithmType.ECC)
            {
                return isEcc ? keyLength : CertificateKeyLength.ECC384;
            }
            return isEcc ? CertificateKeyLength.RSA2048 : keyLength;
        }

        private static List<string> SplitList(IEnumerable<string>? items)
        {
            return (items ?? Enumerable.Empty<string>())
                .SelectMany(item => (item ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(item => item.Trim())
                .Where(item => item.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static List<string> SplitList(string? items)
        {
            return SplitList(new[] { items ?? string.Empty });
        }

        private static string SafeFileName(string? name)
        {
            var value = (name ?? string.Empty).Trim().Replace('*', '_');
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(invalid, '_');
            }
            return value;
        }

        private static string? FirstValue(X509Name name, DerObjectIdentifier oid)
        {
            var values = name.GetValueList(oid);
            return values.Count > 0 ? values[0] : null;
        }

        private static string ToPem(object value)
        {
            using var writer = new StringWriter();
            var pemWriter = new PemWriter(writer);
            pemWriter.WriteObject(value);
            pemWriter.Writer.Flush();
            return writer.ToString();
        }

        /// <summary>PKCS#8 PEM encrypted with the password (PBES2, AES-256-CBC).</summary>
        private static string ToEncryptedPem(AsymmetricKeyParameter key, string password)
        {
            var pkcs8 = PrivateKeyInfoFactory.CreatePrivateKeyInfo(key).GetEncoded();
            using System.Security.Cryptography.AsymmetricAlgorithm algorithm = key is RsaKeyParameters
                ? System.Security.Cryptography.RSA.Create()
                : System.Security.Cryptography.ECDsa.Create();
            algorithm.ImportPkcs8PrivateKey(pkcs8, out _);
            return algorithm.ExportEncryptedPkcs8PrivateKeyPem(password, new System.Security.Cryptography.PbeParameters(
                System.Security.Cryptography.PbeEncryptionAlgorithm.Aes256Cbc,
                System.Security.Cryptography.HashAlgorithmName.SHA256, 100_000)) + Environment.NewLine;
        }

        private static void WriteKeyFile(string path, string pem)
        {
            File.WriteAllText(path, pem);
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }

        private static void WritePkcs12(string path, string alias, BcCertificate cert, BcCertificate caCert,
            AsymmetricKeyParameter key, string password)
        {
            var store = new Pkcs12StoreBuilder()
                .SetKeyAlgorithm(NistObjectIdentifiers.IdAes256Cbc, PkcsObjectIdentifiers.IdHmacWithSha256)
                .SetCertAlgorithm(NistObjectIdentifiers.IdAes256Cbc, PkcsObjectIdentifiers.IdHmacWithSha256)
                .Build();
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(key),
                new[] { new X509CertificateEntry(cert), new X509CertificateEntry(caCert) });
            using var stream = new MemoryStream();
            store.Save(stream, password.ToCharArray(), Random);
            File.WriteAllBytes(path, stream.ToArray());
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }

        #endregion
    }
}
