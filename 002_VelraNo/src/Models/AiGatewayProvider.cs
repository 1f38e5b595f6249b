/*
 * Describes each AI gateway provider by its ids, Chinese and English display names, channel type,
 * per-protocol base URLs and optional China-region URLs, client profiles and plan kind, and builds
 * a static catalog of them. Static fields build that catalog in textual order. The profiles come
 * first, then five provider lists, then their concatenation into AllProviders, and last a
 * display-name index built from it. UI helpers search the catalog to localize channel names, pick
 * icons and decide whether a base URL may be edited. Each helper matches a user's channel by
 * normalized URL host, then by name with any "_N" suffix stripped, then by channel type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNo.Models
{
    /// <summary>
    /// AI Gateway 提供商（渠道类型）的统一定义。
    ///
    /// 一个提供商携带：
    /// - <see cref="Endpoints"/>：<c>协议 → Base URL</c>，<see cref="BaseUrl"/> 取主协议对应项。
    /// - <see cref="ChinaEndpoints"/>：国内区端点，存在时即为双区提供商。
    /// - <see cref="ClientProfiles"/>：按客户端目标键控的 <see cref="AiGatewayClientProfile"/>。
    /// </summary>
    public class AiGatewayProvider
    {
        // the subscription providers' ids as the gateway names them (SubscriptionAccount.Provider)
        public const string OpenAi = "openai";
        public const string Anthropic = "anthropic";
        // the OpenAI chat protocol, as mappings name their source protocol
        public const string OpenAIChat = "openai";
        // language key of a channel type's name: this prefix + the type
        public const string ChannelTypePrefix = "ai_gateway_channel_type_";

        /// <summary>
        /// All provider state is readonly and set only by the constructor, so an instance never
        /// changes after it is created.
        /// </summary>
        private readonly string _id;
        private readonly string _displayNameZh;
        private readonly string _displayNameEn;
        private readonly string _channelType;
        private readonly string _primaryProtocol;
        private readonly IReadOnlyDictionary<string, string> _endpoints;
        private readonly IReadOnlyDictionary<string, string>? _chinaEndpoints;
        private readonly IReadOnlyDictionary<string, AiGatewayClientProfile>? _clientProfiles;
        private readonly AiGatewayPlanKind? _planKind;
        private readonly string? _paygBaseUrl;
        private readonly string? _subscriptionProviderId;

        public string Id => _id;
        public string DisplayNameZh => _displayNameZh;
        public string DisplayNameEn => _displayNameEn;
        public string ChannelType => _channelType;
        public string PrimaryProtocol => _primaryProtocol;
        public IReadOnlyDictionary<string, string> Endpoints => _endpoints;
        public IReadOnlyDictionary<string, string>? ChinaEndpoints => _chinaEndpoints;
        public IReadOnlyDictionary<string, AiGatewayClientProfile>? ClientProfiles => _clientProfiles;
        public AiGatewayPlanKind? PlanKind => _planKind;
        public string? PaygBaseUrl => _paygBaseUrl;
        public string? SubscriptionProviderId => _subscriptionProviderId;

        /// <summary>是否同时提供海外/国内两区端点。</summary>
        public bool HasDualRegion => ChinaEndpoints != null;

        /// <summary>主协议对应的 Base URL，无则空串。</summary>
        public string BaseUrl =>
            Endpoints.TryGetValue(PrimaryProtocol, out var url) ? url : string.Empty;

        /// <summary>
        /// Unlike BaseUrl, this returns null both when there are no China endpoints and when they
        /// lack an entry for the primary protocol.
        /// </summary>
        public string? ChinaBaseUrl =>
            ChinaEndpoints != null && ChinaEndpoints.TryGetValue(PrimaryProtocol, out var url) ? url : null;

        /// <summary>
        /// Only ids listed in DisplayNames get a value here; every other provider yields null, and
        /// DisplayNameFor then uses its standard name.
        /// </summary>
        public AiGatewayProviderDisplayName? LocalizedName => DisplayNames.GetValueOrDefault(Id);

        /// <summary>按当前界面语言返回提供商显示名。</summary>
        public string DisplayName => DisplayNameFor(Helpers.LanguageManager.CurrentLanguageCode);

        /// <summary>按当前界面语言返回标准名（中文/英文）。</summary>
        public string DefaultChannelName =>
            IsChineseLanguage(Helpers.LanguageManager.CurrentLanguageCode)
                ? DisplayNameZh
                : DisplayNameEn;

        /// <summary>UI 图标名，未知提供商返回默认图标名。</summary>
        public string IconName => IconNames.GetValueOrDefault(Id, "%changeme%");

        /// <summary>
        /// 按指定语言返回显示名：翻译本地化资源键，有厂牌时拼接为“厂牌 · 名称”，
        /// 无本地化资源或翻译缺失时回退标准名。
        /// </summary>
        public string DisplayNameFor(string languageCode)
            => DisplayNameFor(languageCode, Helpers.LanguageManager.GetTranslatedText);

        /// <summary>使用给定的翻译委托返回显示名。</summary>
        public string DisplayNameFor(string languageCode, Func<string, string> translate)
        {
            // The standard name is the fallback for every early return below, chosen by the same
            // zh-prefix test that DefaultChannelName uses.
            var standardName = IsChineseLanguage(languageCode)
                ? DisplayNameZh
                : DisplayNameEn;
            var localized = LocalizedName;
            if (localized == null)
                return standardName;

            // The translator receives the resource key, not the provider id.
            var name = translate(localized.ResourceKey);
            // A blank result, or the key itself coming back, counts as a missing translation.
            if (string.IsNullOrWhiteSpace(name) || name == localized.ResourceKey)
                return standardName;

            // The brand follows the requested language. For example, with brand "B" and translated
            // name "Plan" the result is "B · Plan". With a null or empty brand it is just "Plan".
            var brand = IsChineseLanguage(languageCode) ? localized.BrandZh : localized.BrandEn;
            return string.IsNullOrEmpty(brand) ? name : $"{brand} · {name}";
        }

        /// <summary>
        /// Prefix test only: "zh-CN", "zh-Hant" and "ZH" count as Chinese. Null, "" and "en-US" do
        /// not.
        /// </summary>
        public static bool IsChineseLanguage(string languageCode) =>
            !string.IsNullOrEmpty(languageCode) &&
            languageCode.StartsWith("zh", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The dictionaries are kept as the given references and nothing is validated. When
        /// primaryProtocol is omitted it is "openai", so BaseUrl reads the "openai" endpoint entry.
        /// </summary>
        public AiGatewayProvider(
            string id,
            string displayNameZh,
            string displayNameEn,
            string channelType,
            IReadOnlyDictionary<string, string> endpoints,
            IReadOnlyDictionary<string, string>? chinaEndpoints = null,
            string primaryProtocol = "openai",
            IReadOnlyDictionary<string, AiGatewayClientProfile>? clientProfiles = null,
            AiGatewayPlanKind? planKind = null,
            string? paygBaseUrl = null,
            string? subscriptionProviderId = null)
        {
            _id = id;
            _displayNameZh = displayNameZh;
            _displayNameEn = displayNameEn;
            _channelType = channelType;
            _primaryProtocol = primaryProtocol;
            _endpoints = endpoints;
            _chinaEndpoints = chinaEndpoints;
            _clientProfiles = clientProfiles;
            _planKind = planKind;
            _paygBaseUrl = paygBaseUrl;
            _subscriptionProviderId = subscriptionProviderId;
        }

        // 协议端点构造辅助
        private static Dictionary<string, string> NoEndpoints() => new();

        /// <summary>
        /// Uses the key "openai", matching the primaryProtocol values, so BaseUrl and ChinaBaseUrl
        /// resolve against entries built here.
        /// </summary>
        private static Dictionary<string, string> OpenAiOnly(string openAiUrl) =>
            new() { ["openai"] = openAiUrl };

        /// <summary>
        /// Both keys match protocol names, so BaseUrl picks whichever protocol a provider declares
        /// as primary.
        /// </summary>
        private static Dictionary<string, string> BothProtocols(string openAiUrl, string anthropicUrl) =>
            new() { ["openai"] = openAiUrl, ["anthropic"] = anthropicUrl };

        /// <summary>
        /// Every keyed profile is stored under the single AiGatewayClientTargets.OpenAi key.
        /// </summary>
        private static Dictionary<string, AiGatewayClientProfile> ProfileKeyed(AiGatewayClientProfile profile) =>
            new() { [AiGatewayClientTargets.OpenAi] = profile };

        /// <summary>
        /// 全部提供商：主流、Coding Plan、国内、本地与自定义依次合并，供判重/图标解析。
        /// </summary>
        public static IReadOnlyList<AiGatewayProvider> All => AllProviders;

        /// <summary>
        /// 渠道类型/名称/Base URL 是否匹配已知服务商，决定 UI 是否允许用户编辑 Base URL。
        /// 匹配到服务商时以其设置为准；无法唯一确定服务商时允许编辑。
        /// </summary>
        public bool CanOverrideBaseUrl => CustomBaseUrlProviderIds.Contains(Id);

        /// <summary>
        /// Decides editability by trying a URL host match, then a name match, then a unique channel
        /// type, and returns the first verdict it reaches.
        /// </summary>
        public static bool AllowsBaseUrlOverride(string? channelType, string? name, string? baseUrl)
        {
            // OAuth coding plans are excluded, and the channel type is compared
            // case-insensitively. For channel type "openai" this leaves one candidate, because the
            // OAuth plan with that type drops out. A null channel type matches no provider, so the
            // method falls through to return true.
            var candidates = All
                .Where(p =>
                    p.PlanKind.GetValueOrDefault() != AiGatewayPlanKind.CodingPlanOauth &&
                    string.Equals(p.ChannelType, channelType, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Only host and non-default port are compared, so a saved URL whose path differs from
            // the catalog endpoint still matches.
            var normalizedBaseUrl = NormalizeHostKey(baseUrl);
            if (normalizedBaseUrl != null)
            {
                // Overseas and China endpoints are both searched. If several candidates share a
                // host, the first one in All order decides.
                var urlMatch = candidates.FirstOrDefault(p =>
                    p.Endpoints.Values.Concat(p.ChinaEndpoints?.Values ?? Enumerable.Empty<string>())
                        .Any(v => NormalizeHostKey(v) == normalizedBaseUrl));
                if (urlMatch != null)
                    return urlMatch.CanOverrideBaseUrl;
            }

            // Names are tried only when no URL matched or the URL could not be parsed.
            if (!string.IsNullOrWhiteSpace(name))
            {
                // A name such as "Ollama_2" is reduced to "Ollama" before comparison.
                var (localizedBase, _) = SplitNumberSuffix(name);
                // The base name may equal the id or either display name, ignoring case.
                var nameMatch = candidates.FirstOrDefault(p =>
                    string.Equals(localizedBase, p.Id, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(localizedBase, p.DisplayNameZh, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(localizedBase, p.DisplayNameEn, StringComparison.OrdinalIgnoreCase));
                if (nameMatch != null)
                    return nameMatch.CanOverrideBaseUrl;
            }

            // 渠道类型拿不到唯一厂牌时允许编辑。
            if (candidates.Count != 1)
                return true;

            // Exactly one candidate remains here. Channel type "ollama" resolves to the ollama
            // provider, which is not in CustomBaseUrlProviderIds, so the result is false. "azure"
            // has a single candidate that is in that set, so it returns true.
            return candidates[0].CanOverrideBaseUrl;
        }

        /// <summary>
        /// UI 图标解析：优先按 Base URL 匹配，再按名称，最后按渠道类型。
        /// <paramref name="name"/> 可能带编号后缀，会先剥离编号取基础名。
        /// </summary>
        public static string ResolveIconName(string? channelType, string? name, string? baseUrl)
        {
            // Unlike AllowsBaseUrlOverride, icon lookup searches every provider, OAuth plans
            // included, with no channel type filter.
            var normalizedUrl = NormalizeHostKey(baseUrl);
            if (normalizedUrl != null)
            {
                // Distinct icon names are collected rather than providers, so several providers
                // sharing both a host and an icon still count as one match.
                var matches = All
                    .Where(p => p.Endpoints.Values
                        .Concat(p.ChinaEndpoints?.Values ?? Enumerable.Empty<string>())
                        .Any(v => NormalizeHostKey(v) == normalizedUrl))
                    .Select(p => p.IconName)
                    .Distinct(StringComparer.Ordinal)
                    .ToList();

                // 多个厂牌共享同一域名时按 Base URL 无法区分，需回退到按名称匹配。
                if (matches.Count == 1)
                    return matches[0];
            }

            // The name match takes the first provider in All order, using the same id and
            // display-name comparison as AllowsBaseUrlOverride.
            if (!string.IsNullOrWhiteSpace(name))
            {
                var (localizedBase, _) = SplitNumberSuffix(name);
                // The result is returned whenever a provider matches, even if its id has no
                // IconNames entry, in which case IconName yields the default.
                var byName = All.FirstOrDefault(p =>
                    string.Equals(localizedBase, p.Id, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(localizedBase, p.DisplayNameZh, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(localizedBase, p.DisplayNameEn, StringComparison.OrdinalIgnoreCase));
                if (byName != null)
                    return byName.IconName;
            }

            // Lowercasing makes "Ollama" and "OLLAMA" hit the same arm. A null channel type goes
            // to the default arm. Every key indexed here must exist in IconNames, because the
            // indexer throws KeyNotFoundException for a missing key.
            return channelType?.ToLowerInvariant() switch
            {
                "openai" or "%channel-3%" => IconNames["openai"],
                "anthropic" or "%channel-8%" => IconNames["anthropic"],
                "gemini" or "%channel-1%" => IconNames["%provider-1%"],
                "azure" => IconNames["%provider-2%"],
                "%channel-6%" => IconNames["%provider-14%"],
                "%channel-4%" => IconNames["%provider-11%"],
                "%channel-5%" => IconNames["%provider-12%"],
                "deepseek" => IconNames["deepseek"],
                "%provider-10%" => IconNames["%provider-10%"],
                "%channel-7%" => IconNames["%provider-15%"],
                "ollama" => IconNames["ollama"],
                "lmstudio" => IconNames["lmstudio"],
                _ => "%changeme%"
            };
        }

        /// <summary>取 Base URL 的归一化“域名（[:端口]）”键，无法解析返回 null。</summary>
        private static string? NormalizeHostKey(string? url)
        {
            // Null, empty and relative strings fail TryCreate and give null, which callers treat
            // as "no URL to match".
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
            // Uri.Host drops scheme, path and query. Lowercasing makes host comparison
            // case-insensitive.
            var host = uri.Host.ToLowerInvariant();
            // The port is kept only when it differs from the scheme's default. The Ollama endpoint
            // therefore normalizes to "localhost:11434", while an https URL on port 443 gives the
            // bare host.
            return uri.IsDefaultPort ? host : $"{host}:{uri.Port}";
        }

        /// <summary>按中英文显示名建索引，供渠道名→厂牌的逆向查找。</summary>
        private static Dictionary<string, AiGatewayProvider> BuildNameIndex()
        {
            // Keys are case-sensitive, so LocalizeChannelName only finds names spelled exactly as
            // a provider's display name.
            var map = new Dictionary<string, AiGatewayProvider>(StringComparer.Ordinal);
            foreach (var p in All)
            {
                // Plain indexer assignment means a later provider in All order overwrites an
                // earlier one with the same name. The two custom URL entries share "自定义 URL" and
                // "Custom URL", so both names map to custom_anthropic_url.
                map[p.DisplayNameZh] = p;
                map[p.DisplayNameEn] = p;
            }

            return map;
        }

        /// <summary>
        /// 按所选语言本地化渠道名：剥离末尾编号后按显示名查找厂牌，
        /// 命中则返回本地化显示名加原编号，否则原样返回。
        /// </summary>
        public static string LocalizeChannelName(string? name, string languageCode)
        {
            // Null and empty names both come back as an empty string rather than null.
            if (string.IsNullOrEmpty(name)) return string.Empty;

            // For "Ollama_2" this yields base "Ollama" and suffix "_2". The suffix keeps its
            // underscore so it can be appended back unchanged.
            var (baseName, suffix) = SplitNumberSuffix(name);
            // Unknown names, including case variants of known ones, are returned exactly as
            // passed, suffix included.
            if (!GatewayNameIndex.TryGetValue(baseName, out var gateway)) return name;
            return gateway.DisplayNameFor(languageCode) + suffix;
        }

        /// <summary>
        /// 拆分渠道名末尾的数字编号后缀，返回基础名与后缀；无编号时后缀为空。
        /// </summary>
        private static (string BaseName, string Suffix) SplitNumberSuffix(string name)
        {
            // Only the last underscore counts: "a_1_2" splits into "a_1" and "_2".
            var idx = name.LastIndexOf("_", StringComparison.Ordinal);
            // -1 means no underscore and 0 means the name starts with one. In both cases the whole
            // name is the base.
            if (idx <= 0) return (name, string.Empty);

            // The tail is everything after the underscore.
            var tail = name[(idx + "_".Length)..];
            // The tail must be non-empty ASCII 0–9 digits: "model_" and "model_v2" stay whole,
            // while "model_12" splits.
            if (tail.Length == 0 || !tail.All(char.IsAsciiDigit))
                return (name, string.Empty);

            // The suffix slice starts at the underscore, so base + suffix rebuilds the original
            // name.
            return (name[..idx], name[idx..]);
        }

        // Coding Plan 与国内区共用的客户端配置（第一组）。
        private static readonly AiGatewayClientProfile PlanVendorAProfile =
        new(
            new Dictionary<string, string>
            {
                ["%profile-1%"] = "%profile-2%",
                ["%profile-3%"] = "%profile-4%",
                ["%profile-5%"] = "%profile-4%",
                ["%profile-6%"] = "%profile-4%"
            },
            new[] { "%profile-4%" },
            new AiGatewayContextEnv("%profile-7%", "%profile-8%"),
            new Dictionary<string, string>
            {
                ["%profile-9%"] = "%profile-10%",
                ["%profile-11%"] = "%profile-12%"
            });

        // Coding Plan 与国内区共用的客户端配置（第二组）。
        private static readonly AiGatewayClientProfile PlanVendorBProfile =
        new(
            new Dictionary<string, string>
            {
                ["%profile-1%"] = "%profile-13%",
                ["%profile-3%"] = "%profile-13%",
                ["%profile-5%"] = "%profile-13%",
                ["%profile-6%"] = "%profile-13%",
                ["%profile-14%"] = "%profile-13%"
            },
            new[] { "%profile-13%" },
            new AiGatewayContextEnv("%profile-7%", "%profile-15%"),
            new Dictionary<string, string>
            {
                ["%profile-16%"] = "%profile-17%",
                ["%profile-18%"] = "%profile-19%"
            });

        // DeepSeek 客户端配置。
        private static readonly AiGatewayClientProfile DeepSeekProfile =
        new(
            new Dictionary<string, string>
            {
                ["%profile-5%"] = "%profile-20%",
                ["%profile-3%"] = "%profile-20%",
                ["%profile-1%"] = "%profile-21%",
                ["%profile-14%"] = "%profile-21%"
            },
            new[] { "%profile-20%" },
            null,
            new Dictionary<string, string>
            {
                ["%profile-18%"] = "%profile-19%"
            });

        // 国内区提供商客户端配置。
        private static readonly AiGatewayClientProfile ChinaVendorProfile =
        new(
            new Dictionary<string, string>
            {
                ["%profile-1%"] = "%profile-22%",
                ["%profile-3%"] = "%profile-22%",
                ["%profile-5%"] = "%profile-22%",
                ["%profile-6%"] = "%profile-22%"
            },
            new[] { "%profile-22%" },
            new AiGatewayContextEnv("%profile-7%", "%profile-8%"),
            null);

        // 仅含单一客户端目标的配置。
        private static readonly AiGatewayClientProfile SingleTargetProfile =
        new(
            new Dictionary<string, string>
            {
                ["%profile-14%"] = "%profile-23%"
            },
            null,
            new AiGatewayContextEnv("%profile-24%", "%profile-8%"),
            null);

        /// <summary>
        /// Static initializers run in textual order, so the profile fields above are set before
        /// these lists pass them to ProfileKeyed. Entries built with NoEndpoints have an empty
        /// BaseUrl.
        /// </summary>
        public static readonly IReadOnlyList<AiGatewayProvider> Mainstream = new[]
        {
            new AiGatewayProvider(
                "openai", "%changeme%", "%changeme%", "openai",
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "anthropic", "%changeme%", "%changeme%", "anthropic",
                new Dictionary<string, string>
                {
                    ["anthropic"] = "%changeme%"
                },
                primaryProtocol: "anthropic"),
            new AiGatewayProvider(
                "%provider-1%", "%changeme%", "%changeme%", "%channel-1%",
                new Dictionary<string, string>
                {
                    ["gemini"] = "%changeme%"
                },
                primaryProtocol: "gemini"),
            new AiGatewayProvider(
                "%provider-2%", "%changeme%", "%changeme%", "azure",
                NoEndpoints()),
            new AiGatewayProvider(
                "%provider-3%", "%changeme%", "%changeme%", "%channel-2%",
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-4%", "%changeme%", "%changeme%", "%channel-3%",
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-5%", "%changeme%", "%changeme%", "%channel-3%",
                BothProtocols("%changeme%", "%changeme%"))
        };

        /// <summary>
        /// API-key plans carry both protocols plus a pay-as-you-go URL. OAuth plans have no
        /// endpoints and a subscription provider id instead, and AllowsBaseUrlOverride never
        /// considers them.
        /// </summary>
        public static readonly IReadOnlyList<AiGatewayProvider> CodingPlan = new[]
        {
            new AiGatewayProvider(
                "%provider-6%", "%changeme%", "%changeme%", "%channel-4%",
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(PlanVendorAProfile),
                planKind: AiGatewayPlanKind.CodingPlanApiKey,
                paygBaseUrl: "%changeme%"),
            new AiGatewayProvider(
                "%provider-7%", "%changeme%", "%changeme%", "%channel-5%",
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(PlanVendorBProfile),
                planKind: AiGatewayPlanKind.CodingPlanApiKey,
                paygBaseUrl: "%changeme%"),
            new AiGatewayProvider(
                "%provider-8%", "%changeme%", "%changeme%", "openai",
                NoEndpoints(),
                planKind: AiGatewayPlanKind.CodingPlanOauth,
                subscriptionProviderId: "%changeme%"),
            new AiGatewayProvider(
                "%provider-9%", "%changeme%", "%changeme%", "anthropic",
                NoEndpoints(),
                primaryProtocol: "anthropic",
                planKind: AiGatewayPlanKind.CodingPlanOauth,
                subscriptionProviderId: "%changeme%")
        };

        /// <summary>
        /// The second positional dictionary is chinaEndpoints, so entries given two dictionaries
        /// report HasDualRegion. Entries given one, such as deepseek, are single-region. Two
        /// entries reuse the coding-plan profiles, sharing the same profile instances with their
        /// CodingPlan counterparts.
        /// </summary>
        public static readonly IReadOnlyList<AiGatewayProvider> China = new[]
        {
            new AiGatewayProvider(
                "deepseek", "%changeme%", "%changeme%", "deepseek",
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(DeepSeekProfile)),
            new AiGatewayProvider(
                "%provider-10%", "%changeme%", "%changeme%", "%provider-10%",
                OpenAiOnly("%changeme%"),
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(SingleTargetProfile)),
            new AiGatewayProvider(
                "%provider-11%", "%changeme%", "%changeme%", "%channel-4%",
                OpenAiOnly("%changeme%"),
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(PlanVendorAProfile)),
            new AiGatewayProvider(
                "%provider-12%", "%changeme%", "%changeme%", "%channel-5%",
                OpenAiOnly("%changeme%"),
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(PlanVendorBProfile)),
            new AiGatewayProvider(
                "%provider-13%", "%changeme%", "%changeme%", "%channel-3%",
                OpenAiOnly("%changeme%"),
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-14%", "%changeme%", "%changeme%", "%channel-6%",
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-15%", "%changeme%", "%changeme%", "%channel-7%",
                OpenAiOnly("%changeme%"),
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-16%", "%changeme%", "%changeme%", "%channel-3%",
                OpenAiOnly("%changeme%"),
                BothProtocols("%changeme%", "%changeme%"),
                clientProfiles: ProfileKeyed(ChinaVendorProfile)),
            new AiGatewayProvider(
                "%provider-17%", "%changeme%", "%changeme%", "%channel-3%",
                OpenAiOnly("%changeme%"),
                OpenAiOnly("%changeme%")),
            new AiGatewayProvider(
                "%provider-18%", "%changeme%", "%changeme%", "%channel-3%",
                BothProtocols("%changeme%", "%changeme%"),
                BothProtocols("%changeme%", "%changeme%"))
        };

        // 本地部署的提供商
        public static readonly IReadOnlyList<AiGatewayProvider> Local = new[]
        {
            new AiGatewayProvider(
                "ollama", "Ollama", "Ollama", "ollama",
                OpenAiOnly("http://localhost:11434/v1")),
            new AiGatewayProvider(
                "lmstudio", "%changeme%", "%changeme%", "lmstudio",
                OpenAiOnly("%changeme%"))
        };

        /// <summary>
        /// None of these has endpoints, and every id appears in CustomBaseUrlProviderIds, so each
        /// lets the user set its own base URL. The first two share display names, which affects
        /// GatewayNameIndex.
        /// </summary>
        public static readonly IReadOnlyList<AiGatewayProvider> Custom = new[]
        {
            new AiGatewayProvider(
                "custom_url", "自定义 URL", "Custom URL", "%channel-3%",
                NoEndpoints()),
            new AiGatewayProvider(
                "custom_anthropic_url", "自定义 URL", "Custom URL", "%channel-8%",
                NoEndpoints(),
                primaryProtocol: "anthropic"),
            new AiGatewayProvider(
                "custom", "自定义", "Custom", "custom",
                NoEndpoints())
        };

        /// <summary>
        /// This must come after the five lists it concatenates, or it would read them as null. Its
        /// order sets first-match priority in AllowsBaseUrlOverride and ResolveIconName, and
        /// last-wins priority in BuildNameIndex.
        /// </summary>
        private static readonly IReadOnlyList<AiGatewayProvider> AllProviders =
            Mainstream
                .Concat(CodingPlan)
                .Concat(China)
                .Concat(Local)
                .Concat(Custom)
                .ToList();

        /// <summary>
        /// Ids here are compared ordinally, so they must match provider ids exactly.
        /// </summary>
        private static readonly HashSet<string> CustomBaseUrlProviderIds = new(StringComparer.Ordinal)
        {
            "%provider-2%",
            "custom_url",
            "custom_anthropic_url",
            "custom"
        };

        /// <summary>
        /// Ids missing here always show their standard name. Entries with null brands show the
        /// translated name without a "brand · " prefix.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, AiGatewayProviderDisplayName> DisplayNames =
            new Dictionary<string, AiGatewayProviderDisplayName>(StringComparer.Ordinal)
            {
                ["custom_url"] = new AiGatewayProviderDisplayName("%changeme%", null, null),
                ["custom_anthropic_url"] = new AiGatewayProviderDisplayName("%changeme%", null, null),
                ["custom"] = new AiGatewayProviderDisplayName("%changeme%", null, null),
                ["%provider-8%"] = new AiGatewayProviderDisplayName("%changeme%", "%changeme%", "%changeme%"),
                ["%provider-9%"] = new AiGatewayProviderDisplayName("%changeme%", "%changeme%", "%changeme%"),
                ["%provider-6%"] = new AiGatewayProviderDisplayName("%changeme%", "%changeme%", "%changeme%")
            };

        /// <summary>
        /// Read by IconName through GetValueOrDefault, so a missing id such as "custom" gets the
        /// default icon name. ResolveIconName's channel-type switch instead indexes it directly by
        /// the keys it names.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> IconNames =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["openai"] = "%changeme%",
                ["anthropic"] = "%changeme%",
                ["%provider-1%"] = "%changeme%",
                ["%provider-2%"] = "%changeme%",
                ["%provider-3%"] = "%changeme%",
                ["%provider-4%"] = "%changeme%",
                ["%provider-5%"] = "%changeme%",
                ["%provider-6%"] = "%changeme%",
                ["%provider-7%"] = "%changeme%",
                ["%provider-8%"] = "%changeme%",
                ["%provider-9%"] = "%changeme%",
                ["deepseek"] = "%changeme%",
                ["%provider-10%"] = "%changeme%",
                ["%provider-11%"] = "%changeme%",
                ["%provider-12%"] = "%changeme%",
                ["%provider-13%"] = "%changeme%",
                ["%provider-14%"] = "%changeme%",
                ["%provider-15%"] = "%changeme%",
                ["%provider-16%"] = "%changeme%",
                ["%provider-17%"] = "%changeme%",
                ["%provider-18%"] = "%changeme%",
                ["ollama"] = "ollama",
                ["lmstudio"] = "%changeme%",
                ["custom_url"] = "%changeme%",
                ["custom_anthropic_url"] = "%changeme%"
            };

        /// <summary>
        /// This must stay the last static field. BuildNameIndex reads All, and a field declared
        /// before AllProviders would see it as null and throw during type initialization.
        /// </summary>
        private static readonly Dictionary<string, AiGatewayProvider> GatewayNameIndex = BuildNameIndex();
    }
}
