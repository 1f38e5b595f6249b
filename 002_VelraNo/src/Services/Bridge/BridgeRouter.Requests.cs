/*
 * Decodes and checks JSON-RPC parameters and builds replies for the system-info, tunnel and
 * handshake methods, and parses backup-schedule and tunnel updates. The type initializer sets up
 * static tables that drive this parsing: a 24-hour time pattern, the tunnel tool order, and
 * per-tool allowlists of credential and website keys. The Try parsers walk every key of params and
 * reject unknown or wrongly typed keys with a message from BridgeMethodSchemas. They build an
 * update object only after every check passes. The read helpers turn absent, null or wrongly typed
 * values into null, and the projection helpers write stored records as wire JSON with empty fields
 * left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace VelraNo.Services.Bridge;

/// <summary>
/// JSON-RPC 2.0 method dispatcher.
/// </summary>
public sealed partial class BridgeRouter
{
    /// <summary>
    /// Runs once before the router's static members are first used, so every table below is filled
    /// before any request is parsed.
    /// </summary>
    static BridgeRouter()
    {
        // Sixty seconds, set here so all instances share one value.
        DefaultOperationTimeout = TimeSpan.FromSeconds(60);
        // Its three entries also appear at the end of KnownAliases.
        KnownNames = new[]
        {
            BridgeMethods.DomainLogData,
            BridgeMethods.DomainLogOpen,
            BridgeMethods.DomainLogStatus,
        };
        KnownAliases = new[]
        {
            BridgeMethods.LogTerminal,
            BridgeMethods.LogDataRead,
            BridgeMethods.LogDataPoll,
            BridgeMethods.LogStop,
            BridgeMethods.LogStatus,
            BridgeMethods.LogClean,
            BridgeMethods.LogDownload,
            BridgeMethods.LogClose,
            BridgeMethods.LogList,
            BridgeMethods.DomainLogData,
            BridgeMethods.DomainLogOpen,
            BridgeMethods.DomainLogStatus,
            BridgeMethods.LogTunnelPoll,
            BridgeMethods.LogViewData,
            BridgeMethods.LogContent,
        };
        // Matches zero-padded 24-hour times: "09:30" and "23:59" match, while "9:30", "24:00" and
        // "12:60" do not. TryParseBackupUpdate checks the time parameter against it.
        NamePattern = new Regex(@"^([01][0-9]|2[0-3]):[0-5][0-9]$",
            RegexOptions.Compiled);

        // Install order of the gateway tools; the tunnel list is sorted by it.
        ExtraNames = new[]
        {
            BridgeMethodSchemas.ServicesCategoryFrp,
            BridgeMethodSchemas.ServicesCategoryNgrok,
            BridgeMethodSchemas.ServicesCategoryCloudflared,
            BridgeMethodSchemas.ServicesCategorySsh,
        };

        // Flat credential keys each tool accepts on a tunnel update.
        NameGroups = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            [BridgeMethodSchemas.ServicesCategoryFrp] = new[]
            {
                BridgeMethodSchemas.ParamKeyServerAddr,
                BridgeMethodSchemas.ParamKeyServerPort,
                BridgeMethodSchemas.ParamKeyAuthToken,
            },
            [BridgeMethodSchemas.ServicesCategoryNgrok] = Array.Empty<string>(),
            [BridgeMethodSchemas.ServicesCategoryCloudflared] = new[]
            {
                BridgeMethodSchemas.ParamKeyAuthToken,
            },
            [BridgeMethodSchemas.ServicesCategorySsh] = new[]
            {
                BridgeMethodSchemas.ParamKeyAuthToken,
            },
        };

        // Keys a websites-array entry may carry, per tool.
        AliasGroups = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            [BridgeMethodSchemas.ServicesCategoryFrp] = new[]
            {
                BridgeMethodSchemas.ParamKeyLocalDomain,
                BridgeMethodSchemas.ParamKeyCustomDomain,
                BridgeMethodSchemas.ParamKeyAcmeCertName,
            },
            [BridgeMethodSchemas.ServicesCategoryNgrok] = new[]
            {
                BridgeMethodSchemas.ParamKeyLocalDomain,
                BridgeMethodSchemas.ParamKeySubDomain,
                BridgeMethodSchemas.ParamKeyPrimaryDomain,
            },
            [BridgeMethodSchemas.ServicesCategoryCloudflared] = new[]
            {
                BridgeMethodSchemas.ParamKeyLocalDomain,
                BridgeMethodSchemas.ParamKeyCustomDomain,
            },
            [BridgeMethodSchemas.ServicesCategorySsh] = new[]
            {
                BridgeMethodSchemas.ParamKeyLocalDomain,
                BridgeMethodSchemas.ParamKeyCustomDomain,
            },
        };
    }

    /// <summary>
    /// Builds a partial schedule update in which null means "not sent", so only supplied fields
    /// change. The first bad key stops parsing and sets error. No cross-field check is made here;
    /// for example, weekDay is accepted whatever everyPeriod says.
    /// </summary>
    private static bool TryParseBackupUpdate(
        JsonRpcRequest request,
        out BackupScheduleUpdateRequest? update,
        out string? error)
    {
        update = null;
        error = null;

        // Nullable locals let a missing key stay distinct from a sent value such as false or 0.
        bool? enabled = null;
        string? time = null;
        int? retentionDays = null;
        string? backupFolder = null;
        List<string>? modules = null;
        string? everyPeriod = null;
        string? weekDay = null;
        int? monthDay = null;
        // Tracks whether any real setting was seen, so a request that holds only clientRequestId
        // is still rejected below.
        var sawAny = false;

        // Missing params become an empty object, so the loop does nothing and the request fails
        // with the at-least-one-parameter error.
        var arguments = request.Params ?? new JsonObject();
        foreach (var kv in arguments)
        {
            switch (kv.Key)
            {
                // clientRequestId is allowed but does not count as a setting.
                case BridgeMethodSchemas.ParamKeyClientRequestId:
                    continue;
                // The guarded case has to come before the plain case with the same key, because
                // the first matching case wins. A null, string or number value for enabled is
                // caught here.
                case BridgeMethodSchemas.ParamKeyEnabled
                    when kv.Value is null ||
                         (kv.Value.GetValueKind() != JsonValueKind.True &&
                          kv.Value.GetValueKind() != JsonValueKind.False):
                    error = BridgeMethodSchemas.EnabledParamError;
                    return false;
                case BridgeMethodSchemas.ParamKeyEnabled:
                    // The guard above has ruled out null and non-boolean values, so this GetValue
                    // cannot throw.
                    enabled = kv.Value.GetValue<bool>();
                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyTime
                    when kv.Value is null ||
                         kv.Value.GetValueKind() != JsonValueKind.String:
                    error = BridgeMethodSchemas.TimeParamError;
                    return false;
                case BridgeMethodSchemas.ParamKeyTime:
                    time = kv.Value.GetValue<string>();
                    // Shape is checked before range: a string such as "7:5" gets the format error,
                    // not the type error.
                    if (!NamePattern.IsMatch(time))
                    {
                        error = BridgeMethodSchemas.TimeParamFormatError;
                        return false;
                    }

                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyRetentionDays:
                    // Accepts only whole, non-negative numbers that fit in int. For example, 7 and
                    // 7.0 become 7, 7.5 fails because Math.Floor(7.5) is 7, and -1 fails the range
                    // test.
                    if (kv.Value is null ||
                        kv.Value.GetValueKind() != JsonValueKind.Number ||
                        !kv.Value.AsValue().TryGetValue<double>(out var retentionRaw) ||
                        retentionRaw != Math.Floor(retentionRaw) ||
                        retentionRaw is < 0 or > int.MaxValue)
                    {
                        error = BridgeMethodSchemas.RetentionParamError;
                        return false;
                    }
                    // The cast is exact because the value was checked above to be whole and within
                    // int range.
                    retentionDays = (int)retentionRaw;
                    sawAny = true;
                    continue;
                // An empty string is rejected along with non-strings, so the folder can never be
                // cleared to "" through this path.
                case BridgeMethodSchemas.ParamKeyBackupFolder
                    when kv.Value is null ||
                         kv.Value.GetValueKind() != JsonValueKind.String ||
                         string.IsNullOrEmpty(kv.Value.GetValue<string>()):
                    error = BridgeMethodSchemas.BackupFolderParamError;
                    return false;
                case BridgeMethodSchemas.ParamKeyBackupFolder:
                    backupFolder = kv.Value.GetValue<string>();
                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyModules:
                    // A non-array value, including null, fails here.
                    if (kv.Value is not JsonArray arr)
                    {
                        error = BridgeMethodSchemas.ModulesParamShapeError;
                        return false;
                    }
                    // An empty array passes and yields an empty list, which is kept apart from
                    // modules being null (not sent).
                    modules = new List<string>();
                    foreach (var node in arr)
                    {
                        if (node is null || node.GetValueKind() != JsonValueKind.String)
                        {
                            error = BridgeMethodSchemas.ModulesParamItemError;
                            return false;
                        }
                        var item = node.GetValue<string>();
                        // The unknown-module error names the bad item and then lists every known
                        // module, joined by the shared separator.
                        if (!BridgeBackupScheduleMerge.KnownModules.Contains(item))
                        {
                            error = BridgeMethodSchemas.ModulesParamUnknownModulePrefix + item +
                                    BridgeMethodSchemas.ModulesParamUnknownModuleSuffix +
                                    string.Join(BridgeMethodSchemas.ErrorListSeparator,
                                        BridgeBackupScheduleMerge.KnownModules);
                            return false;
                        }
                        modules.Add(item);
                    }

                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyEveryPeriod
                    when kv.Value is null ||
                         kv.Value.GetValueKind() != JsonValueKind.String:
                    error = BridgeMethodSchemas.EveryPeriodParamError;
                    return false;
                case BridgeMethodSchemas.ParamKeyEveryPeriod:
                    everyPeriod = kv.Value.GetValue<string>();
                    // Only periods present as keys in PeriodToFrequency are accepted.
                    if (!BridgeBackupScheduleMerge.PeriodToFrequency.ContainsKey(everyPeriod))
                    {
                        error = BridgeMethodSchemas.EveryPeriodParamUnknownError;
                        return false;
                    }

                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyWeekDay
                    when kv.Value is null ||
                         kv.Value.GetValueKind() != JsonValueKind.String:
                    error = BridgeMethodSchemas.WeekDayParamError;
                    return false;
                case BridgeMethodSchemas.ParamKeyWeekDay:
                    weekDay = kv.Value.GetValue<string>();
                    if (!BridgeBackupScheduleMerge.KnownWeekDays.Contains(weekDay))
                    {
                        error = BridgeMethodSchemas.WeekDayParamUnknownError +
                                string.Join(BridgeMethodSchemas.ErrorListSeparator,
                                    BridgeBackupScheduleMerge.KnownWeekDays);
                        return false;
                    }

                    sawAny = true;
                    continue;
                case BridgeMethodSchemas.ParamKeyMonthDay:
                    // Same whole-number check as retentionDays, but bounded to 1..31: 15 passes,
                    // while 0, 32 and 15.5 fail. Whether the day exists in a given month is not
                    // checked here.
                    if (kv.Value is null ||
                        kv.Value.GetValueKind() != JsonValueKind.Number ||
                        !kv.Value.AsValue().TryGetValue<double>(out var monthDayRaw) ||
                        monthDayRaw != Math.Floor(monthDayRaw) ||
                        monthDayRaw is < 1 or > 31)
                    {
                        error = BridgeMethodSchemas.MonthDayParamError;
                        return false;
                    }
                    monthDay = (int)monthDayRaw;
                    sawAny = true;
                    continue;
                default:
                    // Any key not handled above fails the whole request, and the message names
                    // that key.
                    error = BridgeMethodSchemas.BackupScheduleUnknownParamPrefix + kv.Key;
                    return false;
            }
        }

        if (!sawAny)
        {
            error = BridgeMethodSchemas.AtLeastOneParamError;
            return false;
        }

        // This is reached only when every key is valid and at least one setting was present.
        update = new BackupScheduleUpdateRequest
        {
            Enabled = enabled,
            Time = time,
            RetentionDays = retentionDays,
            BackupFolder = backupFolder,
            Modules = modules,
            EveryPeriod = everyPeriod,
            WeekDay = weekDay,
            MonthDay = monthDay,
        };
        return true;
    }

    /// <summary>
    /// Returns null when params or the key is missing or the value is not an array. Null and empty
    /// items are skipped, so ["a", "", null] gives ["a"].
    /// </summary>
    private static List<string>? ReadStringArray(JsonRpcRequest request, string key)
    {
        try
        {
            if (request.Params?[key] is not JsonArray arr) return null;
            var list = new List<string>();
            foreach (var item in arr)
            {
                // A non-string item makes GetValue throw, and the catch below then drops the whole
                // list to null instead of returning a partial one.
                var s = item?.GetValue<string>();
                if (!string.IsNullOrEmpty(s))
                    list.Add(s);
            }
            return list;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This and the next two readers fold absent params, a missing key, JSON null and a value that
    /// can't be read as the type into one null result. Callers cannot tell a bad value from a
    /// missing one.
    /// </summary>
    private static bool? ReadNullableOptionalBoolean(JsonRpcRequest request, string key)
    {
        try
        {
            return request.Params?[key]?.GetValue<bool>();
        }
        catch
        {
            return null;
        }
    }

    private static string? ReadNullableOptionalString(JsonRpcRequest request, string key)
    {
        try
        {
            return request.Params?[key]?.GetValue<string>();
        }
        catch
        {
            return null;
        }
    }

    private static int? ReadNullableOptionalInt(JsonRpcRequest request, string key)
    {
        try
        {
            return request.Params?[key]?.GetValue<int>();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Same fail-soft read as above, but against an already extracted object such as the cors
    /// block.
    /// </summary>
    private static bool? ReadOptionalBool(JsonObject json, string key)
    {
        try
        {
            return json[key]?.GetValue<bool>();
        }
        catch
        {
            return null;
        }
    }

    private static string? ReadOptionalString(JsonObject json, string key)
    {
        try
        {
            return json[key]?.GetValue<string>();
        }
        catch
        {
            return null;
        }
    }

    private static int? ReadOptionalInt(JsonObject json, string key)
    {
        try
        {
            return json[key]?.GetValue<int>();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Pull typed CORS request fields out of the envelope's <c>params.cors</c>
    /// object, if present. Fail-soft on malformed entries: anything off-shape
    /// is treated as "absent".
    /// </summary>
    private static WebsiteCorsRequest? ExtractCors(JsonRpcRequest request)
    {
        // The as-cast turns a non-object cors value into null, so it is treated the same as a
        // missing one.
        var cors = request.Params?[BridgeMethodSchemas.ParamKeyCors] as JsonObject;
        if (cors is null) return null;

        // Each field is read on its own, so one malformed field becomes null without affecting the
        // others.
        return new WebsiteCorsRequest
        {
            Enabled = ReadOptionalBool(cors, BridgeMethodSchemas.ParamKeyEnabled),
            AllowOrigin = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyAllowOrigin),
            AllowMethods = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyAllowMethods),
            AllowHeaders = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyAllowHeaders),
            AllowCredentials = ReadOptionalBool(cors, BridgeMethodSchemas.ParamKeyAllowCredentials),
            MaxAge = ReadOptionalInt(cors, BridgeMethodSchemas.ParamKeyMaxAge),
            ExposedHeaders = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyExposedHeaders),
            RequestHeaders = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyRequestHeaders),
            RequestMethods = ReadOptionalString(cors, BridgeMethodSchemas.ParamKeyRequestMethods),
        };
    }

    /// <summary>
    /// Reports host and app details. A failure in the data layer becomes error -32003, with the
    /// exception message as the error data.
    /// </summary>
    private JsonRpcResponse HandleSystemInfo(JsonRpcRequest request)
    {
        SystemInfoResult info;
        try
        {
            info = data.GetSystemInfo();
        }
        catch (Exception ex)
        {
            return Error(request, -32003,
                BridgeMethodSchemas.SystemIntegrationCallFailedMessage, ex.Message);
        }
        // CPU and memory fields are nested under their own sub-objects, not placed flat in the
        // result.
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            [BridgeWire.SystemInfo.Platform] = info.Platform,
            [BridgeWire.SystemInfo.OsVersion] = info.OsVersion,
            [BridgeWire.SystemInfo.AppVersion] = info.AppVersion,
            [BridgeWire.SystemInfo.Cpu] = new JsonObject
            {
                [BridgeWire.SystemInfo.Architecture] = info.CpuArchitecture,
                [BridgeWire.SystemInfo.CpuCores] = info.CpuCores,
            },
            [BridgeWire.SystemInfo.Memory] = new JsonObject
            {
                [BridgeWire.SystemInfo.MemoryTotalBytes] = info.MemoryTotalBytes,
            },
        });
    }

    private JsonRpcResponse HandleTunnelList(JsonRpcRequest request)
    {
        var arr = new JsonArray();
        // Records are sorted into gateway install order before each one is projected with ToWire.
        foreach (var record in OrderForWire(data.ListTunnels()))
        {
            arr.Add(ToWire(record));
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            [BridgeWire.TunnelList.Tunnels] = arr,
        });
    }

    private JsonRpcResponse HandleTunnelDetail(JsonRpcRequest request)
    {
        // A non-string tool is read as null, so it gets the same "tool required" error as a
        // missing one.
        var tool = ReadNullableOptionalString(request, BridgeMethodSchemas.ParamKeyTool);
        if (string.IsNullOrEmpty(tool))
        {
            return Error(request, -32004, BridgeMethodSchemas.TunnelToolRequired);
        }

        // The name is compared case-insensitively against stored records, not against KnownTools.
        // A tool with no record gets the unknown-tool error. If there are duplicates, the stable
        // sort keeps the earlier one first.
        var record = OrderForWire(data.ListTunnels())
            .FirstOrDefault(r => string.Equals(r.Tool, tool, StringComparison.OrdinalIgnoreCase));
        if (record is null)
        {
            return Error(request, -32004,
                BridgeMethodSchemas.TunnelUnknownToolPrefix + tool);
        }

        return JsonRpcResponse.Success(request.Id, ToWire(record));
    }

    /// <summary>
    /// Parse and validate <c>params.tool</c> for the tunnel RPCs. Returns true
    /// on success (with <paramref name="slug"/> set to the canonical slug); on
    /// failure populates <paramref name="error"/> with a message that names
    /// the offending value.
    /// </summary>
    private static bool TryReadToolSlug(
        JsonRpcRequest request,
        out string? slug,
        out string? error)
    {
        var slugParam = ReadNullableOptionalString(request, BridgeMethodSchemas.ParamKeyTool);
        if (string.IsNullOrEmpty(slugParam))
        {
            slug = null;
            error = BridgeMethodSchemas.TunnelToolRequired;
            return false;
        }

        // Returns the spelling stored in KnownTools, so a request that sends the tool in different
        // casing maps to one canonical slug.
        var canonical = BridgeTunnelMerge.KnownTools.FirstOrDefault(
            k => string.Equals(k, slugParam, StringComparison.OrdinalIgnoreCase));
        if (canonical is null)
        {
            slug = null;
            error = BridgeMethodSchemas.TunnelUnknownToolPrefix + slugParam;
            return false;
        }

        slug = canonical;
        error = null;
        return true;
    }

    /// <summary>
    /// Decode and validate a tunnel credential update. Flat keys must be in
    /// the tool's allowed credential keys; each entry of the websites array
    /// is validated against the tool's website keys.
    /// </summary>
    private static bool TryParseTunnelUpdate(
        JsonRpcRequest request,
        out TunnelUpdateRequest? update,
        out string? error)
    {
        // The update stays null on every failure path. error is set by TryReadToolSlug or by the
        // checks below.
        update = null;
        if (!TryReadToolSlug(request, out var tool, out error))
        {
            return false;
        }

        // This relies on every slug from KnownTools having an entry in both NameGroups and
        // AliasGroups, because the indexer throws on a missing key.
        var allowedKeys = NameGroups[tool!];
        var websiteKeys = AliasGroups[tool!];
        string? serverAddr = null;
        string? serverPort = null;
        string? authToken = null;
        JsonArray? websitesArr = null;

        var arguments = request.Params ?? new JsonObject();
        foreach (var kv in arguments)
        {
            var key = kv.Key;
            // tool was already consumed by TryReadToolSlug, and clientRequestId carries no update
            // data.
            if (key == BridgeMethodSchemas.ParamKeyTool ||
                key == BridgeMethodSchemas.ParamKeyClientRequestId)
            {
                continue;
            }

            // These three credential keys are known to the router overall, but each tool accepts
            // only its own subset. Ngrok's list is empty, so any of them fails for ngrok.
            if (key == BridgeMethodSchemas.ParamKeyServerAddr ||
                key == BridgeMethodSchemas.ParamKeyServerPort ||
                key == BridgeMethodSchemas.ParamKeyAuthToken)
            {
                if (!allowedKeys.Contains(key))
                {
                    error = BridgeMethodSchemas.TunnelParamPrefix + key +
                            BridgeMethodSchemas.TunnelUnknownParamForToolPrefix + tool +
                            BridgeMethodSchemas.TunnelUnknownParamForToolSuffix;
                    return false;
                }

                // With required set, a non-string value is rejected. A JSON null still passes and
                // leaves the field null.
                if (!TryReadOptionalNarrowString(arguments, key, out var value, required: true))
                {
                    error = BridgeMethodSchemas.TunnelParamPrefix + key +
                            BridgeMethodSchemas.TunnelParamStringTypeSuffix;
                    return false;
                }

                if (key == BridgeMethodSchemas.ParamKeyServerAddr)
                {
                    serverAddr = value;
                }
                else if (key == BridgeMethodSchemas.ParamKeyServerPort)
                {
                    serverPort = value;
                }
                else
                {
                    authToken = value;
                }
                continue;
            }

            if (key == BridgeMethodSchemas.ParamKeyWebsites)
            {
                if (kv.Value is not JsonArray arr)
                {
                    error = BridgeMethodSchemas.TunnelWebsitesParamShapeError;
                    return false;
                }
                websitesArr = arr;
                continue;
            }

            // Any other key fails with the generic unknown-parameter message, and the message
            // names the key.
            error = BridgeMethodSchemas.BackupScheduleUnknownParamPrefix + key;
            return false;
        }

        // The port travels as a string but must parse as an int from 1 to 65535. For example,
        // "8080" passes, while "0", "70000" and "abc" fail.
        if (serverPort is not null &&
            (!int.TryParse(serverPort, out var parsedPort) || parsedPort is < 1 or > 65535))
        {
            error = BridgeMethodSchemas.TunnelServerPortRangeMessage;
            return false;
        }

        List<TunnelWebsiteUpdate>? websites = null;
        // Entries are checked only after all flat keys have passed. An empty array gives an empty
        // list, not null.
        if (websitesArr is not null)
        {
            websites = new List<TunnelWebsiteUpdate>();
            foreach (var node in websitesArr)
            {
                if (node is not JsonObject obj)
                {
                    error = BridgeMethodSchemas.TunnelWebsitesParamItemShapeError;
                    return false;
                }

                // The first bad entry stops parsing, and its own message is passed up unchanged.
                if (!TryReadWebsiteUpdate(obj, tool!, websiteKeys, out var site, out error))
                {
                    return false;
                }
                websites.Add(site!);
            }
        }

        update = new TunnelUpdateRequest
        {
            Tool = tool,
            ServerAddr = serverAddr,
            ServerPort = serverPort,
            AuthToken = authToken,
            Websites = websites,
        };
        return true;
    }

    /// <summary>
    /// Decode and validate one websites-array entry against the tool's known
    /// website keys. On failure populates <paramref name="error"/> with a
    /// message that names the offending value.
    /// </summary>
    private static bool TryReadWebsiteUpdate(
        JsonObject arguments,
        string tool,
        string[] wireKeys,
        out TunnelWebsiteUpdate? parsed,
        out string? error)
    {
        // Validates one websites entry against the key list for its tool. localDomain is required;
        // the other fields are optional strings.
        parsed = null;
        error = null;

        // Pre-pass: report the first key that isn't allowed for this tool.
        foreach (var kv in arguments)
        {
            // The key check runs before any value is read, so an unknown key is reported even when
            // other values are also malformed.
            if (!wireKeys.Contains(kv.Key))
            {
                error = BridgeMethodSchemas.TunnelWebsiteUnknownKeyPrefix + kv.Key +
                        BridgeMethodSchemas.TunnelWebsiteUnknownKeyForToolPrefix + tool +
                        BridgeMethodSchemas.TunnelUnknownParamForToolSuffix;
                return false;
            }
        }

        // localDomain is the only required field on a website update.
        if (!TryReadOptionalNarrowString(
                arguments,
                BridgeMethodSchemas.ParamKeyLocalDomain,
                out var localDomainStr,
                required: true) ||
            string.IsNullOrEmpty(localDomainStr))
        {
            error = BridgeMethodSchemas.TunnelWebsiteUpdateLocalDomainRequired;
            return false;
        }

        try
        {
            parsed = new TunnelWebsiteUpdate
            {
                LocalDomain = localDomainStr,
                CustomDomain = ReadStringParam(BridgeMethodSchemas.ParamKeyCustomDomain),
                SubDomain = ReadStringParam(BridgeMethodSchemas.ParamKeySubDomain),
                PrimaryDomain = ReadStringParam(BridgeMethodSchemas.ParamKeyPrimaryDomain),
                AcmeCertName = ReadStringParam(BridgeMethodSchemas.ParamKeyAcmeCertName),
            };
            return true;
        }
        catch (Exception)
        {
            // A non-string value makes GetValue throw; report a typed
            // message instead of the raw exception text.
            error = BridgeMethodSchemas.TunnelWebsiteUpdateParseFailureMessage;
            return false;
        }

        // Keys missing from the entry, or set to null, give null. Keys not allowed for the tool
        // were already rejected by the key check, so they never reach this function.
        string? ReadStringParam(string key)
        {
            if (!arguments.TryGetPropertyValue(key, out var node) || node is null)
            {
                return null;
            }

            return node.GetValue<string>();
        }
    }

    /// <summary>
    /// Read an optional string param and verify the wire shape is a JSON
    /// string. A missing or null value is accepted with a null result; a
    /// non-string value is rejected only when <paramref name="required"/> is set.
    /// </summary>
    private static bool TryReadOptionalNarrowString(
        JsonObject args,
        string name,
        out string? value,
        bool required = false)
    {
        // A missing or null value counts as success with a null result. A non-string fails only
        // when required is set; otherwise it quietly reads as null. For example, {"serverPort":
        // 7000} with required true returns false.
        value = null;
        if (!args.TryGetPropertyValue(name, out var node) || node is null)
        {
            return true;
        }

        if (node.GetValueKind() != JsonValueKind.String) return !required;

        value = node.GetValue<string>();
        return true;
    }

    /// <summary>
    /// Bring a list of <see cref="TunnelRecord"/> into wire presentation
    /// order: gateway install order, with unknown tools after them.
    /// </summary>
    private static IEnumerable<TunnelRecord> OrderForWire(IEnumerable<TunnelRecord> records)
    {
        // Tools are ranked by their index in ExtraNames, and tools not in it get ExtraNames.Length
        // (4). So [ssh, custom, frp] becomes [frp, ssh, custom]. OrderBy is stable, so unknown
        // tools keep their input order. The IndexOf lookup is case-sensitive.
        return records
            .OrderBy(r => Array.IndexOf(ExtraNames, r.Tool) is var idx && idx >= 0 ? idx : ExtraNames.Length);
    }

    /// <summary>
    /// Project a <see cref="TunnelRecord"/> onto the wire RPC payload shape.
    /// <c>HasCertFile</c> is omitted when null rather than serialised as JSON null.
    /// </summary>
    private static JsonObject ToWire(TunnelRecord record)
    {
        var envelope = new JsonObject();
        // Settings with null or empty values are left out, and the remaining settings are passed
        // through BridgeRedaction.Redact before they go on the wire.
        foreach (var kv in record.Settings)
        {
            if (!string.IsNullOrEmpty(kv.Value)) envelope[kv.Key] = kv.Value;
        }

        var sitesArray = new JsonArray();
        foreach (var site in record.Websites)
        {
            var obj = ToWire(site);
            // A website row with no non-empty fields projects to an empty object and is dropped
            // from the array.
            if (obj.Count > 0) sitesArray.Add(obj);
        }

        var result = new JsonObject
        {
            [BridgeMethodSchemas.ParamKeyTool] = record.Tool,
            [BridgeMethodSchemas.ParamKeySettings] = BridgeRedaction.Redact(envelope),
            [BridgeMethodSchemas.ParamKeyWebsites] = sitesArray,
            [BridgeWire.TunnelInstall.ServiceStatusSegment] = BridgeServiceMapper.ToWire(record.ServiceStatus),
        };
        // The property pattern writes the flag only when HasCertFile has a value, so a null stays
        // absent and is not written as JSON null.
        if (record.HasCertFile is { } hasCertFile)
        {
            result[BridgeMethodSchemas.ParamKeyHasCertFile] = hasCertFile;
        }
        return result;
    }

    /// <summary>
    /// Writes only the non-empty fields, so a row with every field empty gives an empty object.
    /// </summary>
    private static JsonObject ToWire(TunnelWebsiteRow row)
    {
        var result = new JsonObject();
        if (!string.IsNullOrEmpty(row.LocalDomain))
            result[BridgeMethodSchemas.ParamKeyLocalDomain] = row.LocalDomain;
        if (!string.IsNullOrEmpty(row.CustomDomain))
            result[BridgeMethodSchemas.ParamKeyCustomDomain] = row.CustomDomain;
        if (!string.IsNullOrEmpty(row.SubDomain))
            result[BridgeMethodSchemas.ParamKeySubDomain] = row.SubDomain;
        if (!string.IsNullOrEmpty(row.PrimaryDomain))
            result[BridgeMethodSchemas.ParamKeyPrimaryDomain] = row.PrimaryDomain;
        if (!string.IsNullOrEmpty(row.AcmeCertName))
            result[BridgeMethodSchemas.ParamKeyAcmeCertName] = row.AcmeCertName;
        return result;
    }

    /// <summary>
    /// Marks the connection as authenticated when the client token matches authTokenBytes, and
    /// otherwise returns error -32001. A failed attempt does not change state.
    /// </summary>
    private JsonRpcResponse HandleHandshake(JsonRpcRequest request, ConnectionState state)
    {
        string? client = null;
        try
        {
            // A token that is missing or not a string ends up as null and fails the check below.
            client = request.Params?[BridgeMethodSchemas.ParamKeyHandshakeToken]?.GetValue<string>();
        }
        catch
        {
            client = null;
        }

        // FixedTimeEquals returns false for arrays of different lengths, and for equal lengths its
        // running time does not depend on where the bytes differ. The token is first encoded as
        // UTF-8 so it can be compared against the stored bytes.
        if (!string.IsNullOrEmpty(client) &&
            CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(client),
                authTokenBytes))
        {
            // Authentication is stored on the per-connection state, so it applies only to this
            // connection.
            state.Authenticated = true;
            return JsonRpcResponse.Success(request.Id, new JsonObject
            {
                [BridgeMethodSchemas.NotificationsEnableSuccessKey] = true,
            });
        }

        return Error(request, -32001, BridgeMethodSchemas.AuthErrorMessage);
    }

    /// <summary>
    /// Wraps a code, message and optional data into a failure response that echoes the request id.
    /// </summary>
    private static JsonRpcResponse Error(JsonRpcRequest request, int code, string message, object? data = null)
                => JsonRpcResponse.Failure(request.Id, new JsonRpcError(code, message, data));

    /// <summary>
    /// Adapter that forwards each reported value to a callback.
    /// </summary>
    private sealed class ProgressProxy<T>(Action<T> sink) : IProgress<T>
    {
        /// <summary>
        /// Calls the sink right away on the reporting thread. Unlike Progress&lt;T&gt;, it does not
        /// post to a captured synchronization context.
        /// </summary>
        public void Report(T value) => sink(value);
    }
}
