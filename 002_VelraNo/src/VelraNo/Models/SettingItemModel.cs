/*
 * Holds one named setting value, and marks it as changed only when the value is updated through
 * SetNewValue.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;
public partial class SettingItemModel : ObservableObject
{
    public long? Id { get; set; }

    public string Name { get; set; }

    [ObservableProperty]
    string value;

    public bool Changed = false;

    public SettingItemModel(long id, string name, string value)
    {
        Id = id;
        Name = name;
        // Writes the backing field directly, so construction raises no PropertyChanged and leaves
        // Changed false.
        this.value = value;
    }

    public void SetNewValue(string value)
    {
         Value = value;
         // Nothing here ever resets Changed to false.
         Changed = true;
    }
}
