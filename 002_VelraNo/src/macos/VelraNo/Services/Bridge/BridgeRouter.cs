/*
 * Handles the backup and certificate JSON-RPC methods, each as a private async handler that turns
 * one JsonRpcRequest into one JsonRpcResponse. Each handler first reads and checks its parameters
 * and answers -32004 when they are missing or malformed. Delete, restore and certificate delete
 * then check a listing from the data service so that an unknown target gets -32002. After that,
 * TryConfirm must return Gate.Proceed before the handler calls the data service. Service failures
 * map to -32003, and success returns a JsonObject tied to the request's Id.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge;

public sealed partial class BridgeRouter
{
    // MARK: - backup.create
    private async Task<JsonRpcResponse> HandleBackupCreateAsync(JsonRpcRequest request)
    {
        var name = ReadNullableOptionalString(request, "name");
        // An empty name is treated the same as an absent one, so both get -32004 before anything
        // else is read.
        if (string.IsNullOrEmpty(name))
        {
            return Error(request, -32004, "backup.create requires 'name'");
        }
        // Items are read without validation and handed to the service as-is, even if the parameter
        // is absent.
        var items = ReadStringArray(request, "items");
        // Any gate result other than Proceed ends the call with the response TryConfirm produced;
        // the null-forgiving operator relies on blocked being set whenever the gate does not
        // proceed.
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        var output = await data.CreateBackupAsync(name, items);
        if (!output.Success)
        {
            return Error(request, -32003, output.Detail ?? "backup.create failed");
        }
        var response = new JsonObject { ["success"] = true };
        // backup_id is only written when the service returned one, so a successful reply may hold
        // just success=true.
        if (output.BackupId != null) response["backup_id"] = output.BackupId;
        return JsonRpcResponse.Success(request.Id, response);
    }

    // MARK: - backup.delete
    private async Task<JsonRpcResponse> HandleBackupDeleteAsync(JsonRpcRequest request)
    {
        var id = ReadNullableOptionalString(request, "id");
        if (string.IsNullOrEmpty(id))
        {
            return Error(request, -32004, "backup.delete requires 'id'");
        }
        // 先确认备份存在，再申请写权限
        if (!data.ListBackups().Any(backup => backup.Id == id))
        {
            return Error(request, -32002, "backup not found: " + id);
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        // Found is checked again because the listing above and this delete are separate calls to
        // the data service, and the delete can still report no match.
        var result = await data.DeleteBackupAsync(id);
        if (!result.Found)
        {
            return Error(request, -32002, "backup not found: " + id);
        }
        var response = new JsonObject { ["success"] = true };
        // The echoed id comes from the service result, not from the request.
        if (result.Id != null) response["id"] = result.Id;
        return JsonRpcResponse.Success(request.Id, response);
    }

    // MARK: - backup.restore
    private async Task<JsonRpcResponse> HandleBackupRestoreAsync(JsonRpcRequest request)
    {
        var backupId = ReadNullableOptionalString(request, "backup_id");
        if (string.IsNullOrEmpty(backupId))
        {
            return Error(request, -32004, "backup.restore requires 'backup_id'");
        }
        // An unknown backup_id fails with -32002 here, before any confirmation is asked for.
        if (!data.ListBackups().Any(backup => backup.Id == backupId))
        {
            return Error(request, -32002, "backup not found: " + backupId);
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        var output = await data.RestoreBackupAsync(backupId);
        return output.Success
            ? JsonRpcResponse.Success(request.Id, new JsonObject { ["success"] = true })
            : Error(request, -32003, output.Detail ?? "backup.restore failed");
    }

    // MARK: - backup.set_schedule
    private async Task<JsonRpcResponse> HandleBackupSetScheduleAsync(JsonRpcRequest request)
    {
        // Parsing and its error text come from TryParseBackupUpdate, and a parse failure is always
        // reported as -32004.
        if (!TryParseBackupUpdate(request, out var scheduleRequest, out var parseError))
        {
            return Error(request, -32004, parseError);
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        var output = await data.SetBackupScheduleAsync(scheduleRequest);
        // A reported success with no schedule is treated as a failure, because the reply needs a
        // schedule to serialise.
        if (!output.Success || output.Schedule == null)
        {
            // The service decides the code: InvalidParams gives -32004, any other failure gives
            // -32003, and both carry output.Detail.
            return output.InvalidParams
                ? Error(request, -32004, "backup.set_schedule invalid params", output.Detail)
                : Error(request, -32003, "backup.set_schedule failed", output.Detail);
        }
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            ["success"] = true,
            ["schedule"] = ScheduleToJson(output.Schedule),
        });
    }

    // MARK: - certificate.reissue
    // scope=all 重签全部证书；scope=single 需要 serial 或 host_id 指定目标。
    private async Task<JsonRpcResponse> HandleCertificateReissueAsync(JsonRpcRequest request)
    {
        var scope = ReadNullableOptionalString(request, "scope");
        // Because && binds tighter than ||, this rejects a null or empty scope, or any scope that
        // is neither value. For example, "ALL" passes and is lowercased to "all" at the service
        // call.
        if (string.IsNullOrEmpty(scope)
            || !scope.Equals("all", StringComparison.OrdinalIgnoreCase)
            && !scope.Equals("single", StringComparison.OrdinalIgnoreCase))
        {
            return Error(request, -32004, "certificate.reissue requires scope: all or single");
        }
        // ?? only falls through on null, so a serial that is present, even an empty one, hides
        // host_id. The all scope still passes along whatever target was read.
        var target = ReadNullableOptionalString(request, "serial") ?? ReadNullableOptionalString(request, "host_id");
        if (scope.Equals("single", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(target))
        {
            return Error(request, -32004, "certificate.reissue scope=single requires serial or host_id");
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        // manual_delete defaults to false when absent, and it is read only after confirmation,
        // since it only affects the service call.
        var manualDelete = ReadNullableOptionalBoolean(request, "manual_delete") ?? false;
        var output = await data.ReissueCertificatesAsync(scope.ToLowerInvariant(), target, manualDelete);
        return output.Success
            ? JsonRpcResponse.Success(request.Id, new JsonObject
            {
                ["reissued"] = ToJsonArray(output.Reissued ?? []),
            })
            : Error(request, -32003, "certificate.reissue failed", output.Detail);
    }

    // MARK: - certificate.delete
    // 按 serial 或 host_id 删除（serial 优先）。
    private async Task<JsonRpcResponse> HandleCertificateDeleteAsync(JsonRpcRequest request)
    {
        var serial = ReadNullableOptionalString(request, "serial");
        var hostId = ReadNullableOptionalString(request, "host_id");
        if (string.IsNullOrEmpty(serial) && string.IsNullOrEmpty(hostId))
        {
            return Error(request, -32004,
                "certificate.delete requires serial or host_id");
        }
        // 先确认证书存在，再申请写权限
        var snapshot = data.ListCertificates();
        // serial takes priority: host_id is used only when serial is null or empty, even if both
        // are given.
        var byHostId = string.IsNullOrEmpty(serial);
        // This one label serves both not-found errors, for example "host_id=web1" for a host
        // lookup or the bare serial otherwise.
        var missingId = byHostId ? "host_id=" + hostId : serial;
        // Both lookups ignore case. A host_id matches if it is any entry in a row's HostIds list,
        // and a serial must equal the row's Serial.
        var present = byHostId
            ? snapshot.Any(row => row.HostIds.Contains(hostId!, StringComparer.OrdinalIgnoreCase))
            : snapshot.Any(row => string.Equals(row.Serial, serial, StringComparison.OrdinalIgnoreCase));
        if (!present)
        {
            return Error(request, -32002,
                "certificate.delete target not found: " + missingId);
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        var result = byHostId
            ? await data.DeleteCertificateByHostIdAsync(hostId!)
            : await data.DeleteCertificateAsync(serial!);
        if (!result.Found)
        {
            return Error(request, -32002,
                "certificate.delete target not found: " + missingId);
        }
        var response = new JsonObject();
        if (result.Serial != null) response["serial"] = result.Serial;
        // deleted is always true here, while serial appears only when the service reports one.
        response["deleted"] = true;
        return JsonRpcResponse.Success(request.Id, response);
    }

    // MARK: - certificate.issue
    private async Task<JsonRpcResponse> HandleCertificateIssueAsync(JsonRpcRequest request)
    {
        var commonName = ReadNullableOptionalString(request, "common_name");
        var domains = ReadStringArray(request, "domains");
        // A domains parameter that is absent (null) or an empty list is rejected together with a
        // missing common_name.
        if (string.IsNullOrEmpty(commonName) || domains is null || domains.Count == 0)
        {
            return Error(request, -32004,
                "certificate.issue requires non-empty common_name and domains");
        }
        // Domains are checked in order, and the first invalid entry is named in the error.
        foreach (var entry in domains)
        {
            if (!Validator.IsValidDomainWildcard(entry))
            {
                return Error(request, -32004,
                    string.Concat("certificate.issue domain '", entry, "' is not a valid hostname or wildcard domain"));
            }
        }
        var organization = ReadNullableOptionalString(request, "organization");
        var country = ReadNullableOptionalString(request, "country");
        var hash = ReadNullableOptionalString(request, "hash");
        var keyAlgorithm = ReadNullableOptionalString(request, "key_algorithm");
        var keySize = ReadNullableOptionalInt(request, "key_size");
        var root = ReadNullableOptionalString(request, "root");
        // Hash, key algorithm, key size and root are checked together. InvalidArgs maps to -32004
        // and Unsupported to -32003, and any other result continues.
        var validation = BridgeCertService.ValidateIssueParams(
            hash, keyAlgorithm, root, keySize, out var validationDetail);
        if (validation == BridgeCertService.CertIssueValidation.InvalidArgs)
        {
            return Error(request, -32004, validationDetail!);
        }
        if (validation == BridgeCertService.CertIssueValidation.Unsupported)
        {
            return Error(request, -32003, validationDetail!);
        }
        // 通配符或多域名证书需要显式放行
        if ((domains.Any(domain => domain.StartsWith("*.", StringComparison.Ordinal)) || domains.Count > 1)
            && !vipEntitled())
        {
            // The entitlement gate fires for any "*." domain or for more than one domain.
            // ["a.com","b.com"] is refused without entitlement even with no wildcard, while
            // ["a.com"] passes on.
            return Error(request, -32005,
                "certificate.issue with a protected preissue upstream domain requires its own single-host request; remote pre-issue would pass as currentHostInvited=false");
        }
        if (TryConfirm(request, request.Method, out var blocked) != Gate.Proceed)
        {
            return blocked!;
        }
        var output = await data.IssueCertificateAsync(
            commonName,
            domains,
            organization,
            country,
            hash,
            keyAlgorithm,
            keySize,
            root);
        if (!output.Success)
        {
            return Error(request, -32003, "certificate.issue failed", output.Detail);
        }
        var response = new JsonObject();
        if (output.Serial != null) response["serial"] = output.Serial;
        if (output.CommonName != null) response["common_name"] = output.CommonName;
        // domains and not_after are always written, while serial and common_name are added only
        // when the service returned them.
        response["domains"] = ToJsonArray(output.Domains);
        response["not_after"] = ToJsonNode(output.NotAfter);
        return JsonRpcResponse.Success(request.Id, response);
    }
}
