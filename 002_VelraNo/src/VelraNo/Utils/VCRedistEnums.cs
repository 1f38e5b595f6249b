/*
 * Declares two redistributable architectures and five versions, listed VC9 through VC14Plus.
 */
namespace VelraNo.Utils
{
    public enum VCRedistArchitecture
    {
        x86,
        x64,
    }

    public enum VCRedistVersion
    {
        VC9,
        VC10,
        VC11,
        VC12,
        VC14Plus,
    }
}
