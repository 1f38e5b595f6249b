/*
 * Merges a client-supplied set of top-level JSON fields into one stored settings record chosen by
 * service name, and reports the outcome as a ConfigWriteResult. WriteAsync runs on the thread pool
 * and looks up the service in FieldRules. It then resolves the settings key, filling in a version
 * for versioned rules and falling back to the first installed version in AppSettings. Next it
 * loads and parses the existing JSON and checks every incoming key; only if all keys pass does it
 * overwrite them and upsert the serialized object through DatabaseHelper. Validation is
 * all-or-nothing, so the first failing key returns before anything is written, and exceptions come
 * back as Fail results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models;

namespace VelraNo.Services.Bridge;

    /// <summary>
    /// 桥接配置写入的结果。
    /// </summary>
    public sealed class ConfigWriteResult
    {
        /// <summary>
        /// Success and IsRejected together give three outcomes. Ok means written. Fail covers an
        /// unknown service, no usable version or an exception. Rejected covers input the caller may
        /// not write.
        /// </summary>
        public bool Success { get; init; }

        /// <summary>
        /// Only Ok sets this, and WriteAsync always calls Ok with its default of true, so every
        /// successful write reports that a restart is needed.
        /// </summary>
        public bool NeedsRestart { get; init; }

        public string? Detail { get; init; }

        public bool IsRejected { get; init; }

        public static ConfigWriteResult Ok(bool needsRestart = true) =>
            new() { Success = true, NeedsRestart = needsRestart };

        public static ConfigWriteResult Fail(string detail) =>
            new() { Success = false, Detail = detail };

        /// <summary>
        /// Rejected results come from empty input or a disallowed key; Detail names the key when
        /// one caused it.
        /// </summary>
        public static ConfigWriteResult Rejected(string detail) =>
            new() { Success = false, IsRejected = true, Detail = detail };
    }

    /// <summary>
    /// Three tables drive validation. ProtectedWriteFields lists names that are always refused, and
    /// AlwaysWritableFields lists names allowed even when absent from the stored JSON. FieldRules
    /// maps each accepted service name, case-insensitively, to a settings key and whether a version
    /// goes into that key. Any other incoming key is writable only if it already exists at the top
    /// level of the stored object.
    /// </summary>
    public static class BridgeConfigWriteService
    {
        /// <summary>
        /// 禁止通过桥接写入的字段。
        /// </summary>
        private static readonly string[] ProtectedWriteFields =
        {
            daa.eqy.auw(), daa.eqy.qE(), daa.eqy.auX(), daa.eqy.aux(), daa.eqy.auY(),
            daa.eqy.auy(), daa.eqy.auZ(), daa.eqy.auz(), daa.eqy.aVA(),
        };

        /// <summary>
        /// 即使现有配置中不存在也允许写入的字段。
        /// </summary>
        private static readonly HashSet<string> AlwaysWritableFields = new(StringComparer.OrdinalIgnoreCase)
        {
            daa.eqy.aVa(), daa.eqy.aVB(),
        };

        /// <summary>
        /// 允许写入的服务 → 目标 Key。
        /// </summary>
        private static readonly Dictionary<string, WriteFieldRule> FieldRules =
            new(StringComparer.OrdinalIgnoreCase)
            {
                [daa.eqy.tZ()] = new WriteFieldRule(Versioned: true, TargetKey: daa.eqy.aVb()),
                [daa.eqy.tY()] = new WriteFieldRule(Versioned: true, TargetKey: daa.eqy.aVC()),
                [daa.eqy.tz()] = new WriteFieldRule(Versioned: true, TargetKey: daa.eqy.aVc()),
                [daa.eqy.ty()] = new WriteFieldRule(Versioned: true, TargetKey: daa.eqy.aVD()),
                [daa.eqy.qw()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVd()),
                [daa.eqy.qX()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVE()),
                [daa.eqy.pF()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVe()),
                [daa.eqy.pf()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVF()),
                [daa.eqy.pG()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVf()),
                [daa.eqy.nB()] = new WriteFieldRule(Versioned: true, TargetKey: daa.eqy.aVG()),
                [daa.eqy.pk()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVg()),
                [daa.eqy.pl()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVH()),
                [daa.eqy.aVh()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVI()),
                [daa.eqy.pH()] = new WriteFieldRule(Versioned: false, TargetKey: daa.eqy.aVi()),
            };

        /// <summary>
        /// 按服务写入本期已确认的白名单字段。
        /// </summary>
        /// <param name="service">服务标识（前端 service 字段）</param>
        /// <param name="version">客户端显式传入的版本号（可选）</param>
        /// <param name="fields">待写字段，key 为客户端字段名</param>
        public static async Task<ConfigWriteResult> WriteAsync(string service, string? version,
                                                               IReadOnlyDictionary<string,
                                                                   JsonNode?> fields)
        {
            // Task.Run moves the synchronous database calls off the caller's thread. The whole
            // body is wrapped, so any exception becomes a Fail result instead of a faulted task.
            return await Task.Run(() =>
            {
                try
                {
                    // 1) 服务校验
                    if (!FieldRules.TryGetValue(service, out var rule))
                    {
                        // The lookup ignores case because FieldRules uses OrdinalIgnoreCase; an
                        // unknown service gives Fail, not Rejected.
                        return ConfigWriteResult.Fail(daa.eqy.cEA() + service);
                    }

                    // 2) 字段非空校验
                    if (fields.Count == 0)
                    {
                        // Empty input is refused before any database read.
                        return ConfigWriteResult.Rejected(daa.eqy.cEa());
                    }

                    // 3) 解析目标 Key
                    string targetKeyName;
                    if (rule.Versioned)
                    {
                        // 动态 Key 服务：{version} → 实际版本
                        var ver = string.IsNullOrEmpty(version)
                                      ? FindDefaultVersion(service)
                                      : version;
                        // A null or empty client version falls back to FindDefaultVersion. If that
                        // also gives nothing, for example because no installed entry exists for
                        // the service, the write fails.
                        if (string.IsNullOrEmpty(ver))
                        {
                            return ConfigWriteResult.Fail(daa.eqy.cEB() + service);
                        }
                        // Each occurrence of the placeholder in the target key is replaced with
                        // the version exactly as given, which yields a separate settings key per
                        // version.
                        targetKeyName = rule.TargetKey.Replace(daa.eqy.cEb(), ver);
                    }
                    else
                    {
                        targetKeyName = rule.TargetKey;
                    }

                    // 4) 读取现有配置 JSON
                    var existingJson = DatabaseHelper.GetSettingValueByName(targetKeyName);
                    JsonObject merged;
                    // A missing or empty stored value starts as an empty object, so until the
                    // record holds other keys only AlwaysWritableFields names can pass the check
                    // below.
                    if (!string.IsNullOrEmpty(existingJson))
                    {
                        try
                        {
                            // A stored value that parses to JSON null gives an empty object. Valid
                            // JSON that is not an object makes AsObject throw, and the catch below
                            // also turns that into an empty object.
                            merged = JsonNode.Parse(existingJson)?.AsObject()
                                ?? new JsonObject();
                        }
                        catch (Exception)
                        {
                            // 既有 JSON 损坏时按空对象处理（不阻断本次写入）
                            merged = new JsonObject();
                        }
                    }
                    else
                    {
                        merged = new JsonObject();
                    }

                    // 5) 字段白名单校验 + 敏感字段防写入
                    var knownTopLevelKeys = new HashSet<string>(
                        merged.Select(kv => kv.Key),
                        StringComparer.OrdinalIgnoreCase);

                    // Each key is checked in this order, and the first failure decides the
                    // message: sensitive per BridgeRedaction, then protected, then unknown.
                    // Matching against the allow set and the stored keys ignores case. Example:
                    // with stored {"alpha":1}, an incoming "Alpha" that is neither sensitive nor
                    // protected passes, while "beta" is rejected.
                    foreach (var incomingKey in fields.Keys)
                    {
                        if (BridgeRedaction.IsSensitiveKey(incomingKey))
                        {
                            return ConfigWriteResult.Rejected(daa.eqy.cEC() + incomingKey
                                                + daa.eqy.cEc());
                        }

                        if (IsProtectedField(incomingKey))
                        {
                            return ConfigWriteResult.Rejected(daa.eqy.cEC() + incomingKey
                                                + daa.eqy.cED());
                        }

                        if (!AlwaysWritableFields.Contains(incomingKey) && !knownTopLevelKeys.Contains(incomingKey))
                        {
                            return ConfigWriteResult.Rejected($"{daa.eqy.cEC()}{incomingKey}{daa.eqy.cEd()}{service}{daa.eqy.alK()}");
                        }
                    }

                    // 6) 通过校验后写入（顶层字段覆盖）
                    foreach (var (key, value) in fields)
                    {
                        // DeepClone detaches the value from the caller's tree, since a JsonNode
                        // can belong to only one parent. A null value is stored as JSON null.
                        merged[key] = value?.DeepClone();
                    }

                    // 7) 落库
                    var serialized = merged.ToJsonString();
                    // The whole stored value is replaced by the merged object, so stored keys
                    // absent from the input keep their old values.
                    DatabaseHelper.UpsertSettingByKeyName(targetKeyName, serialized);

                    return ConfigWriteResult.Ok();
                }
                catch (Exception ex)
                {
                    return ConfigWriteResult.Fail(ex.Message);
                }
            });
        }

        /// <summary>
        /// A linear scan of the protected list that ignores case.
        /// </summary>
        private static bool IsProtectedField(string fieldName)
        {
            return ProtectedWriteFields.Any(field => fieldName.Equals(field, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 查找默认版本号（IsInstalled=true 的第一个）。
        /// </summary>
        private static string? FindDefaultVersion(string serviceName)
        {
            // A null AllServices list counts as empty. When several installed entries match, the
            // first in list order wins, and an empty result is treated by WriteAsync as no
            // version.
            var installed = (AppSettings.Instance.AllServices ?? new List<ServiceItemModel>())
                .Where(item => item.ServiceName.Equals(serviceName,
                                                       StringComparison.OrdinalIgnoreCase)
                               && item.IsInstalled)
                .ToList();

            return installed.Count <= 0
                       ? null
                       : installed[0].MajorVersion;
        }

        /// <summary>
        /// For Versioned rules WriteAsync fills the version into TargetKey; otherwise TargetKey is
        /// used exactly as written.
        /// </summary>
        private sealed record WriteFieldRule(bool Versioned, string TargetKey);
    }
