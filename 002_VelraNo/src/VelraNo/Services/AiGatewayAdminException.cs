/*
 * Turns failed gateway admin calls into one exception type whose Kind tells the UI which message
 * to show. Raw HTTP failures come in through the public (status, body) constructor, ForHttp,
 * Parse403 or ParseLicenseError, which read the JSON body's reason and error fields to pick a
 * kind. Transport failures go through Network, which walks the inner-exception chain to tell a
 * gateway that is not listening from one that answered and refused. The other factories build
 * fixed kinds with localized text, or built-in Chinese text when no translation is found.
 * ResolveSubPageMessage reads Kind and WriteBlockReason back to decide what a sub-page shows, or
 * returns null to stay silent.
 */
using System;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelraNo.Services
{
    /// <summary>
    /// 管理端调用失败的分类异常。前端文案由 Kind 驱动。
    /// </summary>
    public class AiGatewayAdminException : Exception
    {
        /// <summary>
        /// Set once by a factory or constructor; this is what UI code branches on, not the message
        /// text.
        /// </summary>
        public AiGatewayAdminErrorKind Kind { get; }
        /// <summary>
        /// Null for failures that never got an HTTP response, such as NoToken, Network, Decoding
        /// and WriteGateBlocked.
        /// </summary>
        public int? StatusCode { get; }
        /// <summary>
        /// The raw response text is kept unparsed so callers can inspect it; it stays null when no
        /// body was passed in.
        /// </summary>
        public string Body { get; }

        /// <summary>
        /// 业务错误码（从响应 body 的 reason 字段读到）。
        /// 例：channel_limit_reached / key_limit_reached / feature_requires_upgrade。
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// GatewayTooOld 时：GUI 认为需要的网关版本号。
        /// </summary>
        public string RequiredGatewayVersion { get; }

        /// <summary>
        /// WriteGateBlocked 时：本次阻断的具体原因，用来生成更友好的文案。
        /// 其他 Kind 下保持 null。
        /// </summary>
        public AiGatewayWriteBlockReason? WriteBlockReason { get; }

        /// <summary>
        /// 当前异常属于「子页面不需要弹 Toast」的分类（NoToken / GatewayNotRunning）。
        /// </summary>
        public bool IsSilentForSubPage =>
            Kind == AiGatewayAdminErrorKind.NoToken ||
            Kind == AiGatewayAdminErrorKind.GatewayNotRunning;

        /// <summary>
        /// Shared by every factory; any optional argument that is left out stays null, so each kind
        /// fills only the properties that apply to it.
        /// </summary>
        private AiGatewayAdminException(AiGatewayAdminErrorKind kind, string message,
            int? statusCode = null, string body = null, string requiredGatewayVersion = null,
            AiGatewayWriteBlockReason? writeBlockReason = null,
            string errorCode = null)
            : base(message)
        {
            Kind = kind;
            StatusCode = statusCode;
            Body = body;
            ErrorCode = errorCode;
            RequiredGatewayVersion = requiredGatewayVersion;
            WriteBlockReason = writeBlockReason;
        }

        /// <summary>
        /// An admin call that failed with <paramref name="statusCode"/>: the kind follows from the status and the
        /// body's <c>reason</c> (409 conflict, 400/422 refused input, 403 plan limits), the message from its <c>error</c>.
        /// </summary>
        public AiGatewayAdminException(int statusCode, string body)
            : this(KindFor(statusCode, ErrorCodeFromBody(body)), ErrorTextFromBody(body) ?? $"HTTP {statusCode}: {body}",
                  statusCode, body, errorCode: ErrorCodeFromBody(body))
        {
        }

        /// <summary>
        /// Only 403 looks at the reason code: a 403 with an unknown or missing code becomes the
        /// generic Http kind. For example, (403, "key_limit_reached") gives KeyLimitReached, while
        /// (404, anything) gives Http.
        /// </summary>
        private static AiGatewayAdminErrorKind KindFor(int statusCode, string code) => statusCode switch
        {
            409 => AiGatewayAdminErrorKind.Conflict,
            400 or 422 => AiGatewayAdminErrorKind.ValidationFailed,
            403 when code == "channel_limit_reached" => AiGatewayAdminErrorKind.ChannelLimitReached,
            403 when code == "key_limit_reached" => AiGatewayAdminErrorKind.KeyLimitReached,
            403 when code == "feature_requires_upgrade" => AiGatewayAdminErrorKind.FeatureRequiresUpgrade,
            _ => AiGatewayAdminErrorKind.Http,
        };

        /// <summary>
        /// Returns the body's top-level string "error" field, or null so the constructor can fall
        /// back to "HTTP {status}: {body}".
        /// </summary>
        private static string ErrorTextFromBody(string body)
        {
            // The catch takes every exception, so a null body (which JsonDocument.Parse rejects
            // with an argument error) also ends up returning null here.
            try
            {
                using var doc = JsonDocument.Parse(body);
                // A non-string "error" value, such as a nested object, is ignored the same way as
                // a missing one.
                if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                    doc.RootElement.TryGetProperty("error", out var p) && p.ValueKind == JsonValueKind.String)
                    return p.GetString();
            }
            catch (Exception)
            {
                // not JSON: the caller shows the status and the raw body
            }
            return null;
        }

        /// <summary>
        /// 写操作被 GUI 门禁拦截：reason 记录具体阻断原因，调用方无需再查一次状态。
        /// </summary>
        public static AiGatewayAdminException WriteGateBlocked(AiGatewayWriteBlockReason reason)
        {
            // Uses the same gate prompt text that ResolveSubPageMessage rebuilds later, so the
            // toast and the sub-page wording agree.
            return new AiGatewayAdminException(
                AiGatewayAdminErrorKind.WriteGateBlocked,
                Helpers.AiGatewayGatePrompt.Text(reason),
                writeBlockReason: reason);
        }

        /// <summary>token 未设置。GUI 侧子页面选择静默失效而非噪音 Toast。</summary>
        public static AiGatewayAdminException NoToken()
            => new(AiGatewayAdminErrorKind.NoToken, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.no_token") ?? "管理端口尚未授权：请先在 Dashboard 的「AI 网关」主页轮询成功一次（自动轮询已开启），或重启 VelraNo 以触发一次手动探测。");

        /// <summary>
        /// 连不上网关时的异常。
        /// </summary>
        public static AiGatewayAdminException Network(Exception inner)
        {
            // 自动区分两种情形，对用户给出可操作的提示：
            // 1) 网关确实没起（连接拒绝/超时/目标不存在）→ 「先启动网关」
            // 2) 其他原因 → 「连得上却被网关拒绝」
            if (IsConnectionLevelFailure(inner))
            {
                // Kind GatewayNotRunning is silent for sub-pages (see IsSilentForSubPage), so only
                // the main page is expected to show this text.
                return new AiGatewayAdminException(
                    AiGatewayAdminErrorKind.GatewayNotRunning,
                    Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.gateway_not_running")
                    ?? "网关未启动：请先在「AI 网关」主页启动网关插件并授权，确认可连上后再试。");
            }
            // The inner exception is kept only as message text appended after a colon; it is not
            // set as InnerException.
            return new AiGatewayAdminException(
                AiGatewayAdminErrorKind.Network,
                (Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.gateway_rejected")
                 ?? "网关已连通但拒绝了请求") + ": " + inner.Message);
        }

        /// <summary>沿 InnerException 链判断是否为「没连上网关」这类连接级原因。</summary>
        private static bool IsConnectionLevelFailure(Exception e)
        {
            // Walks from the outer exception inward, so a SocketException wrapped inside an
            // HttpRequestException is still found.
            for (Exception cur = e; cur != null; cur = cur.InnerException!)
            {
                if (cur is SocketException se)
                {
                    // The first SocketException found decides the result; inner exceptions below
                    // it are not examined.
                    switch (se.SocketErrorCode)
                    {
                        case SocketError.ConnectionRefused:   // 目标端口没开（进程没起 / 被卸载）
                        // Timeouts, unreachable networks and unresolved hosts are all treated the
                        // same as a refused port: the user is told to start the gateway.
                        case SocketError.TimedOut:
                        case SocketError.NetworkUnreachable:
                        case SocketError.NetworkDown:
                        case SocketError.HostUnreachable:
                        case SocketError.HostNotFound:
                            return true;
                    }
                    // Any other socket error, for example a connection reset, counts as the
                    // gateway having been reached.
                    return false;
                }
                // A TaskCanceledException anywhere in the chain counts as "not running", and this
                // includes a cancellation the caller started itself.
                if (cur is TaskCanceledException) return true; // HttpClient 超时以此类异常外露
            }
            // No socket or cancellation cause found, so Network reports the "reachable but
            // refused" case.
            return false;
        }

        public static AiGatewayAdminException VipRequired()
            => new(AiGatewayAdminErrorKind.VipRequired, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.vip_required") ?? "该操作需要高级订阅。");

        /// <summary>403 channel_limit_reached —— 当前订阅档已达该提供商的 Channel 上限。</summary>
        public static AiGatewayAdminException ChannelLimitReached()
            => new(AiGatewayAdminErrorKind.ChannelLimitReached, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.channel_limit_reached") ?? "该提供商的 Channel 配额已满，请在订阅面板升级后再添加。");

        /// <summary>403 key_limit_reached —— 当前订阅档已达 Key 池上限。</summary>
        public static AiGatewayAdminException KeyLimitReached()
            => new(AiGatewayAdminErrorKind.KeyLimitReached, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.key_limit_reached") ?? "Key 池已满，请在订阅面板升级订阅档后再添加。");

        /// <summary>403 feature_requires_upgrade —— 当前订阅档未覆盖该插件。</summary>
        public static AiGatewayAdminException FeatureRequiresUpgrade()
            => new(AiGatewayAdminErrorKind.FeatureRequiresUpgrade, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.feature_requires_upgrade") ?? "当前订阅档未包含此插件，请升级后再启用其 Admin 功能。");

        /// <summary>400 nonce_invalid —— 刷新载荷的 nonce 无效。</summary>
        public static AiGatewayAdminException LicenseNonceInvalid()
            => new(AiGatewayAdminErrorKind.LicenseNonceInvalid, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.license_nonce_invalid") ?? "授权刷新的 nonce 已失效（签发方时间不一致或过期）；请重试或重置订阅面板以同步时钟后再试。", new int?(400));

        /// <summary>400 nonce_replay —— nonce 被重放。</summary>
        public static AiGatewayAdminException LicenseNonceReplay()
            => new(AiGatewayAdminErrorKind.LicenseNonceReplay, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.license_nonce_replay") ?? "授权刷新载荷已被使用过（可能是重放）；请从订阅面板重新取一次再试。", new int?(400));

        /// <summary>400 expiry_too_far —— 续期超出允许的到期时间上限。</summary>
        public static AiGatewayAdminException LicenseExpiryTooFar()
            => new(AiGatewayAdminErrorKind.LicenseExpiryTooFar, Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.license_expiry_too_far") ?? "该 refresh 令牌的到期时间超出允许范围，请确认订阅档的到期时间设置。", new int?(400));

        /// <summary>
        /// 409：刷新所见的模型授权版本已过期。
        /// </summary>
        public static AiGatewayAdminException LicenseFenceMismatch(string body = null)
            => new(AiGatewayAdminErrorKind.LicenseFenceMismatch,
                  "该 refresh 令牌所见的模型授权版本已过期（已被其他并发刷新推进）；请在订阅面板重置令牌后再试。",
                  409, body);

        /// <summary>
        /// 400：refresh 载荷的模型栅栏结构非法。
        /// </summary>
        public static AiGatewayAdminException LicenseFenceInvalid(string body = null)
            => new(AiGatewayAdminErrorKind.LicenseFenceInvalid,
                  "授权刷新令牌的模型栅栏载荷非法（缺 effective_fence/signed_at 或非 canonical 形态）；请从订阅面板重置令牌后再试。",
                  400, body);

        /// <summary>
        /// 401：授权刷新载荷的签名校验失败。
        /// </summary>
        public static AiGatewayAdminException LicenseSignatureInvalid()
            => new(AiGatewayAdminErrorKind.LicenseSignatureInvalid,
                  Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.license_signature_invalid")
                  ?? "授权刷新载荷的签名校验失败；请从订阅面板重置令牌后再试。",
                  401);

        /// <summary>尝试解析 license 侧错误响应的 reason 字段；未命中返回 null。</summary>
        public static AiGatewayAdminException? ParseLicenseError(int statusCode, string body)
        {
            // Only a string "reason" from the fixed list below is recognised; the returned
            // exception does not depend on statusCode except in the 401 fallback.
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object)
                {
                    if (doc.RootElement.TryGetProperty("reason", out var reasonProp) &&
                        reasonProp.ValueKind == JsonValueKind.String)
                    {
                        // A string reason outside this list returns null right away, so a 401 that
                        // carries an unknown reason never reaches the signature check below.
                        return reasonProp.GetString() switch
                        {
                            "nonce_invalid" => LicenseNonceInvalid(),
                            "nonce_replay" => LicenseNonceReplay(),
                            "expiry_too_far" => LicenseExpiryTooFar(),
                            "license_fence_mismatch" => LicenseFenceMismatch(body),
                            "license_fence_invalid" => LicenseFenceInvalid(body),
                            _ => null,
                        };
                    }
                }
            }
            catch
            {
                // 非 JSON 或读取失败 → 交给外层按普通 HTTP 分支处理
            }
            // Reached only when the body is not JSON, is not an object, or has no string "reason";
            // in that case a 401 is read as a signature failure.
            if (statusCode == 401)
            {
                return LicenseSignatureInvalid();
            }
            // Null tells the caller to fall back to its general HTTP handling, such as ForHttp.
            return null;
        }

        public static AiGatewayAdminException Parse403(string body)
        {
            // A missing, blank or non-JSON reason gives null here and lands in the default arm
            // below.
            var code = ErrorCodeFromBody(body);
            // The same codes as the 403 arms of KindFor, but mapped to the localized factory
            // messages instead of the body's error text.
            return code switch
            {
                "channel_limit_reached" => ChannelLimitReached(),
                "key_limit_reached" => KeyLimitReached(),
                "feature_requires_upgrade" => FeatureRequiresUpgrade(),
                _ => Http(403, body), // 其他 403 归到通用 Http
            };
        }

        /// <summary>从响应 body 的 JSON 中读取字符串字段 <c>reason</c>；失败返回 null 而非抛。</summary>
        public static string ErrorCodeFromBody(string body)
        {
            // Guards Parse so that null and "" never throw; other non-JSON text is caught below
            // instead.
            if (string.IsNullOrEmpty(body)) return null;
            // Only JsonException is caught here, unlike ErrorTextFromBody, which catches
            // everything.
            try
            {
                using var doc = JsonDocument.Parse(body);
                if (doc.RootElement.ValueKind == JsonValueKind.Object &&
                    doc.RootElement.TryGetProperty("reason", out var p) &&
                    p.ValueKind == JsonValueKind.String)
                {
                    // Trimming means a reason of "  " counts as absent: it returns null instead of
                    // a blank code.
                    var v = p.GetString()?.Trim();
                    return string.IsNullOrEmpty(v) ? null : v;
                }
            }
            catch (JsonException)
            {
                // 非 JSON 响应正常发生；返回 null 由调用方切换到备用文案
            }
            return null;
        }

        /// <summary>
        /// ErrorCode is still filled in, so callers can inspect the reason of a 403 that Parse403
        /// did not recognise.
        /// </summary>
        public static AiGatewayAdminException Http(int code, string body)
            => new(AiGatewayAdminErrorKind.Http, $"HTTP {code}: {body}", code, body,
                   errorCode: ErrorCodeFromBody(body));

        /// <summary>
        /// 网关版本低于端点要求，提示升级。
        /// <paramref name="body"/> 可选：原 HTTP 响应文本。
        /// </summary>
        public static AiGatewayAdminException GatewayTooOld(string requiredVersion, string body = null)
        {
            var tmpl = Helpers.LanguageManager.GetTranslatedText("aigateway.admin.err.gateway_too_old");
            // A lookup that echoes the key back is treated as untranslated, as well as a null or
            // blank result.
            if (string.IsNullOrWhiteSpace(tmpl) || tmpl == "aigateway.admin.err.gateway_too_old")
                tmpl = "管理端点需要网关 {0}+（当前只有 {1}）。请先安装/升级「AI 网关」插件（{2}）以启用该管理端点。";
            var current = Helpers.LanguageManager.GetTranslatedText("common.current");
            if (string.IsNullOrWhiteSpace(current) || current == "common.current") current = "当前";
            // Placeholders: {0} is the required version, {1} the localized word for "current", and
            // {2} the fixed "ai-gateway" plugin name; for example, "1.4.0" fills the first slot.
            var msg = string.Format(tmpl, requiredVersion, current, "ai-gateway");
            // The status is always recorded as 404, because ForHttp only routes a 404 here.
            return new AiGatewayAdminException(
                AiGatewayAdminErrorKind.GatewayTooOld, msg,
                statusCode: 404, body: body, requiredGatewayVersion: requiredVersion);
        }

        /// <summary>
        /// 统一构造 HTTP 错误：对 404 先查 endpoint 版本表，命中则改为版本要求类错误。
        /// </summary>
        public static AiGatewayAdminException ForHttp(int code, string path, string body)
        {
            // Only a 404 can mean that the endpoint does not exist yet on an older gateway; every
            // other status goes straight to Http.
            if (code == 404)
            {
                // A null result means the path has no recorded minimum version, so the 404 is
                // reported as an ordinary HTTP error.
                var req = AiGatewayEndpointRequirements.RequiredVersionFor(path);
                if (req != null)
                {
                    return GatewayTooOld(req, body);
                }
            }
            return Http(code, body);
        }

        /// <summary>
        /// Keeps only the inner message text, with a fixed Chinese prefix that is not looked up in
        /// translations.
        /// </summary>
        public static AiGatewayAdminException Decoding(Exception inner)
            => new(AiGatewayAdminErrorKind.Decoding, "响应解析失败：" + inner.Message);

        /// <summary>
        /// 子页面文案生成：在子页面 catch 块里统一走此入口。
        /// 语义：
        ///   - 静默失败的异常类型（NoToken / GatewayNotRunning）返回 null，调用方自行占位；
        ///   - WriteGateBlocked / GatewayTooOld 保留精细化文案；
        ///   - 其他异常回落到 fallbackLocalizedMessage。
        /// </summary>
        public static string ResolveSubPageMessage(Exception ex, string fallbackLocalizedMessage)
        {
            // Exceptions of any other type always get the caller's fallback text.
            if (ex is AiGatewayAdminException ae)
            {
                // Null tells the sub-page to show its own placeholder instead of an error message.
                if (ae.IsSilentForSubPage)
                {
                    return null;
                }
                if (ae.Kind == AiGatewayAdminErrorKind.GatewayTooOld)
                {
                    // The message already contains the required version, which is more useful than
                    // a generic fallback.
                    return ae.Message;
                }
                // A WriteGateBlocked exception without a recorded reason falls through to the
                // fallback text.
                if (ae.Kind == AiGatewayAdminErrorKind.WriteGateBlocked
                    && ae.WriteBlockReason.HasValue)
                {
                    // Rebuilds the prompt from the stored reason instead of reusing Message, which
                    // gives the same text that WriteGateBlocked built.
                    return Helpers.AiGatewayGatePrompt.Text(ae.WriteBlockReason.Value);
                }
            }
            // Covers every other kind, including Http, Conflict, Network and the license kinds.
            return fallbackLocalizedMessage;
        }
    }
}
