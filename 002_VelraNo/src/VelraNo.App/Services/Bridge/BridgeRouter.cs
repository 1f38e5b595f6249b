/*
 * Handlers in this part of the router turn JSON-RPC requests into calls on the `data` service and
 * shape the returned records into `JsonObject` results; optional fields are usually left out when
 * null rather than sent as null. Read handlers pass straight through. `HandleHostUpsert` and
 * `HandleHostDelete` first check their own parameters and then go through `TryConfirm`, a
 * two-round gate. The first request, sent without a confirmToken, gets back a token from the
 * `confirmations` store. The action only runs when the same request is sent again with that token.
 * Literal error codes are reused across handlers: -32002 for absent things, -32003 for failed
 * actions and -32004 for bad input or a rejected token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace VelraNo.Services.Bridge;

/// <summary>
/// Routes JSON-RPC requests onto the App's data services.
/// </summary>
public sealed partial class BridgeRouter
{
    /// <summary>
    /// Emits one object per certificate in the order `ListCertificates` yields them, with dates
    /// passed through `Iso` and the domain and host-id lists through `ToJsonArray`. Every key is
    /// written even when its value is null, unlike the host and model lists. No certificates gives
    /// an empty "certificates" array.
    /// </summary>
    private JsonRpcResponse HandleCertList(JsonRpcRequest req)
    {
        JsonArray arr = [];
        foreach (CertificateRecord cert in data.ListCertificates())
        {
            arr.Add(new JsonObject
            {
                ["serial"] = cert.Serial,
                ["commonName"] = cert.CommonName,
                ["domains"] = ToJsonArray(cert.Domains),
                ["type"] = cert.Type,
                ["managedBy"] = cert.ManagedBy,
                ["notAfter"] = Iso(cert.NotAfter),
                ["id"] = cert.Id,
                ["requestMethod"] = cert.RequestMethod,
                ["status"] = cert.CertStatus,
                ["keyLength"] = cert.KeyLength,
                ["usagePurpose"] = cert.UsagePurpose,
                ["hosts"] = ToJsonArray(cert.HostIds),
                ["issuedAt"] = Iso(cert.IssuedAt)
            });
        }
        return JsonRpcResponse.Success(req.Id, new JsonObject { ["certificates"] = arr });
    }

    private JsonRpcResponse HandleHostList(JsonRpcRequest req)
    {
        JsonArray arr = [];
        foreach (HostRecord host in data.ListHosts())
        {
            JsonObject entry = new()
            {
                ["ip"] = host.Ip,
                ["domain"] = host.Domain,
                ["enabled"] = host.Enabled
            };
            // The "comment" key is present only when set, so clients must read a missing key as no
            // comment.
            if (host.Comment != null)
            {
                entry["comment"] = host.Comment;
            }
            arr.Add(entry);
        }
        return JsonRpcResponse.Success(req.Id, new JsonObject { ["hosts"] = arr });
    }

    /// <summary>
    /// Runs every diagnostic and filters afterwards, so a scope narrows the reply but not the work
    /// done. Only cancellation is caught and turned into -32006. Any other exception from
    /// `RunDiagnostics` leaves this method uncaught.
    /// </summary>
    private JsonRpcResponse HandleRuntimeDiagnostics(JsonRpcRequest req)
    {
        string? scope = ReadOptionalString(req.Params, "scope");
        IReadOnlyList<DiagnosticCheck> checks;
        try { checks = data.RunDiagnostics(); }
        catch (OperationCanceledException)
        {
            return Error(req, -32006, "diagnostic probe was cancelled", null);
        }

        JsonArray arr = [];
        // For example, scope "dns" keeps a check whose scope is "DNS". An empty or missing scope
        // keeps all checks.
        foreach (DiagnosticCheck c in checks.Where(c => ScopeMatches(scope, c.Scope)))
        {
            JsonObject entry = new()
            {
                ["scope"] = c.Scope,
                ["name"] = c.Name,
                ["ok"] = c.Ok
            };
            if (c.Detail != null)
            {
                entry["detail"] = c.Detail;
            }
            arr.Add(entry);
        }
        return JsonRpcResponse.Success(req.Id, new JsonObject { ["checks"] = arr });
    }

    // An omitted scope matches every check.
    private static bool ScopeMatches(string? scope, string candidate) =>
        string.IsNullOrEmpty(scope) || string.Equals(scope, candidate, StringComparison.OrdinalIgnoreCase);

    private JsonRpcResponse HandleOllamaModelList(JsonRpcRequest req)
    {
        IReadOnlyList<OllamaModelRecord>? models = data.ListOllamaModels();
        // A null list means Ollama is unreachable and gives -32002, while an empty list is a
        // success with an empty "models" array.
        if (models == null)
        {
            return Error(req, -32002, "Ollama is not running", null);
        }

        JsonArray arr = [];
        foreach (OllamaModelRecord model in models)
        {
            JsonObject entry = new()
            {
                ["name"] = model.Name,
                ["parameter"] = model.Parameter,
                ["installed"] = model.Installed
            };
            if (model.Size != null)
            {
                entry["size"] = model.Size;
            }
            arr.Add(entry);
        }

        return JsonRpcResponse.Success(req.Id, new JsonObject { ["models"] = arr });
    }

    private JsonRpcResponse HandleBackupList(JsonRpcRequest req)
    {
        string? category = ReadOptionalString(req.Params, "category");
        JsonArray arr = [];
        // Unlike `ScopeMatches`, this filter is case-sensitive, since string `==` compares
        // ordinally. Only a null category disables it, so an empty-string category keeps only
        // backups whose category is empty.
        foreach (BackupRecord backup in data.ListBackups().Where(b => category == null || b.Category == category))
        {
            arr.Add(new JsonObject
            {
                ["id"] = backup.Id,
                ["category"] = backup.Category,
                ["createdAt"] = Iso(backup.CreatedAt),
                ["path"] = backup.Path,
                ["size"] = backup.Size
            });
        }
        return JsonRpcResponse.Success(req.Id, new JsonObject { ["backups"] = arr });
    }

    private JsonRpcResponse HandleBackupScheduleGet(JsonRpcRequest req)
    {
        BackupSchedule schedule = data.GetBackupSchedule();
        return JsonRpcResponse.Success(req.Id, ScheduleToJson(schedule));
    }

    /// <summary>
    /// "enabled" and "everyPeriod" are always written. Every other field appears only when set,
    /// with nullable values unwrapped so they serialize as plain numbers or `Iso` strings.
    /// </summary>
    private static JsonObject ScheduleToJson(BackupSchedule schedule)
    {
        JsonObject json = new() { ["enabled"] = schedule.Enabled };
        if (schedule.Cron != null)
        {
            json["cron"] = schedule.Cron;
        }
        json["everyPeriod"] = schedule.EveryPeriod;
        if (schedule.WeekDay != null)
        {
            json["weekDay"] = schedule.WeekDay;
        }
        if (schedule.MonthDay.HasValue)
        {
            json["monthDay"] = schedule.MonthDay.Value;
        }
        if (schedule.Retention.HasValue)
        {
            json["retention"] = schedule.Retention.Value;
        }
        if (schedule.LastRun.HasValue)
        {
            json["lastRun"] = Iso(schedule.LastRun.Value);
        }
        if (schedule.NextRun.HasValue)
        {
            json["nextRun"] = Iso(schedule.NextRun.Value);
        }
        return json;
    }

    private JsonRpcResponse HandleRuntimeConfigRead(JsonRpcRequest req)
    {
        string? serviceType = ReadOptionalString(req.Params, "serviceType");
        // A null or empty serviceType is rejected before any read. Version is optional and
        // forwarded as null when absent.
        if (string.IsNullOrEmpty(serviceType))
        {
            return Error(req, -32004, "missing serviceType", null);
        }

        string? version = ReadOptionalString(req.Params, "version");
        ServiceConfigResult read = data.ReadServiceConfig(serviceType, version);
        if (!read.Found)
        {
            return Error(req, -32002, "unknown service: " + serviceType, null);
        }

        // The reply names the service as `read.Service` reports it, not as the caller spelled it.
        // The null-forgiving operator relies on `Found` implying `Service` is set.
        JsonObject result = new() { ["serviceType"] = read.Service! };
        if (read.Version != null)
        {
            result["version"] = read.Version;
        }
        result["config"] = StrMap(read.Config);
        return JsonRpcResponse.Success(req.Id, result);
    }

    private JsonRpcResponse HandleSubscriptionGet(JsonRpcRequest req)
    {
        SubscriptionInfo sub = data.GetSubscription();
        // Login is checked before anything else, so a logged-out caller sees only -32001. "vip",
        // "recurring" and "quantity" are always present, while the rest appear only when set.
        if (!sub.LoggedIn)
        {
            return Error(req, -32001, "not logged in", null);
        }

        JsonObject result = new() { ["plan"] = sub.Plan, ["isTrial"] = sub.IsTrial };
        if (sub.BillingCycle != null)
        {
            result["billingCycle"] = sub.BillingCycle;
        }
        if (sub.StartsAt.HasValue)
        {
            result["startsAt"] = Iso(sub.StartsAt.Value);
        }
        if (sub.EndsAt.HasValue)
        {
            result["endsAt"] = Iso(sub.EndsAt.Value);
        }
        result["vip"] = sub.Vip;
        if (sub.PlanStatus != null)
        {
            result["planStatus"] = sub.PlanStatus;
        }
        result["recurring"] = sub.Recurring;
        result["quantity"] = sub.Quantity;
        if (sub.TrialEndsAt.HasValue)
        {
            result["trialEndsAt"] = Iso(sub.TrialEndsAt.Value);
        }
        if (sub.LastCheckedAt.HasValue)
        {
            result["lastCheckedAt"] = Iso(sub.LastCheckedAt.Value);
        }
        if (sub.NextCheckAt.HasValue)
        {
            result["nextCheckAt"] = Iso(sub.NextCheckAt.Value);
        }
        return JsonRpcResponse.Success(req.Id, result);
    }

    /// <summary>Result of <see cref="TryConfirm"/>.</summary>
    private enum Gate
    {
        /// <summary>The token matched; the caller should execute the destructive action.</summary>
        Proceed,
        /// <summary>No token was present; a fresh one was issued — the caller returns its response as-is.</summary>
        Issued,
        /// <summary>A token was present but rejected — the caller returns its response as-is.</summary>
        Rejected
    }

    /// <summary>
    /// Strips the confirmToken from a deep copy of the params, so the method plus the remaining
    /// params form the same fingerprint when the token is issued and when it is checked. The
    /// caller's `req.Params` is left untouched. Null params become an empty object, so requests
    /// without params can still be confirmed. The out `response` is null only for `Proceed`.
    /// </summary>
    private Gate TryConfirm(JsonRpcRequest req, string method, out JsonRpcResponse? response)
    {
        JsonObject forMac = req.Params?.DeepClone().AsObject() ?? [];
        if (forMac.TryGetPropertyValue(BridgeMethods.ConfirmTokenKey, out JsonNode? tokenNode))
        {
            forMac.Remove(BridgeMethods.ConfirmTokenKey);
        }

        string? token = null;
        // `GetValue<string>` throws on a number, boolean or other non-string node. Swallowing that
        // makes such a token count as absent, so the caller is issued a new token rather than
        // rejected.
        try { token = tokenNode?.GetValue<string>(); } catch { /* non-string token: treated as absent */ }

        if (string.IsNullOrEmpty(token))
        {
            BridgeConfirmationStore.IssuedConfirmation issued = confirmations.Issue(method, forMac);
            // Whole seconds left, rounded and floored at zero. For example, an expiry 29.6 s away
            // gives 30, and one already passed gives 0.
            int expiresIn = (int)Math.Max(0, Math.Round((issued.ExpiresAt - DateTime.UtcNow).TotalSeconds));
            response = JsonRpcResponse.Success(req.Id, new JsonObject
            {
                ["confirmationRequired"] = true,
                [BridgeMethods.ConfirmTokenKey] = issued.Token,
                ["expiresIn"] = expiresIn,
                ["method"] = method,
                ["description"] = "Re-send the same request with this confirmToken to proceed."
            });
            return Gate.Issued;
        }

        // Every rejection uses -32004, with the message telling the cause apart. The default
        // branch covers `Unknown` and any other value the store returns.
        switch (confirmations.Validate(token, method, forMac))
        {
            case BridgeConfirmationStore.ValidationResult.Valid:
                response = null;
                return Gate.Proceed;
            case BridgeConfirmationStore.ValidationResult.Expired:
                response = Error(req, -32004, "confirmToken expired", null);
                return Gate.Rejected;
            case BridgeConfirmationStore.ValidationResult.Mismatch:
                response = Error(req, -32004,
                    "confirmToken does not match the method and parameters", null);
                return Gate.Rejected;
            case BridgeConfirmationStore.ValidationResult.Replayed:
                response = Error(req, -32004, "confirmToken already used", null);
                return Gate.Rejected;
            default: // Unknown
                response = Error(req, -32004, "confirmToken is unknown or has expired", null);
                return Gate.Rejected;
        }
    }

    private async Task<JsonRpcResponse> ServiceControl(JsonRpcRequest req, bool start)
    {
        // The missing-parameter error uses `BridgeMethods.ErrBadParams`, where other handlers
        // write -32004 literally. Start and stop run without confirmation.
        string? serviceType = ReadOptionalString(req.Params, "serviceType");
        if (string.IsNullOrEmpty(serviceType))
        {
            return Error(req, BridgeMethods.ErrBadParams, "missing serviceType", null);
        }

        ServiceActionResult result = await data.RunServiceActionAsync(serviceType, start ? "start" : "stop");

        return result.Ok
            ? JsonRpcResponse.Success(req.Id, new JsonObject { ["ok"] = true })
            : Error(req, -32003, result.Detail ?? "service action failed", null);
    }

    private JsonRpcResponse HandleHostUpsert(JsonRpcRequest req)
    {
        string? ip = ReadOptionalString(req.Params, "ip");
        string? domain = ReadOptionalString(req.Params, "domain");
        // Parameters are checked before `TryConfirm` so a malformed request never gets a token.
        // Because the comment stays in the params, it is part of the fingerprint passed to the
        // store.
        if (string.IsNullOrEmpty(ip) || string.IsNullOrEmpty(domain))
        {
            return Error(req, -32004, "host.upsert requires ip and domain", null);
        }

        // `Issued` and `Rejected` both hand back the response `TryConfirm` prepared, so it is
        // non-null here.
        if (TryConfirm(req, BridgeMethods.HostUpsert, out JsonRpcResponse? confirmResponse) != Gate.Proceed)
        {
            return confirmResponse!;
        }

        string? comment = ReadOptionalString(req.Params, "comment");
        HostOpResult result = data.UpsertHost(ip, domain, comment);
        if (result.Status == HostOpStatus.Ok)
        {
            JsonObject ok = new();
            if (result.Ip != null)
            {
                ok["ip"] = result.Ip;
            }
            if (result.Domain != null)
            {
                ok["domain"] = result.Domain;
            }
            ok["enabled"] = result.Enabled;
            return JsonRpcResponse.Success(req.Id, ok);
        }

        // Only `NotElevated` and `InvalidArgs` get specific messages. Every other non-Ok status
        // becomes a generic -32003 that carries `result.Detail` as extra data.
        return result.Status switch
        {
            HostOpStatus.NotElevated => Error(req, -32003,
                "modifying /etc/hosts requires admin privileges", null),
            HostOpStatus.InvalidArgs => Error(req, -32004,
                result.Detail ?? "invalid host", null),
            _ => Error(req, -32003, "failed to update the hosts file", result.Detail)
        };
    }

    private JsonRpcResponse HandleHostDelete(JsonRpcRequest req)
    {
        string? domain = ReadOptionalString(req.Params, "domain");
        if (string.IsNullOrEmpty(domain))
        {
            return Error(req, -32004, "host.delete requires domain", null);
        }

        // The existence check ignores case and runs before confirmation, so deleting an unmapped
        // domain fails with -32002 without a token being issued.
        if (!data.ListHosts().Any(h => string.Equals(h.Domain, domain, StringComparison.OrdinalIgnoreCase)))
        {
            return Error(req, -32002, "no local mapping for " + domain, null);
        }

        if (TryConfirm(req, BridgeMethods.HostDelete, out JsonRpcResponse? confirmResponse) != Gate.Proceed)
        {
            return confirmResponse!;
        }

        HostOpResult result = data.DeleteHost(domain);
        if (result.Status == HostOpStatus.Ok)
        {
            JsonObject ok = new();
            if (result.Domain != null)
            {
                ok["domain"] = result.Domain;
            }
            ok["removed"] = true;
            return JsonRpcResponse.Success(req.Id, ok);
        }

        return result.Status switch
        {
            HostOpStatus.NotElevated => Error(req, -32003,
                "modifying /etc/hosts requires admin privileges", null),
            HostOpStatus.NotFound => Error(req, -32002, "no local mapping for " + domain, null),
            _ => Error(req, -32003, "failed to update the hosts file", result.Detail)
        };
    }

    private async Task<JsonRpcResponse> HandleCertIssue(JsonRpcRequest req)
    {
        string domain = ReadOptionalString(req.Params, "domain") ?? string.Empty;
        // The primary domain is always first, followed by the comma-separated "san" entries,
        // trimmed and with empty entries dropped. For example, domain "a.test" and san "b.test,
        // ,c.test" give ["a.test","b.test","c.test"]. The primary domain is not removed if it also
        // appears in san, and a missing domain is passed as an empty string.
        List<string> domains = [domain, .. (ReadOptionalString(req.Params, "san") ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];
        // A missing keySize is sent as the string "0", and missing keyType and encryptMethod as
        // empty strings. Days and issuer stay null when absent. Issuance has no confirmation step.
        CertIssueResult result = await data.IssueCertificateAsync(domain, domains,
            ReadOptionalString(req.Params, "keyType") ?? string.Empty,
            (ReadOptionalInt(req.Params, "keySize") ?? 0).ToString(),
            ReadOptionalString(req.Params, "encryptMethod") ?? string.Empty,
            null, ReadOptionalInt(req.Params, "days"), ReadOptionalString(req.Params, "issuer"));
        if (result.Success)
        {
            JsonObject ok = [];
            ok["cert"] = new JsonObject
            {
                ["serial"] = result.Serial,
                ["commonName"] = result.CommonName,
                ["domains"] = ToJsonArray(result.Domains ?? [])
            };
            return JsonRpcResponse.Success(req.Id, ok);
        }

        return Error(req, BridgeMethods.ErrCertFailed, result.Detail ?? "certificate issuance failed", null);
    }
}
