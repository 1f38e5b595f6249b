namespace VelraNo.ViewModels;

// Language keys (Assets/Strings/<lang>.json) of the AI gateway model pricing rows (AiModelPricingRowViewModel).
public static partial class LanguageKeys
{
    public const string AiGatewayModelPricingDisabled = "AiGatewayModelPricingDisabled";
    public const string AiGatewayModelPricingPriceValue = "AiGatewayModelPricingPriceValue";
    public const string AiGatewayModelPricingTiersValue = "AiGatewayModelPricingTiersValue";
    public const string AiGatewayModelPricingUnitHintLine = "AiGatewayModelPricingUnitHintLine";
    public const string AiGatewayModelPricingUnpriced = "AiGatewayModelPricingUnpriced";
    public const string AiPricingExtendedUnitCacheRead = "AiPricingExtendedUnitCacheRead";
    public const string AiPricingExtendedUnitCacheWrite = "AiPricingExtendedUnitCacheWrite";
    public const string AiPricingExtendedUnitGeneric = "AiPricingExtendedUnitGeneric";
    public const string AiPricingExtendedUnitInput = "AiPricingExtendedUnitInput";
    public const string AiPricingSourceCatalog = "AiPricingSourceCatalog";
    public const string AiPricingSourceLegacy = "AiPricingSourceLegacy";
    public const string AiPricingSourceManual = "AiPricingSourceManual";
    public const string AiPricingTierListSeparator = "AiPricingTierListSeparator";
    public const string AiPricingTierSegment = "AiPricingTierSegment";
    public const string AiPricingTierUnitMillion = "AiPricingTierUnitMillion";
    public const string AiPricingTierUnitThousand = "AiPricingTierUnitThousand";
    public const string PriceUnitInput = "PriceUnitInput";
    public const string PriceUnitOutput = "PriceUnitOutput";
}
