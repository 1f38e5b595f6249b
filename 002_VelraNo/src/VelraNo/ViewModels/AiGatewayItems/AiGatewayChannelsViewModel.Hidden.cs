namespace VelraNo.ViewModels.AiGatewayItems;

// Stand-in returning a fixed placeholder for strings that the code hides (the table's data is not in the tree):
// the string table the linux piece of AiGatewayChannelsViewModel reads its log texts and property names from.
public partial class AiGatewayChannelsViewModel
{
    private static readonly HiddenStrings s_aiGatewayChannelsViewModelStrings = new();

    private sealed class HiddenStrings
    {
        public string BfhapVjeCvDqAYcZr => "?";
        public string CEL => "?";
        public string CWO => "?";
        public string MjvObBAvrYQKYrYoDaxyvodfBt => "?";
        public string MjvObDCEzweEL => "?";
        public string MjvObJdOuRG => "?";
        public string MjvubBAvrYQKYrYoDaxyvodfBt => "?";
        public string MjvubDCEzweEL => "?";
        public string MjvubJdOuRG => "?";
    }
}
