/*
 * Disk entry for binding. Only TotalSize and UsedSize notify on change; the other properties are
 * plain and updated by callers.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    public partial class HardDiskModel : ObservableObject
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public string FileSystem { get; set; }

        private double _totalSize;
        public double TotalSize
        {
            get => _totalSize;
            set
            {
                if (_totalSize != value)
                {
                    _totalSize = value;
                    // Notifies only on a real change. Setting the same value raises nothing.
                    OnPropertyChanged(daa.eqy.Cj());
                }
            }
        }

        private double _usedSize;
        public double UsedSize
        {
            get => _usedSize;
            set
            {
                if (_usedSize != value)
                {
                    _usedSize = value;
                    OnPropertyChanged(daa.eqy.bqH());
                }
            }
        }

        /// <summary>
        /// Neither value is derived from TotalSize or UsedSize here, and neither notifies. Callers
        /// must set both and refresh any views themselves.
        /// </summary>
        public double FreeSize { get; set; }
        public double UsagePercentage { get; set; }
    }
}
