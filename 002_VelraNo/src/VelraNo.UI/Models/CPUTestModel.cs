/*
 * A plain row object for a data grid, with strings that start empty rather than null. Its
 * properties raise no change notification, so edits made after binding don't refresh the grid.
 */
namespace VelraNo.Models;

public class TestDataGridData
{
    private int _id;
    private string _name = string.Empty;
    private string _createDate = string.Empty;
    private string _size = string.Empty;
    private string _status = string.Empty;

    public int Id
    {
        get => _id;
        set => _id = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }

    public string CreateDate
    {
        get => _createDate;
        set => _createDate = value;
    }

    public string Size
    {
        get => _size;
        set => _size = value;
    }

    public string Status
    {
        get => _status;
        set => _status = value;
    }
}
