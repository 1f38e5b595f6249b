/*
 * Pairs the label a combo box shows with the typed value it stores. The constructor sets both, and
 * neither raises change notifications.
 */
namespace VelraNo.Models;

public class ComboItemModel<T>
{
    private string _displayName;
    public string DisplayName
    {
        get { return _displayName; }
        set { _displayName = value; }
    }

    private T _value;
    public T Value
    {
        get { return _value; }
        set { _value = value; }
    }

    public ComboItemModel(string displayName, T value)
    {
        DisplayName = displayName;
        Value = value;
    }
}
