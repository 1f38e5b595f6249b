/*
 * Declares certificate options: two algorithms, six key lengths whose names carry their algorithm,
 * two repair actions and four usage purposes.
 */
namespace VelraNo.Utils
{
    public enum CertificateAlgorithmType
    {
        ECC,
        RSA,
    }

    public enum CertificateKeyLength
    {
        ECC256,
        ECC384,
        ECC521,
        RSA2048,
        RSA3072,
        RSA4096,
    }

    public enum CertificateRepairAction
    {
        Reissue,
        FixPathOnly,
    }

    public enum CertificateUsagePurpose
    {
        TLS,
        SMIME,
        Code,
        Document,
    }
}
