/*
 * Describes one developer role offered by the wizard: its key, display text, an icon name and the
 * packages recommended for it.
 */
using System.Collections.Generic;
using VelraNo.Utils;

namespace VelraNo.Models.Wizard
{
    /// <summary>
    /// Represents a developer role or environment type
    /// </summary>
    public class DeveloperRole
    {
        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string IconName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public List<PackageRequirement> RecommendedPackages { get; set; } = new();
        
        /// <summary>
        /// An empty or null IconName falls back to default.png; e.g. IconName "web" resolves to
        /// /Assets/Icons/Wizard/web.png.
        /// </summary>
        public string IconPath => !string.IsNullOrEmpty(IconName) 
            ? $"/Assets/Icons/Wizard/{IconName}.png" 
            : "/Assets/Icons/Wizard/default.png";
    }
}
