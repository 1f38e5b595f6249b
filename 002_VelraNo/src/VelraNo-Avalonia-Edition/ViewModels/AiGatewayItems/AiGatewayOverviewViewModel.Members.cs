using VelraNo.Helpers;

namespace VelraNo.ViewModels.AiGatewayItems;

// Members the Overview page's piece calls and no file holds.
public partial class AiGatewayOverviewViewModel
{
    private static string L(string key) => LanguageManager.GetTranslatedText(key);
}
