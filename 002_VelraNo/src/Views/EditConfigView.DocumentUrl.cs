namespace VelraNo.Views;

public partial class EditConfigView
{
    // 帮助文档地址：文档站点不在本程序中，保留当前 DocumentUrl
    private string? GetDocumentUrlFromPageTitle(string? serviceName)
    {
        return null;
    }
}
