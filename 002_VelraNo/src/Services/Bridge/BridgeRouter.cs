/*
 * Answers bridge JSON-RPC calls by reading from an IBridgeData source and shaping the results into
 * JsonObject bodies wrapped in a JsonRpcResponse. Handlers that take parameters read them through
 * nullable readers and check them first. Bad or missing input returns an Error envelope with code
 * -32004, and a named item that does not exist returns -32002. Otherwise the handler queries data
 * and copies fields into JSON, and many optional fields are written only when set, so a missing
 * value shows up as an absent key rather than a JSON null. Constructor state is fixed per
 * instance.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using VelraNo.Models;
using VelraNo.Services.Entitlement;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Translates a JSON-RPC call into an <see cref="IBridgeData"/>
/// query and returns the response envelope.
/// </summary>
public sealed partial class BridgeRouter
{
    private const int LogDefaultLines = 100;
    private const int LogMaxLines = 1000;

    /// <summary>
    /// Fallback used by the constructor when the caller passes no operation timeout.
    /// </summary>
    private static readonly TimeSpan DefaultOperationTimeout;

    private static readonly string[] KnownNames;
    private static readonly string[] KnownAliases;
    private static readonly System.Text.RegularExpressions.Regex NamePattern;
    private static readonly string[] ExtraNames;
    private static readonly IReadOnlyDictionary<string, string[]> NameGroups;
    private static readonly IReadOnlyDictionary<string, string[]> AliasGroups;

    /// <summary>
    /// The auth token is kept as UTF-8 bytes from construction onward, not as the original string.
    /// </summary>
    private readonly byte[] authTokenBytes;
    private readonly IBridgeData data;
    private readonly TimeSpan operationTimeout;
    private readonly BridgeConfirmationStore confirmations;
    /// <summary>
    /// Held as a delegate rather than a cached bool, so the entitlement is evaluated each time it
    /// is invoked.
    /// </summary>
    private readonly Func<bool> vipEntitled;

    /// <summary>
    /// Public entry point: forwards to the full constructor with no confirmation store and no
    /// entitlement override, so both fall back to their defaults there.
    /// </summary>
    public BridgeRouter(
        string authToken,
        IBridgeData data,
        TimeSpan? operationTimeout = null)
        : this(authToken, data, operationTimeout, confirmations: null, vipEntitled: null)
    { }

    /// <summary>
    /// Full constructor. <paramref name="vipEntitled"/> and <paramref name="confirmations"/>
    /// are the Vip seams — production callers leave them as defaults; tests inject
    /// deterministic values for both.
    /// </summary>
    internal BridgeRouter(
        string authToken,
        IBridgeData data,
        TimeSpan? operationTimeout,
        BridgeConfirmationStore? confirmations,
        Func<bool>? vipEntitled)
    {
        // A null token is accepted and encoded the same as an empty one, so construction does not
        // throw on a missing token.
        authTokenBytes = System.Text.Encoding.UTF8.GetBytes(authToken ?? string.Empty);
        this.data = data;
        this.operationTimeout = operationTimeout ?? DefaultOperationTimeout;
        // Without an injected store, each router gets its own new BridgeConfirmationStore, so
        // confirmations are not shared between router instances.
        this.confirmations = confirmations ?? new BridgeConfirmationStore();
        // The default reads the shared EntitlementStore at call time, through the static wrapper
        // below.
        this.vipEntitled = vipEntitled ?? IsVipEntitled;
    }

    private static bool IsVipEntitled() => EntitlementStore.Shared.IsVipEntitled();

    /// <summary>
    /// Test-only factory mirroring the production constructor's defaults.
    /// </summary>
    internal static BridgeRouter ForTesting(string authToken, IBridgeData data)
        => new(
            authToken,
            data,
            operationTimeout: null,
            confirmations: null,
            vipEntitled: () => false);

    /// <summary>
    /// Takes no parameters and cannot fail: it reports four values straight from the data source.
    /// </summary>
    private JsonRpcResponse Ping(JsonRpcRequest request)
    {
        return JsonRpcResponse.Success(
            request.Id,
            new JsonObject
            {
                [daa.eqy.aVt()] = data.ApiVersion,
                [daa.eqy.aVU()] = data.Platform,
                [daa.eqy.aVu()] = data.AppVersion,
                [daa.eqy.aVV()] = data.VelranoRoot
            });
    }

    private JsonRpcResponse ListServices(JsonRpcRequest request)
    {
        // A null or absent category is passed on to MatchesCategory as-is, and the filtering rule
        // lives in MatchesCategory.
        var categoryFilter = ReadNullableOptionalString(request, daa.eqy.aVv());
        var array = new JsonArray();
        foreach (var item in data.ListServices().Where(s => MatchesCategory(s.Category, categoryFilter)))
        {
            var entry = new JsonObject
            {
                [daa.eqy.aQX()] = item.Name,
                [daa.eqy.aVW()] = item.DisplayName,
                [daa.eqy.amw()] = item.Version,
                [daa.eqy.aVw()] = item.MajorVersion,
                [daa.eqy.aPq()] = BridgeServiceMapper.ToWire(
                    BridgeServiceMapper.FromCached(item.IsInstalled, item.IsService, item.State)),
                [daa.eqy.aVX()] = item.IsVip
            };
            // The port key is omitted entirely for services without a port instead of being sent
            // as null.
            if (item.Port.HasValue)
            {
                entry[daa.eqy.aVa()] = item.Port.Value;
            }
            array.Add(entry);
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject { [daa.eqy.aVx()] = array });
    }

    private JsonRpcResponse GetServiceStatus(JsonRpcRequest request)
    {
        var name = ReadNullableOptionalString(request, daa.eqy.aQX());
        // A missing name and an empty name are both rejected with the invalid-parameter code
        // before any data lookup.
        if (string.IsNullOrEmpty(name))
        {
            return Error(request, -32004, daa.eqy.aVY(), null);
        }
        var version = ReadNullableOptionalString(request, daa.eqy.amw());
        var defaultMajorVersion = data.GetDefaultMajorVersion(name);
        // The service list, the requested version (possibly null) and the service's default major
        // version go together into ResolveForAction, which decides whether exactly one record
        // matches.
        var (outcome, record) = BridgeServiceMapper.ResolveForAction(data.ListServices(), name, version, defaultMajorVersion);
        // Only the three failure outcomes return early, and any other outcome falls through with
        // the resolved record in use.
        switch (outcome)
        {
            case BridgeServiceMapper.ServiceResolveOutcome.NotFound:
                return Error(request, -32002, daa.eqy.aVy() + name, null);
            case BridgeServiceMapper.ServiceResolveOutcome.VersionNotFound:
                return Error(request, -32004, daa.eqy.aVZ() + name + daa.eqy.ald() + version, null);
            case BridgeServiceMapper.ServiceResolveOutcome.VersionRequired:
                return Error(request, -32004, daa.eqy.aFB() + name + daa.eqy.aVz(), null);
        }
        // An uninstalled service gets a fixed status body, and no live-status query is made for
        // it.
        if (!record.IsInstalled)
        {
            return JsonRpcResponse.Success(request.Id, new JsonObject { [daa.eqy.aPq()] = daa.eqy.avA() });
        }
        var live = data.GetServiceLiveStatus(record);
        var body = new JsonObject { [daa.eqy.aPq()] = BridgeServiceMapper.ToWire(live.Status) };
        if (live.Pid.HasValue)
        {
            body[daa.eqy.ava()] = live.Pid.Value;
        }
        // The live port wins over the configured one: live null and record 3306 gives 3306, while
        // live 8080 and record 3306 gives 8080.
        var port = live.Port ?? record.Port;
        if (port.HasValue)
        {
            body[daa.eqy.aVa()] = port.Value;
        }
        return JsonRpcResponse.Success(request.Id, body);
    }

    private JsonRpcResponse ReadLog(JsonRpcRequest request)
    {
        var service = ReadNullableOptionalString(request, daa.eqy.avB());
        if (string.IsNullOrEmpty(service))
        {
            return Error(request, -32004, daa.eqy.avb(), null);
        }
        // The available log kinds are fetched before the kind parameter is read, so an unknown
        // service with no kinds fails here with an empty kinds list attached.
        var kinds = data.GetAvailableLogKinds(service);
        if (kinds.Count == 0)
        {
            return Error(request, -32004, daa.eqy.avC() + service,
                new JsonObject { [daa.eqy.avc()] = ToJsonArray(kinds) });
        }
        var kind = ReadNullableOptionalString(request, daa.eqy.aSB());
        if (string.IsNullOrEmpty(kind))
        {
            // Without an explicit kind, the first kind reported by the data source is used, so the
            // order of that list decides the default.
            kind = kinds[0];
        }
        else if (!kinds.Any(k => k == kind))
        {
            // An unknown kind is rejected, and the valid kinds are returned in the error data so
            // the caller can retry.
            return Error(request, -32004, daa.eqy.avD() + kind + daa.eqy.avd() + service,
                new JsonObject { [daa.eqy.avc()] = ToJsonArray(kinds) });
        }
        // A missing line count becomes 100, and the clamp keeps any value in 1..1000: 5000 becomes
        // 1000, while 0 or -3 become 1.
        var lines = Math.Clamp(ReadNullableOptionalInt(request, daa.eqy.avE()) ?? LogDefaultLines, 1, LogMaxLines);
        // Version is optional and passed through to ReadLog as null when absent.
        var version = ReadNullableOptionalString(request, daa.eqy.amw());
        var result = data.ReadLog(service, kind, lines, version);
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            [daa.eqy.ave()] = result.Path,
            [daa.eqy.avE()] = ToJsonArray(result.Lines)
        });
    }

    private JsonRpcResponse CheckPort(JsonRpcRequest request)
    {
        var port = ReadNullableOptionalInt(request, daa.eqy.aVa());
        // Only ports 1 to 65535 are queried, so a missing value, 0 or 70000 each return the
        // invalid-parameter error.
        if (!port.HasValue || port.Value < 1 || port.Value > 65535)
        {
            return Error(request, -32004, daa.eqy.avF(), null);
        }
        var result = data.CheckPort(port.Value);
        var body = new JsonObject { [daa.eqy.avf()] = result.InUse };
        if (result.Pid.HasValue)
        {
            body[daa.eqy.ava()] = result.Pid.Value;
        }
        // Process id and process name are added independently, so a body may carry one without the
        // other.
        if (result.ProcessName != null)
        {
            body[daa.eqy.avG()] = result.ProcessName;
        }
        return JsonRpcResponse.Success(request.Id, body);
    }

    private JsonRpcResponse ListWebsites(JsonRpcRequest request)
    {
        var array = new JsonArray();
        foreach (var site in data.ListWebsites())
        {
            var entry = new JsonObject
            {
                [daa.eqy.aQX()] = site.Name,
                [daa.eqy.avg()] = ToJsonArray(site.Domains),
                [daa.eqy.avH()] = site.Scheme,
                [daa.eqy.aoh()] = site.Type,
                [daa.eqy.avh()] = site.RootPath,
                [daa.eqy.avI()] = site.Server,
                [daa.eqy.aJM()] = site.Ssl,
                [daa.eqy.avi()] = site.SslMode,
                [daa.eqy.aoJ()] = site.Enabled,
                [daa.eqy.avJ()] = site.Starred,
                [daa.eqy.avj()] = site.HttpPort,
                [daa.eqy.avK()] = site.HttpsPort,
                [daa.eqy.avk()] = site.FullyCustomMode,
                [daa.eqy.avL()] = new JsonObject { [daa.eqy.aoJ()] = site.CorsEnabled }
            };
            // PhpVersion is skipped when empty as well as when null, but the proxy and redirect
            // fields below are skipped only when null.
            if (!string.IsNullOrEmpty(site.PhpVersion))
            {
                entry[daa.eqy.avl()] = site.PhpVersion;
            }
            if (site.ProxyHost != null)
            {
                entry[daa.eqy.avM()] = site.ProxyHost;
            }
            if (site.ProxyPort.HasValue)
            {
                entry[daa.eqy.avm()] = site.ProxyPort.Value;
            }
            if (site.RedirectUrl != null)
            {
                entry[daa.eqy.avN()] = site.RedirectUrl;
            }
            if (site.RedirectCode.HasValue)
            {
                entry[daa.eqy.avn()] = site.RedirectCode.Value;
            }
            array.Add(entry);
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject { [daa.eqy.aJl()] = array });
    }

    private JsonRpcResponse GetEnv(JsonRpcRequest request)
    {
        var env = data.GetEnvInfo();
        var packages = new JsonArray();
        // Each package group becomes an entry with its versions, and the current version is added
        // only when one is set.
        foreach (var group in env.InstalledPackages)
        {
            var entry = new JsonObject
            {
                [daa.eqy.aQX()] = group.Name,
                [daa.eqy.avO()] = ToJsonArray(group.Versions)
            };
            if (group.Current != null)
            {
                entry[daa.eqy.aeo()] = group.Current;
            }
            packages.Add(entry);
        }
        var result = new JsonObject { [daa.eqy.avo()] = packages };
        // Each default runtime is written through AddDefault, so a null default leaves its key out
        // of the result.
        AddDefault(daa.eqy.avP(), env.DefaultPhp);
        AddDefault(daa.eqy.avp(), env.DefaultNode);
        AddDefault(daa.eqy.avQ(), env.DefaultPython);
        AddDefault(daa.eqy.avq(), env.DefaultGo);
        AddDefault(daa.eqy.avR(), env.DefaultOpenjdk);
        AddDefault(daa.eqy.avr(), env.DefaultRuby);
        AddDefault(daa.eqy.avS(), env.DefaultRust);
        AddDefault(daa.eqy.avs(), env.DefaultMariadb);
        AddDefault(daa.eqy.avT(), env.DefaultMysql);
        AddDefault(daa.eqy.avt(), env.DefaultPostgresql);
        AddDefault(daa.eqy.avU(), env.DefaultMongodb);
        AddDefault(daa.eqy.avu(), env.DefaultDotnetsdk);
        AddDefault(daa.eqy.avV(), env.DefaultMono);
        return JsonRpcResponse.Success(request.Id, result);

        // A local function that captures result, and C# allows it to be called above its
        // declaration.
        void AddDefault(string key, string? value)
        {
            if (value != null)
            {
                result[key] = value;
            }
        }
    }

    private static string DescribePhase(PackageInstallPhase phase)
    {
        // Any phase other than the four listed maps to the same fallback label.
        return phase switch
        {
            PackageInstallPhase.Download => daa.eqy.aEa(),
            PackageInstallPhase.Verify => daa.eqy.avv(),
            PackageInstallPhase.Extract => daa.eqy.avW(),
            PackageInstallPhase.Configure => daa.eqy.avw(),
            _ => daa.eqy.avX(),
        };
    }

    private JsonRpcResponse ListInstalledPackages(JsonRpcRequest request)
    {
        var categoryFilter = ReadNullableOptionalString(request, daa.eqy.aVv());
        var packages = data.ListInstalledPackages()
            .Where(p => MatchesCategory(p.Category, categoryFilter));
        var array = new JsonArray();
        foreach (var item in packages)
        {
            array.Add(new JsonObject
            {
                [daa.eqy.aQX()] = item.Name,
                [daa.eqy.aVW()] = item.DisplayName,
                [daa.eqy.aVw()] = item.MajorVersion,
                [daa.eqy.amw()] = item.Version,
                [daa.eqy.avx()] = BridgeServiceMapper.ToWire(item.State),
                [daa.eqy.avY()] = item.IsEnabled,
                [daa.eqy.aVv()] = item.Category,
                [daa.eqy.avy()] = item.IsDefault,
                [daa.eqy.aPq()] = item.IsEnabled ? daa.eqy.aoJ() : daa.eqy.agQ(),
            });
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject { [daa.eqy.aeO()] = array });
    }

    private JsonRpcResponse ListAvailablePackages(JsonRpcRequest request)
    {
        // Unlike the installed list, available packages take no category filter and are returned
        // in the data source's order.
        var packages = data.ListAvailablePackages();
        var array = new JsonArray();
        foreach (var item in packages)
        {
            array.Add(new JsonObject
            {
                [daa.eqy.aQX()] = item.Name,
                [daa.eqy.avO()] = ToJsonArray(item.Versions),
                [daa.eqy.atS()] = item.Vip
            });
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject { [daa.eqy.aeO()] = array });
    }

    private JsonRpcResponse GetWebsite(JsonRpcRequest request)
    {
        var name = ReadNullableOptionalString(request, daa.eqy.aQX());
        if (string.IsNullOrEmpty(name))
        {
            return Error(request, -32004, daa.eqy.aVY(), null);
        }
        var site = data.GetWebsite(name);
        // A site the data source does not know yields the not-found code -32002, the same code
        // used for an unknown service.
        if (site == null)
        {
            return Error(request, -32002, daa.eqy.auJ() + name, null);
        }
        var body = new JsonObject
        {
            [daa.eqy.aQX()] = site.Name,
            [daa.eqy.avg()] = ToJsonArray(site.Domains),
            [daa.eqy.avH()] = site.Scheme,
            [daa.eqy.aoh()] = site.Type,
            [daa.eqy.avI()] = site.Server,
            [daa.eqy.avh()] = site.RootPath,
            [daa.eqy.aJM()] = site.Ssl,
            [daa.eqy.avi()] = site.SslMode,
            [daa.eqy.avj()] = site.HttpPort,
            [daa.eqy.avK()] = site.HttpsPort,
            [daa.eqy.aoJ()] = site.Enabled,
            [daa.eqy.avJ()] = site.Starred,
            [daa.eqy.avk()] = site.FullyCustomMode,
            [daa.eqy.avL()] = BuildCors(site.Cors, site.CorsEnabled)
        };
        if (!string.IsNullOrEmpty(site.PhpVersion))
        {
            body[daa.eqy.avl()] = site.PhpVersion;
        }
        if (!string.IsNullOrEmpty(site.Rewrite))
        {
            body[daa.eqy.avZ()] = site.Rewrite;
        }
        if (site.ProxyHost != null)
        {
            body[daa.eqy.avM()] = site.ProxyHost;
        }
        if (site.ProxyPort.HasValue)
        {
            body[daa.eqy.avm()] = site.ProxyPort.Value;
        }
        if (site.RedirectUrl != null)
        {
            body[daa.eqy.avN()] = site.RedirectUrl;
        }
        if (site.RedirectCode.HasValue)
        {
            body[daa.eqy.avn()] = site.RedirectCode.Value;
        }
        if (!string.IsNullOrEmpty(site.SslEmail))
        {
            body[daa.eqy.avz()] = site.SslEmail;
        }
        if (!string.IsNullOrEmpty(site.SslCertId))
        {
            body[daa.eqy.aWA()] = site.SslCertId;
        }
        if (!string.IsNullOrEmpty(site.SslCertPath))
        {
            body[daa.eqy.aWa()] = site.SslCertPath;
        }
        if (!string.IsNullOrEmpty(site.SslKeyPath))
        {
            body[daa.eqy.aWB()] = site.SslKeyPath;
        }
        if (!string.IsNullOrEmpty(site.FullyCustomCode))
        {
            body[daa.eqy.aWb()] = site.FullyCustomCode;
        }
        // The top-level CORS flag is written only when true, which adds to the enabled flag
        // already inside the nested CORS object.
        if (site.CorsEnabled)
        {
            body[daa.eqy.aWC()] = true;
        }
        return JsonRpcResponse.Success(request.Id, body);
    }

    private static JsonObject BuildCors(CorsModel model, bool enabled)
    {
        // A null model is replaced by a default CorsModel, so every CORS key is always present in
        // the output.
        var cors = model ?? new CorsModel();
        return new JsonObject
        {
            [daa.eqy.aoJ()] = enabled,
            [daa.eqy.aWc()] = cors.CorsAllowOrigin,
            [daa.eqy.aWD()] = cors.CorsAllowMethods,
            [daa.eqy.aWd()] = cors.CorsAllowHeaders,
            [daa.eqy.aWE()] = cors.CorsAllowCredentials,
            [daa.eqy.aWe()] = cors.CorsMaxAge,
            [daa.eqy.aWF()] = cors.CorsExposedHeaders,
            [daa.eqy.aWf()] = cors.CorsRequestHeaders,
            [daa.eqy.aWG()] = cors.CorsRequestMethods
        };
    }

    private static JsonArray ToJsonArray(IReadOnlyList<string> values)
    {
        var array = new JsonArray();
        // Copies the strings in list order, and an empty list gives an empty JSON array.
        foreach (var value in values)
        {
            array.Add(value);
        }
        return array;
    }

    private static JsonNode? ToJsonNode(object value)
    {
        // Serializes with the shared BridgeJson.Options, so its output follows the same JSON
        // settings configured there.
        return JsonSerializer.SerializeToNode(value, BridgeJson.Options);
    }
}
