using System.Collections.Generic;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Data
{
    /// <summary>
    /// Provides a structured way to access the VC++ dependency data.
    /// This class can serve as the single reference point for dependency information.
    /// </summary>
    public class VCRedistDependencyData
    {
        /// <summary>
        /// The list of all VC++ dependencies that VelraNo manages and is aware of.
        /// </summary>
        public static readonly List<VCRedistDependencyModel> Dependencies = new()
        {
            new VCRedistDependencyModel
            {
                // The first two entries share this category, pairing VC11 with VC14Plus. Only the
                // VC14Plus entry sets RequiredVcBuildNumber (30704), and the rest leave it at its
                // default. Every entry except this one leaves MajorVersion null.
                Category = daa.eqy.pv(),
                MajorVersion = daa.eqy.ayF(),
                RequiredVcVersion = VCRedistVersion.VC11,
                VcName = daa.eqy.bfI()
            },

            new VCRedistDependencyModel
            {
                Category = daa.eqy.pv(),
                MajorVersion = null,
                RequiredVcVersion = VCRedistVersion.VC14Plus,
                RequiredVcBuildNumber = 30704,
                VcName = daa.eqy.bfi()
            },

            new VCRedistDependencyModel
            {
                Category = daa.eqy.ayy(),
                MajorVersion = null,
                RequiredVcVersion = VCRedistVersion.VC10,
                VcName = daa.eqy.bfJ()
            },

            new VCRedistDependencyModel
            {
                Category = daa.eqy.azM(),
                MajorVersion = null,
                RequiredVcVersion = VCRedistVersion.VC12,
                VcName = daa.eqy.bfj()
            }
        };
    }
}
