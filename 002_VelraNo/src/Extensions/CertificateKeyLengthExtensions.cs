/*
 * Maps a CertificateKeyLength value to what key generation and signing need: an elliptic-curve
 * name, an RSA modulus size in bits, or a signature algorithm string in BouncyCastle naming.
 */
using System;

namespace VelraNo.Utils
{
    public static class CertificateKeyLengthExtensions
    {
        public static string ToCurveName(this CertificateKeyLength keyLength)
        {
            // Only the three ECC members map to a curve, and RSA members or any other value throw,
            // so callers must pick by algorithm type first.
            return keyLength switch
            {
                CertificateKeyLength.ECC256 => "secp256r1",
                CertificateKeyLength.ECC384 => "secp384r1",
                CertificateKeyLength.ECC521 => "secp521r1",
                _ => throw new ArgumentOutOfRangeException(nameof(keyLength), "Invalid ECC key length")
            };
        }

        public static int ToRsaKeySize(this CertificateKeyLength keyLength)
        {
            // Works like ToCurveName: only the RSA members yield a size, and anything else throws.
            return keyLength switch
            {
                CertificateKeyLength.RSA2048 => 2048,
                CertificateKeyLength.RSA3072 => 3072,
                CertificateKeyLength.RSA4096 => 4096,
                _ => throw new ArgumentOutOfRangeException(nameof(keyLength), "Invalid RSA key length")
            };
        }

        /// <summary>
        /// Digest strength grows with key size, so ECC384 gives SHA384WITHECDSA; a length that does
        /// not match the algorithm never throws here but falls back to SHA-256.
        /// </summary>
        public static string ToBouncyCastleSignatureAlgorithm(this CertificateKeyLength keyLength, CertificateAlgorithmType algorithmType)
        {
            if (algorithmType == CertificateAlgorithmType.ECC)
            {
                return keyLength switch
                {
                    CertificateKeyLength.ECC256 => "SHA256WITHECDSA",
                    CertificateKeyLength.ECC384 => "SHA384WITHECDSA",
                    CertificateKeyLength.ECC521 => "SHA512WITHECDSA",
                    _ => "SHA256WITHECDSA"
                };
            }
            else
            {
                return keyLength switch
                {
                    CertificateKeyLength.RSA2048 => "SHA256WITHRSA",
                    CertificateKeyLength.RSA3072 => "SHA384WITHRSA",
                    CertificateKeyLength.RSA4096 => "SHA512WITHRSA",
                    _ => "SHA256WITHRSA"
                };
            }
        }
    }
}
