/*
 * Handles JSON-RPC calls that create, update, delete and enable websites. Each handler reads its
 * parameters from the request and validates them. On the first failure it returns an Error
 * response at once; otherwise it passes a request object to the data service and maps the result
 * to a JsonRpcResponse. Create and update share the same checks: domains must pass
 * Validator.IsValidDomainWildcard, the type string goes through BridgeWebsiteMapper, and each
 * website type has its own required fields. Update also loads the stored website so its checks can
 * fall back to current values, and it must pass TryConfirm before anything is saved.
 */
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services.Bridge;

public sealed partial class BridgeRouter
{
    /// <summary>
    /// Explicit numbers fix each member's integer value, so Rejected is also what
    /// default(GateResult) yields.
    /// </summary>
    private enum GateResult
    {
        Rejected = 0,
        Allowed = 1,
        Unavailable = 2,
    }

    /// <summary>
    /// Validates every parameter before touching the data service, so a rejected request changes
    /// nothing; only a fully valid request reaches CreateWebsiteAsync.
    /// </summary>
    private async Task<JsonRpcResponse> HandleWebsiteCreate(
        JsonRpcRequest request)
    {
        // A missing or empty name, or a missing or empty domain list, fails with -32004 before any
        // other check runs.
        string name = ReadNullableOptionalString(request, daa.eqy.aQX());
        var domains = ReadStringArray(request, daa.eqy.avg());
        if (string.IsNullOrEmpty(name) || domains == null || domains.Count == 0)
            return Error(request, -32004, daa.eqy.cFy(), null);

        // Stops at the first invalid domain, and the error message includes that domain so the
        // caller can see which entry failed.
        foreach (string domain in domains)
            if (!Validator.IsValidDomainWildcard(domain))
                return Error(request, -32004,
                    daa.eqy.cew() + domain + daa.eqy.aFB(), null);

        // An absent type defaults to PHP; an unknown one is refused.
        string type = ReadNullableOptionalString(request, daa.eqy.aoh());
        // The PHP default is set first and is only replaced when a type string is present and
        // BridgeWebsiteMapper recognises it.
        var websiteType = WebsiteType.Php;
        if (type != null)
        {
            var parsedType = BridgeWebsiteMapper.WebsiteTypeFromWire(type);
            if (parsedType is null)
                return Error(request, -32004,
                    daa.eqy.cFZ() + type, null);
            websiteType = parsedType.Value;
        }

        // Type-aware requireds.
        string rootPath = ReadNullableOptionalString(request, daa.eqy.avh());
        // All type-specific fields are read up front, but only the ones the chosen type needs are
        // required; the rest are passed through as given.
        string proxyHost = ReadNullableOptionalString(request, daa.eqy.avM());
        int? proxyPort = ReadNullableOptionalInt(request, daa.eqy.avm());
        string redirectUrl = ReadNullableOptionalString(request, daa.eqy.avN());
        switch (websiteType)
        {
            // When the type was absent, type is null, so the message concatenates another daa.eqy
            // string where the type would go.
            case WebsiteType.Php or WebsiteType.Static:
                if (string.IsNullOrEmpty(rootPath))
                    return Error(request, -32004,
                        daa.eqy.aFB() + (type ?? daa.eqy.nB()) +
                        daa.eqy.cFz(), null);
                break;
            case WebsiteType.Rproxy:
                if (string.IsNullOrEmpty(proxyHost) || proxyPort == null)
                    return Error(request, -32004,
                        daa.eqy.cfA(), null);
                // The port must fit the TCP range, so 0 or 70000 is rejected, while 1 and 65535
                // are accepted.
                if (proxyPort.Value is < 1 or > 65535)
                    return Error(request, -32004,
                        daa.eqy.cfa() + proxyPort.Value, null);
                break;
            case WebsiteType.Redirect:
                if (string.IsNullOrEmpty(redirectUrl))
                    return Error(request, -32004,
                        daa.eqy.cfB(), null);
                break;
        }

        // A null or false value both become false, so SSL is off unless the caller explicitly asks
        // for it.
        bool ssl = ReadNullableOptionalBoolean(request, daa.eqy.aJM()) == true;
        // RootPath and Server become empty strings when absent. Most other optional fields stay
        // null, so the service can tell omitted values from given ones.
        var createRequest = new CreateWebsiteRequest
        {
            Name = name,
            Domains = domains,
            Type = websiteType,
            RootPath = rootPath ?? string.Empty,
            Server = ReadNullableOptionalString(request, daa.eqy.avI()) ?? string.Empty,
            PhpVersion = ReadNullableOptionalString(request, daa.eqy.avl()),
            Rewrite = ReadNullableOptionalString(request, daa.eqy.avZ()),
            ProxyHost = proxyHost,
            ProxyPort = proxyPort,
            RedirectUrl = redirectUrl,
            RedirectCode = ReadNullableOptionalInt(request, daa.eqy.avn()),
            Scheme = BridgeWebsiteMapper.SchemeFromWire(ReadNullableOptionalString(request, daa.eqy.avH())),
            Ssl = ssl,
            SslMode = BridgeWebsiteMapper.SslModeFromWire(ReadNullableOptionalString(request, daa.eqy.avi())),
            SslEmail = ReadNullableOptionalString(request, daa.eqy.avz()),
            SslCertId = ReadNullableOptionalString(request, daa.eqy.aWA()),
            SslCertPath = ReadNullableOptionalString(request, daa.eqy.aWa()),
            SslKeyPath = ReadNullableOptionalString(request, daa.eqy.aWB()),
            HttpPort = ReadNullableOptionalInt(request, daa.eqy.avj()),
            HttpsPort = ReadNullableOptionalInt(request, daa.eqy.avK()),
            Cors = ExtractCors(request),
            FullyCustomMode = ReadNullableOptionalBoolean(request, daa.eqy.avk()),
            FullyCustomCode = ReadNullableOptionalString(request, daa.eqy.aWb()),
            // Explicit false means disabled; absent means enabled.
            Enabled = ReadNullableOptionalBoolean(request, daa.eqy.aoJ()) != false,
            Starred = ReadNullableOptionalBoolean(request, daa.eqy.avJ()) == true,
        };

        // A site counts as basic when it has at most one domain, default ports (80 and 443, or
        // unset), an SSL mode other than ACME, and is not in fully custom mode. Anything else
        // needs vipEntitled(). For example, two domains, or HttpPort 8080, fails the basic test
        // and is refused with -32005 for a caller without entitlement.
        if (createRequest.FullyCustomMode == true
            || !(createRequest.Domains.Count <= 1
                && createRequest.HttpPort is null or 80
                && createRequest.HttpsPort is null or 443
                && createRequest.SslMode != SSLMode.ACME))
        {
            if (!vipEntitled())
                return Error(request, -32005,
                    daa.eqy.cfb(), null);
        }

        // The service can still refuse the site after these checks, so each save status maps to
        // its own error code.
        var result = await data.CreateWebsiteAsync(createRequest);
        return result.Status switch
        {
            WebsiteSaveStatus.Ok => JsonRpcResponse.Success(request.Id, new JsonObject
            {
                [daa.eqy.aWO()] = true,
                [daa.eqy.aQX()] = createRequest.Name,
            }),
            WebsiteSaveStatus.VipRequired => Error(request,
                -32005, daa.eqy.cfC(), null),
            WebsiteSaveStatus.AcmeCertNotSelected => Error(request,
                -32004, daa.eqy.cfc(), null),
            // The duplicate case carries the service's existing-name reason
            // into the message.
            WebsiteSaveStatus.AlreadyExists => Error(request,
                -32003, result.Detail ??
                    daa.eqy.cfD(), null),
            WebsiteSaveStatus.ReloadFailed => Error(request,
                -32003, daa.eqy.cfd(), null),
            _ => Error(request, -32003, daa.eqy.cfE(), null),
        };
    }

    /// <summary>
    /// Unlike create, every field except the name is optional, and a null value in
    /// UpdateWebsiteRequest means the field is left unchanged.
    /// </summary>
    private async Task<JsonRpcResponse> HandleWebsiteUpdate(
        JsonRpcRequest request)
    {
        string name = ReadNullableOptionalString(request, daa.eqy.aQX());
        if (string.IsNullOrEmpty(name))
            return Error(request, -32004,
                daa.eqy.aVY(), null);

        // Optional domains: absent leaves the list unchanged; an explicit
        // empty list is rejected.
        var domains = ReadStringArray(request, daa.eqy.avg());
        if (domains != null)
        {
            // An explicit empty list is rejected, so an update can never leave a site with no
            // domains.
            if (domains.Count == 0)
                return Error(request, -32004,
                    daa.eqy.cff(), null);
            foreach (string domain in domains)
                if (!Validator.IsValidDomainWildcard(domain))
                    return Error(request, -32004,
                        daa.eqy.cew() + domain + daa.eqy.aFB(), null);
        }

        // Optional type: present-but-unknown is refused.
        string type = ReadNullableOptionalString(request, daa.eqy.aoh());
        WebsiteType? websiteType = null;
        if (type != null)
        {
            var parsedType = BridgeWebsiteMapper.WebsiteTypeFromWire(type);
            if (parsedType is null)
                return Error(request, -32004,
                    daa.eqy.cFZ() + type, null);
            websiteType = parsedType.Value;
        }

        // The lookup comes before the type checks because those checks fall back to the stored
        // website's values.
        var website = data.GetWebsite(name);
        if (website == null)
            return Error(request, -32002,
                daa.eqy.auJ() + name, null);

        // Type-aware requireds for a changed type, checked against the
        // given value or the current one.
        if (websiteType != null)
        {
            // A request that changes the type to Rproxy without a port still passes if the stored
            // site already has a ProxyHost and ProxyPort. These checks only run when a type is
            // given.
            switch (websiteType.Value)
            {
                case WebsiteType.Php or WebsiteType.Static:
                    if (string.IsNullOrEmpty(ReadNullableOptionalString(request, daa.eqy.avh())
                            ?? website.RootPath))
                        return Error(request, -32004,
                            daa.eqy.cfG() + type +
                            daa.eqy.cfg(), null);
                    break;
                case WebsiteType.Rproxy:
                    string proxyHost = ReadNullableOptionalString(request, daa.eqy.avM())
                        ?? website.ProxyHost;
                    int? proxyPort = ReadNullableOptionalInt(request, daa.eqy.avm())
                        ?? website.ProxyPort;
                    if (string.IsNullOrEmpty(proxyHost) || proxyPort == null)
                        return Error(request, -32004,
                            daa.eqy.cfH(), null);
                    // proxyPort cannot be null here, because the previous check already returned
                    // in that case.
                    if (proxyPort is < 1 or > 65535)
                        return Error(request, -32004,
                            daa.eqy.cfh(), null);
                    break;
                case WebsiteType.Redirect:
                    if (string.IsNullOrEmpty(ReadNullableOptionalString(request, daa.eqy.avN())
                            ?? website.RedirectUrl))
                        return Error(request, -32004,
                            daa.eqy.cfI(), null);
                    break;
            }
        }

        // The confirmation gate runs only after all validation has passed. Any outcome other than
        // Gate.Proceed returns the gate's own response and saves nothing.
        if (TryConfirm(request, request.Method, out var gateResponse) != Gate.Proceed)
            return gateResponse;

        // The SSL mode is mapped only when present, so an absent value stays null (unchanged).
        // Scheme, by contrast, is always passed through SchemeFromWire, even when the string is
        // null.
        SSLMode? sslMode = null;
        string sslModeWire = ReadNullableOptionalString(request, daa.eqy.avi());
        if (sslModeWire != null)
            sslMode = BridgeWebsiteMapper.SslModeFromWire(sslModeWire);

        var updateRequest = new UpdateWebsiteRequest
        {
            Name = name,
            Domains = domains,
            Type = websiteType,
            RootPath = ReadNullableOptionalString(request, daa.eqy.avh()),
            Server = ReadNullableOptionalString(request, daa.eqy.avI()),
            PhpVersion = ReadNullableOptionalString(request, daa.eqy.avl()),
            Rewrite = ReadNullableOptionalString(request, daa.eqy.avZ()),
            ProxyHost = ReadNullableOptionalString(request, daa.eqy.avM()),
            ProxyPort = ReadNullableOptionalInt(request, daa.eqy.avm()),
            RedirectUrl = ReadNullableOptionalString(request, daa.eqy.avN()),
            RedirectCode = ReadNullableOptionalInt(request, daa.eqy.avn()),
            Scheme = BridgeWebsiteMapper.SchemeFromWire(ReadNullableOptionalString(request, daa.eqy.avH())),
            Ssl = ReadNullableOptionalBoolean(request, daa.eqy.aJM()),
            SslMode = sslMode,
            SslEmail = ReadNullableOptionalString(request, daa.eqy.avz()),
            SslCertId = ReadNullableOptionalString(request, daa.eqy.aWA()),
            SslCertPath = ReadNullableOptionalString(request, daa.eqy.aWa()),
            SslKeyPath = ReadNullableOptionalString(request, daa.eqy.aWB()),
            HttpPort = ReadNullableOptionalInt(request, daa.eqy.avj()),
            HttpsPort = ReadNullableOptionalInt(request, daa.eqy.avK()),
            Cors = ExtractCors(request),
            FullyCustomMode = ReadNullableOptionalBoolean(request, daa.eqy.avk()),
            FullyCustomCode = ReadNullableOptionalString(request, daa.eqy.aWb()),
            Enabled = ReadNullableOptionalBoolean(request, daa.eqy.aoJ()),
            Starred = ReadNullableOptionalBoolean(request, daa.eqy.avJ()),
        };
        // The same basic-site test as create, but it looks only at values in this request. Absent
        // domains count as one, and an absent SSL mode is compared as default(SSLMode). Stored
        // domains and ports are not considered.
        if (updateRequest.FullyCustomMode == true
            || !((domains?.Count ?? 1) <= 1
                && updateRequest.HttpPort is null or 80
                && updateRequest.HttpsPort is null or 443
                && updateRequest.SslMode.GetValueOrDefault() != SSLMode.ACME))
        {
            if (!vipEntitled())
                return Error(request, -32005,
                    daa.eqy.cfb(), null);
        }

        // A null result is reported exactly like a missing website at lookup, with -32002 and the
        // name.
        var result = await data.UpdateWebsiteAsync(updateRequest);
        if (result == null)
            return Error(request, -32002,
                daa.eqy.auJ() + name, null);
        // Any status not listed, including AlreadyExists, falls to the last arm and returns
        // -32003.
        return result.Status switch
        {
            WebsiteSaveStatus.Ok => JsonRpcResponse.Success(request.Id, new JsonObject
            {
                [daa.eqy.aWO()] = true,
                [daa.eqy.aQX()] = name,
            }),
            WebsiteSaveStatus.VipRequired => Error(request,
                -32005, daa.eqy.cfC(), null),
            WebsiteSaveStatus.AcmeCertNotSelected => Error(request,
                -32004, daa.eqy.cfc(), null),
            WebsiteSaveStatus.ReloadFailed => Error(request,
                -32003, daa.eqy.cfi(), null),
            _ => Error(request, -32003, daa.eqy.cfJ(), null),
        };
    }

    private async Task<JsonRpcResponse> HandleWebsiteDelete(
        JsonRpcRequest request)
    {
        string name = ReadNullableOptionalString(request, daa.eqy.aQX());
        if (string.IsNullOrEmpty(name))
            return Error(request, -32004,
                daa.eqy.aVY(), null);

        // When the flag is absent the website's files are deleted too; only an explicit false
        // keeps them.
        bool deleteFiles = ReadNullableOptionalBoolean(request, daa.eqy.cfe()) ?? true;
        // A false result from the service is reported as a missing website, with -32002 and the
        // name.
        if (!await data.DeleteWebsiteByNameAsync(name, deleteFiles))
            return Error(request, -32002,
                daa.eqy.auJ() + name, null);
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            [daa.eqy.aWO()] = true,
        });
    }

    private async Task<JsonRpcResponse> HandleWebsiteEnable(
        JsonRpcRequest request)
    {
        // Both values are required, but an explicit false for enabled is valid, because the check
        // only rejects null.
        string name = ReadNullableOptionalString(request, daa.eqy.aQX());
        bool? enabled = ReadNullableOptionalBoolean(request, daa.eqy.aoJ());
        if (string.IsNullOrEmpty(name) || enabled == null)
            return Error(request, -32004,
                daa.eqy.cfF(), null);

        // The response echoes the name and the applied state, so the caller can confirm which way
        // the switch went.
        if (!await data.SetWebsiteEnabledByNameAsync(name, enabled.Value))
            return Error(request, -32002,
                daa.eqy.auJ() + name, null);
        return JsonRpcResponse.Success(request.Id, new JsonObject
        {
            [daa.eqy.aQX()] = name,
            [daa.eqy.aoJ()] = enabled.Value,
        });
    }
}
