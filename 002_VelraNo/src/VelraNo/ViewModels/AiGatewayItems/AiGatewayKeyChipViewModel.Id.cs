namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayKeyChipViewModel
{
    /// <summary>A chip named by its id (the Clients page's public channels have no other label).</summary>
    public AiGatewayKeyChipViewModel(string id) : this(id, id)
    {
    }
}
