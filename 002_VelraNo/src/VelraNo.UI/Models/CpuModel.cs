/*
 * Holds one CPU usage sample. Each percentage setter raises PropertyChanged only when the new
 * value differs from the stored one, and passes the property name it gets from daa.eqy. Timestamp
 * raises no notification, so a UI bound to it does not update when it changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public class CpuModel : ObservableObject
{
    private float _user;
    private float _system;
    private float _nice;
    private float _idle;
    private float _total;
    private DateTime _timestamp;

    public float UserPercentage
    {
        get => _user;
        // The != test treats NaN as unequal to itself, so assigning NaN raises the event every
        // time.
        set { if (_user != value) { _user = value; OnPropertyChanged(daa.eqy.bQZ()); } }
    }
    
    public float SystemPercentage
    {
        get => _system;
        set { if (_system != value) { _system = value; OnPropertyChanged(daa.eqy.bQz()); } }
    }
    
    public float NicePercentage
    {
        get => _nice;
        set { if (_nice != value) { _nice = value; OnPropertyChanged(daa.eqy.bqA()); } }
    }
    
    public float IdlePercentage
    {
        get => _idle;
        set { if (_idle != value) { _idle = value; OnPropertyChanged(daa.eqy.bqa()); } }
    }
    
    public float TotalPercentage
    {
        get => _total;
        set { if (_total != value) { _total = value; OnPropertyChanged(daa.eqy.bqB()); } }
    }

    public DateTime Timestamp
    {
        get => _timestamp;
        set => _timestamp = value;
    }
}
