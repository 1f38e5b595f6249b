/*
 * Checks an Ed25519 signature over newline-joined canonical text built from a license's fields.
 * The hex public key defaults to the embedded production key. Canonical fixes the field order,
 * sorts features and uses empty text for missing optional fields, so signer and verifier build the
 * same string. Any exception during verification returns false.
 */
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using VelraNo.Models;

namespace VelraNo.Services.Entitlement;

public static class LicenseVerifier
{
    public const string ProductionPublicKeyHex = "630772c7ed221575a53daaa193867b68505516d804a4be94b972d865c9bab436";

    public static string Canonical(EntitlementLicense license)
    {
        // Ordinal sorting makes the signed text independent of feature order; ["b","a"] and
        // ["a","b"] both give "a,b".
        var features = license.Features.OrderBy(static feature => feature, StringComparer.Ordinal);
        
        return string.Join("\n", new[] {
            Strings.F_daa_models_EntitlementLicense_v1,
            license.Tier,
            license.PlanStatus ?? "",
            string.Join(",", features),
            license.ExpiresAt ?? "",
            license.MachineFingerprint ?? "",
            license.Nonce
        });
    }

    public static bool Verify(EntitlementLicense license, string publicKeyHex = ProductionPublicKeyHex)
    {
        try
        {
            // The key must have 64 hex characters, the production key's length, and the signature
            // 128. These match 32-byte Ed25519 public keys and 64-byte signatures, and surrounding
            // whitespace is ignored.
            if (publicKeyHex.Trim().Length != ProductionPublicKeyHex.Length || license.Signature.Trim().Length != 128)
            {
                return false;
            }

            var key = new Ed25519PublicKeyParameters(HexToBytes(publicKeyHex), 0);
            var verifier = new Ed25519Signer();
            verifier.Init(false, key);
            var data = Encoding.UTF8.GetBytes(Canonical(license));
            verifier.BlockUpdate(data, 0, data.Length);

            return verifier.VerifySignature(HexToBytes(license.Signature));
        }
        catch
        {
            return false;
        }
    }

    private static byte[] HexToBytes(string hex)
    {
        hex = hex.Trim();
        // Each pair of hex characters becomes one byte; for example "0aFF" gives {0x0A, 0xFF}.
        // Convert.ToByte throws on non-hex characters, and Verify's catch turns that into false.
        var bytes = new byte[hex.Length / 2];
        for (var i = 0; i < bytes.Length; i++)
        {
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        }
        return bytes;
    }
}
