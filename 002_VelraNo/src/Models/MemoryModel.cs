/*
 * Holds one memory snapshot (sizes, a pressure percentage and a timestamp) as a bindable object
 * derived from ObservableObject. Total, available, used, pressure and compressed memory raise
 * PropertyChanged when their value changes. The remaining properties are plain field wrappers with
 * no notification, so a view bound to them sees only the value present when it reads them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace VelraNo.Models
{
    public class MemoryModel : ObservableObject
    {
        private double _totalMemory;
        private double _availableMemory;
        private double _usedMemory;
        private double _memoryPressure;
        private double _compressedMemory;
        private double _applicationMemory;
        private double _swapTotal;
        private double _swapUsed;
        private double _wiredMemory;
        private double _activeMemory;
        private double _inactiveMemory;
        private DateTime _timestamp;

        public double TotalMemory
        {
            get => _totalMemory;
            set
            {
                // The equality check suppresses the event when the same value is assigned again. A
                // NaN value always counts as different, because NaN never equals itself, so
                // assigning NaN raises the event every time.
                if (_totalMemory != value)
                {
                    _totalMemory = value;
                    OnPropertyChanged(nameof(TotalMemory));
                }
            }
        }

        public double AvailableMemory
        {
            get => _availableMemory;
            set
            {
                if (_availableMemory != value)
                {
                    _availableMemory = value;
                    OnPropertyChanged(nameof(AvailableMemory));
                }
            }
        }

        public double UsedMemory
        {
            get => _usedMemory;
            set
            {
                if (_usedMemory != value)
                {
                    _usedMemory = value;
                    OnPropertyChanged(nameof(UsedMemory));
                }
            }
        }

        public double MemoryPressure
        {
            get => _memoryPressure;
            set
            {
                if (_memoryPressure != value)
                {
                    _memoryPressure = value;
                    OnPropertyChanged(nameof(MemoryPressure));
                }
            }
        }

        public double CompressedMemory
        {
            get => _compressedMemory;
            set
            {
                if (_compressedMemory != value)
                {
                    _compressedMemory = value;
                    OnPropertyChanged(nameof(CompressedMemory));
                }
            }
        }

        /// <summary>
        /// These setters store the value without calling OnPropertyChanged, so changing them on an
        /// existing instance does not refresh bindings.
        /// </summary>
        public double ApplicationMemory { get => _applicationMemory; set => _applicationMemory = value; }
        public double SwapTotal { get => _swapTotal; set => _swapTotal = value; }
        public double SwapUsed { get => _swapUsed; set => _swapUsed = value; }
        public double WiredMemory { get => _wiredMemory; set => _wiredMemory = value; }
        public double ActiveMemory { get => _activeMemory; set => _activeMemory = value; }
        public double InactiveMemory { get => _inactiveMemory; set => _inactiveMemory = value; }
        public DateTime Timestamp { get => _timestamp; set => _timestamp = value; }
    }
}
