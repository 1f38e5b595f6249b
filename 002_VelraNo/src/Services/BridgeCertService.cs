/*
 * Handles certificates through three operations: issuing, deleting and reissuing. IssueAsync and
 * ReissueAsync call PkiHelper to sign certificates into folders under TlsPath, then record the
 * results through DatabaseHelper. The delete methods remove the key folder on disk first and then
 * the database row. ValidateIssueParams is a standalone check for a caller to run first, because
 * IssueAsync does not call it. Every async method does its blocking file and database work inside
 * Task.Run. IssueAsync and ReissueAsync catch exceptions and return them as Fail results;
 * ReissueAsync also renames a certificate's folder to a backup so that a failed signing can
 * restore it.
 */
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;

namespace VelraNo.Services
{
    /// <summary>
    /// 证书签发门面：复用 PkiHelper.RequestCertificate（签发 + 文件落盘），
    /// 再把结果写入证书库（复用 DatabaseHelper.AddCertificates）。
    /// </summary>
    public static class BridgeCertService
    {
        /// <summary>证书签发参数校验的结果。</summary>
        public enum CertIssueValidation
        {
            Ok,              // 合法
            InvalidArgs,     // 参数非法
            Unsupported      // 参数合法但功能尚未实现
        }

        // 证书落盘根目录。
        private static readonly string TlsPath = Path.GetFullPath(
            Path.Combine(AppContext.BaseDirectory, "tools", "mkcert", "certs"));

        /// <summary>合法签发用途白名单。</summary>
        private static readonly string[] AllowedPurposes = new[]
        {
            VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer,
            VelraNo.Resources.Languages.CertificateHelper.RequestTypeUser,
            VelraNo.Resources.Languages.CertificateHelper.RequestTypeClientAndServer,
            VelraNo.Resources.Languages.CertificateHelper.RequestTypeCertificateEncryption
        };

        /// <summary>
        /// 校验签发入参。ACME 申请方式或 ACME 类 CA → Unsupported；
        /// 其它非 auto 申请方式、用途越界、未知 CA、validDays≤0 → InvalidArgs。
        /// </summary>
        public static CertIssueValidation ValidateIssueParams(string? method, string? usagePurpose, string? ca, int? validDays,
            out string detail)
        {
            // The checks run in a fixed order: method, purpose, CA, then days. The first failure
            // returns at once, and detail stays empty on Ok. A null or empty argument skips its
            // own check, so calling with all nulls returns Ok.
            detail = string.Empty;

            // 申请方式：ACME → Unsupported；其它非 auto → InvalidArgs
            if (!string.IsNullOrEmpty(method))
            {
                // Example: the ACME request type in any casing returns Unsupported before the
                // auto-generate comparison below is ever reached.
                if (method.Equals(VelraNo.Resources.Languages.CertificateHelper.RequestTypeAcme,
                        StringComparison.OrdinalIgnoreCase))
                {
                    detail = VelraNo.Resources.Languages.CertificateHelper.AcmeNotImplementedNetEngineNotReady;
                    return CertIssueValidation.Unsupported;
                }
                if (!method.Equals(VelraNo.Resources.Languages.CertificateHelper.RequestMethodAutoGen,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // detail is built as a localized label, then the raw rejected value, then a
                    // localized suffix; the other failure branches follow the same pattern.
                    detail = VelraNo.Resources.Languages.CertificateHelper.RequestMethod + method +
                             VelraNo.Resources.Languages.CertificateHelper.NotOnPhaseEHomeInvalid;
                    return CertIssueValidation.InvalidArgs;
                }
            }

            // 用途：白名单，越界 → InvalidArgs
            if (!string.IsNullOrEmpty(usagePurpose) &&
                !AllowedPurposes.Any(p => p.Equals(usagePurpose, StringComparison.OrdinalIgnoreCase)))
            {
                // Matching against the four whitelisted purposes ignores case, so a lower-case
                // form of a whitelisted purpose still passes.
                detail = VelraNo.Resources.Languages.CertificateHelper.UsagePurpose + usagePurpose +
                         VelraNo.Resources.Languages.CertificateHelper.NotAConfigurableUsagePurpose;
                return CertIssueValidation.InvalidArgs;
            }

            // CA：Let's Encrypt / ACME 类 → Unsupported；其余非自建 CA → InvalidArgs
            if (!string.IsNullOrEmpty(ca))
            {
                // Any of the three ACME-style CA names returns Unsupported. Of all other names,
                // only the self-built CA passes; every other name returns InvalidArgs.
                if (ca.Equals(VelraNo.Resources.Languages.CertificateHelper.CaLetsEncrypt,
                        StringComparison.OrdinalIgnoreCase) ||
                    ca.Equals(VelraNo.Resources.Languages.CertificateHelper.CaLetsEncryptProduction,
                        StringComparison.OrdinalIgnoreCase) ||
                    ca.Equals(VelraNo.Resources.Languages.CertificateHelper.CaAcmeV2,
                        StringComparison.OrdinalIgnoreCase))
                {
                    detail = VelraNo.Resources.Languages.CertificateHelper.Ca + ca +
                             VelraNo.Resources.Languages.CertificateHelper.NotAvailableAcmeNotOnline;
                    return CertIssueValidation.Unsupported;
                }
                if (!ca.Equals(VelraNo.Resources.Languages.CertificateHelper.CaVelraNoSelfBuilt,
                        StringComparison.OrdinalIgnoreCase))
                {
                    detail = VelraNo.Resources.Languages.CertificateHelper.CaIssuingAuthority + ca +
                             VelraNo.Resources.Languages.CertificateHelper.InvalidUseCaList;
                    return CertIssueValidation.InvalidArgs;
                }
            }

            // A null validDays passes. Example: validDays = 0 fails here, and detail embeds "0"
            // between its label and suffix.
            if (validDays.HasValue && validDays.Value <= 0)
            {
                detail = VelraNo.Resources.Languages.CertificateHelper.ValidityDays + validDays +
                         VelraNo.Resources.Languages.CertificateHelper.HasToBeGreaterThanZero;
                return CertIssueValidation.InvalidArgs;
            }

            return CertIssueValidation.Ok;
        }

        /// <summary>
        /// 自动生成证书：构造 AddCertificateModel → PkiHelper.RequestCertificate
        /// （签发+落盘）→ DatabaseHelper.AddCertificates 入库。
        /// 失败返回 success=false + 错误细节，不抛出。
        /// </summary>
        public static async Task<CertIssueResult> IssueAsync(string commonName, IReadOnlyList<string> domains,
            string algorithm, string keyLength, string? method, string? usagePurpose = null,
            int? validDays = null, string? ca = null)
        {
            // Signing, file writes and the database insert all block, so they run on a thread-pool
            // thread, and the caller awaits their completion.
            return await Task.Run(() =>
            {
                try
                {
                    // An empty purpose defaults to the server purpose. NormalizePurpose also maps
                    // an unknown purpose to server, because the whitelist is only enforced in
                    // ValidateIssueParams.
                    string usage = string.IsNullOrEmpty(usagePurpose)
                        ? VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer
                        : NormalizePurpose(usagePurpose);
                    // 映射算法与密钥长度
                    var algType = algorithm?.ToUpperInvariant() == VelraNo.Resources.Languages.CertificateHelper.CertificateAlgorithmTypeRsa
                        ? CertificateAlgorithmType.RSA
                        : CertificateAlgorithmType.ECC;
                    // Any algorithm string other than RSA after upper-casing selects ECC, and that
                    // includes null. The key length then falls back to that algorithm's default
                    // when it cannot be parsed.
                    var klType = ParseKeyLength(keyLength, algType);

                    // The model carries the algorithm and key length as enum names in string form.
                    // RequestMethod is always the auto method here, whatever the method argument
                    // was.
                    var model = new AddCertificateModel
                    {
                        CommonName = commonName,
                        UsagePurpose = usage,
                        AlgorithmType = algType.ToString(),
                        KeyLength = klType.ToString(),
                        RequestMethod = VelraNo.Resources.Languages.CertificateHelper.CertificateRequestMethodAuto,
                        Password = VelraNo.Resources.Languages.CertificateHelper.Empty
                    };
                    // An empty domain list joins to an empty string. A null list throws here, and
                    // the catch below turns that into a Fail result.
                    string domainsStr = string.Join(",", domains);
                    // Only the server and user purposes receive the joined list, as Domains or
                    // EmailAddress respectively. The other purposes pass neither to the signer.
                    if (usage == VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer)
                    {
                        model.Domains = domainsStr;
                    }
                    else if (usage == VelraNo.Resources.Languages.CertificateHelper.RequestTypeUser)
                    {
                        model.EmailAddress = domainsStr;
                    }

                    var helper = new PkiHelper(TlsPath);
                    // The helper returns the certificate details together with the paths of the
                    // written certificate file and key file, and these paths are stored in the row
                    // below.
                    var (detailsObj, certFile, keyFile) = helper.RequestCertificate(model, TlsPath);
                    // A null result, or a result of any other type, counts as failure, and no
                    // database row is written.
                    if (detailsObj is not PkiHelper.CertificateDetails details)
                    {
                        return CertIssueResult.Fail(VelraNo.Resources.Languages.CertificateHelper.CertificateSigningFailedPleaseCheckTheLog);
                    }

                    // San holds the joined list for the server and user purposes, and the common
                    // name otherwise. ReissueAsync later takes San's first entry as the
                    // certificate's folder name.
                    string sans = usage == VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer
                        ? domainsStr
                        : usage == VelraNo.Resources.Languages.CertificateHelper.RequestTypeUser
                            ? domainsStr
                            : commonName;

                    // 入库
                    DatabaseHelper.AddCertificates(new SslModel
                    {
                        CommonName = commonName,
                        SerialNumber = details.SerialNumber,
                        San = sans,
                        Issuer = VelraNo.Resources.Languages.CertificateHelper.IssuerVelraNo,
                        IssuedAt = details.IssuedAt,
                        ExpiresAt = details.ExpiresAt,
                        AlgorithmType = details.AlgorithmType,
                        KeyLength = details.KeyLength,
                        CertFile = certFile,
                        CertKeyFile = keyFile,
                        UsagePurpose = usage,
                        RequestMethod = VelraNo.Resources.Languages.CertificateHelper.CertificateRequestMethodAuto,
                        ManagedBy = VelraNo.Resources.Languages.CertificateHelper.IssuerVelraNo,
                        CertStatus = details.CertStatus
                    });

                    // The expiry reported here is read from the signed certificate, not computed
                    // from validDays.
                    return CertIssueResult.Ok(details.SerialNumber, commonName, domains.ToList(), details.ExpiresAt);
                }
                catch (Exception ex)
                {
                    // Exceptions from signing or from the database insert both come back as Fail
                    // carrying the exception message.
                    return CertIssueResult.Fail(ex.Message);
                }
            });
        }

        // 算法字符串 → CertificateAlgorithmType。
        private static CertificateAlgorithmType ParseAlg(string? a)
            => a?.ToUpperInvariant() == VelraNo.Resources.Languages.CertificateHelper.CertificateAlgorithmTypeRsa
                ? CertificateAlgorithmType.RSA
                : CertificateAlgorithmType.ECC;

        // 密钥长度字符串 → CertificateKeyLength：
        // 优先解析字符串；失败则按算法取默认（RSA→2048，ECC→384）。
        private static CertificateKeyLength ParseKeyLength(string kl, CertificateAlgorithmType alg)
        {
            // Enum.TryParse ignores case. It also accepts a numeric string as the underlying enum
            // value, even when no member has that value. An empty or unparsable string falls to
            // the algorithm default.
            if (!string.IsNullOrEmpty(kl) && Enum.TryParse<CertificateKeyLength>(kl, ignoreCase: true, out var k))
                return k;
            return alg == CertificateAlgorithmType.RSA
                ? CertificateKeyLength.RSA2048
                : CertificateKeyLength.ECC384;
        }

        // ── 删除证书：先删落盘目录，再复用 DatabaseHelper.RemoveCertification 删库记录。不存在的证书返回 NotFound，不抛出。

        /// <summary>删除证书私钥所在的落盘目录（失败只记日志），再删除证书库记录。</summary>
        private static void DeleteCertificateDiskInfo(SslModel cert)
        {
            // The whole folder containing the key file is removed, along with everything else
            // stored in it, not just the key.
            string? dir = Path.GetDirectoryName(cert.CertKeyFile);
            try
            {
                // A key path with no directory part yields a null or empty dir, and the disk step
                // is then skipped.
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    Directory.Delete(dir, recursive: true);
                }
            }
            catch (Exception dex)
            {
                // A failed folder delete is only logged as a warning, so deletion continues.
                DebugLog.Log(VelraNo.Resources.Languages.CertificateHelper.FailedToRemoveTheCertificateDirectoryOnDiskAndCleaningAftDir +
                    dir + VelraNo.Resources.Languages.CertificateHelper.G6 + dex.Message, VelraNo.Resources.Languages.CertificateHelper.BridgeCertService,
                    VelraNo.Resources.Languages.CertificateHelper.Warn);
            }
            // The database row is removed by Id whether or not the folder delete succeeded.
            DatabaseHelper.RemoveCertification(cert.Id.ToString());
        }

        /// <summary>按序列号删除证书；不存在时返回 NotFound。</summary>
        public static async Task<CertDeleteResult> DeleteBySerialAsync(string serial)
        {
            return await Task.Run(() =>
            {
                // The whole store is loaded and the first serial that matches case-insensitively
                // is taken. If serials are duplicated, only that first row is deleted.
                var cert = DatabaseHelper.GetAllCertificates()
                    .FirstOrDefault(c => c.SerialNumber.Equals(serial, StringComparison.OrdinalIgnoreCase));
                if (cert == null) return CertDeleteResult.NotFound();
                DeleteCertificateDiskInfo(cert);
                return CertDeleteResult.Deleted(cert.SerialNumber);
            });
        }

        /// <summary>按绑定主机 hostId 删除：删除所有绑定该主机的证书；没有时返回 NotFound。</summary>
        public static async Task<CertDeleteResult> DeleteByHostIdAsync(string hostId)
        {
            return await Task.Run(() =>
            {
                // HostIDs is a comma-separated list whose entries are trimmed before matching.
                // Example: a value of "3, 7" matches hostId "7".
                var cur = DatabaseHelper.GetAllCertificates()
                    .Where(c => !string.IsNullOrEmpty(c.HostIDs) &&
                                c.HostIDs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                    .Any(id => id.Equals(hostId, StringComparison.OrdinalIgnoreCase))).ToList();
                if (cur.Count == 0) return CertDeleteResult.NotFound();
                string? sn = null;
                // Each matching certificate is deleted in turn. sn ends up holding the last
                // serial, so the result reports one serial even when several certificates were
                // removed.
                foreach (var cert in cur)
                {
                    DeleteCertificateDiskInfo(cert);
                    sn = cert.SerialNumber;
                }
                return CertDeleteResult.Deleted(sn ?? string.Empty);
            });
        }

        // 用途字符串 → 白名单中的写法（忽略大小写）；不在白名单内时取服务器用途。
        private static string NormalizePurpose(string p)
            => AllowedPurposes.FirstOrDefault(a => a.Equals(p, StringComparison.OrdinalIgnoreCase))
               ?? VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer;

        /// <summary>重签自动生成的证书：按作用域选出证书，跳过未过期且状态正常的证书（force 时不跳过）；
        /// 重签前把原目录改名为备份目录，失败时恢复。返回重签的序列号列表；失败返回明确结果，不抛出。</summary>
        public static async Task<CertReissueResult> ReissueAsync(string scope, string? serial, bool force)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // When scope is "all", only server-purpose certificates qualify, while any
                    // other scope string admits every purpose. A null scope throws here and
                    // returns Fail.
                    bool anyPurpose = !scope.Equals(VelraNo.Resources.Languages.CertificateHelper.ReissueScopeAll, StringComparison.OrdinalIgnoreCase);
                // Only certificates whose RequestMethod is the auto method are ever considered, so
                // imported or manually added certificates are never reissued.
                List<SslModel> certs = DatabaseHelper.GetAllCertificates()
                        .Where(c => c.RequestMethod == VelraNo.Resources.Languages.CertificateHelper.CertificateRequestMethodAuto &&
                                    (anyPurpose || c.UsagePurpose == VelraNo.Resources.Languages.CertificateHelper.RequestTypeServer)).ToList();
                    List<SslModel> target;
                    // Outside "all", serial chooses the target. Example: "42" parses as a number
                    // and matches HostIDs entries, while a non-numeric serial is compared with
                    // SerialNumber. An empty serial matches nothing, and the call then returns Ok
                    // with an empty list.
                    if (scope?.ToLowerInvariant() != VelraNo.Resources.Languages.CertificateHelper.ReissueScopeAll)
                    {
                        // 纯数字按绑定主机 id 匹配，否则按序列号匹配
                        target = certs.Where(c =>
                            !string.IsNullOrEmpty(serial) &&
                            (long.TryParse(serial, out _)
                                ? !string.IsNullOrEmpty(c.HostIDs) &&
                                  c.HostIDs.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                      .Any(id => id.Equals(serial, StringComparison.OrdinalIgnoreCase))
                                : c.SerialNumber.Equals(serial, StringComparison.OrdinalIgnoreCase))).ToList();
                    }
                    else
                        target = certs;

                    List<string> reissued = new List<string>();
                    PkiHelper helper = new PkiHelper(TlsPath);
                    foreach (SslModel cert in target.ToList())
                    {
                        // Without force, a certificate is reissued only if it has expired or its
                        // status differs from New.
                        if (!force && cert.ExpiresAt > DateTime.Now && cert.CertStatus == VelraNo.Resources.Languages.CertificateHelper.New) continue; // 未过期且状态正常 → 跳过
                        // An empty San gives no domains, and the certificate is skipped without
                        // being reported.
                        List<string> domains = cert.San.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
                        if (domains.Count == 0) continue;
                        string primary = domains[0];
                        // 重签前把原目录改名为备份目录
                        string certFile = PkiHelper.GetTlsCertFilePaths(TlsPath, primary).Item1;
                        // The folder is derived from the first San entry under TlsPath, not from
                        // the stored CertFile path.
                        string certDir = Path.GetDirectoryName(certFile)!;
                        string? bakDir = null; // 记录临时备份目录，失败时用于恢复原目录
                        if (Directory.Exists(certDir))
                        {
                            bakDir = certDir + VelraNo.Resources.Languages.CertificateHelper.BakSuffix;
                            // Directory.Move fails when its destination already exists, so a
                            // backup left over from an earlier run is deleted first.
                            if (Directory.Exists(bakDir)) Directory.Delete(bakDir, recursive: true);
                            Directory.Move(certDir, bakDir);
                        }
                        // The certificate is signed again with the stored common name and San
                        // list, and the algorithm and key length are parsed back from the row's
                        // strings.
                        bool ok = helper.RequestPrivateCert(cert.CommonName, domains, ParseAlg(cert.AlgorithmType), PkiHelper.ParseAlgorithm(cert.AlgorithmType, cert.KeyLength).Item2, null);
                        if (!ok)
                        {
                            // 签发失败 → 从备份恢复原目录
                            if (bakDir != null && Directory.Exists(bakDir))
                            {
                                // Any partially written new folder is removed before the backup is
                                // moved back. The certificate is then left out of the reissued
                                // list.
                                if (Directory.Exists(certDir)) Directory.Delete(certDir, recursive: true);
                                Directory.Move(bakDir, certDir);
                            }
                            continue;
                        }
                        // 重签成功 → 清理临时备份目录
                        if (bakDir != null && Directory.Exists(bakDir))
                        {
                            // Failing to delete the backup only logs a warning; the new
                            // certificate is still recorded.
                            try { Directory.Delete(bakDir, recursive: true); }
                            catch (Exception bakEx)
                            {
                                DebugLog.Log(VelraNo.Resources.Languages.CertificateHelper.FailedToCleanupTheTemporaryBackupDirBakExCertificateReiss + bakDir + VelraNo.Resources.Languages.CertificateHelper.G6 + bakEx.Message,
                                    VelraNo.Resources.Languages.CertificateHelper.BridgeCertService, VelraNo.Resources.Languages.CertificateHelper.Warn);
                            }
                        }
                        // The new certificate is read from the same path that was just signed
                        // into.
                        var newDetails = helper.GetCertificateInfo(certFile);
                        if (newDetails == null)
                        {
                            // 读不到新证书信息 → 记日志并沿用原序列号
                            DebugLog.Log(VelraNo.Resources.Languages.CertificateHelper.CertificateReIssueCertDetailsWasNullSerialNotFoundInTheD + cert.Id + VelraNo.Resources.Languages.CertificateHelper.CommonNameComma + cert.CommonName +
                                VelraNo.Resources.Languages.CertificateHelper.NewCrtNewKey + certFile + VelraNo.Resources.Languages.CertificateHelper.CertDetailsNullSuffix, VelraNo.Resources.Languages.CertificateHelper.BridgeCertService,
                                VelraNo.Resources.Languages.CertificateHelper.Warn);
                            // Here the database row is left unchanged, and the old serial is
                            // reported as reissued.
                            reissued.Add(cert.SerialNumber);
                        }
                        else
                        {
                            // 记录新证书的序列号与日期
                            cert.SerialNumber = newDetails.SerialNumber;
                            cert.IssuedAt = newDetails.IssuedAt;
                            cert.ExpiresAt = newDetails.ExpiresAt;
                            cert.CertStatus = newDetails.CertStatus;
                            // The new serial, dates and status are saved to the existing row.
                            // CertFile and CertKeyFile are not changed.
                            DatabaseHelper.UpdateCertification(cert);
                            reissued.Add(newDetails.SerialNumber);
                        }
                    }
                    // The list contains only certificates that were signed successfully, and an
                    // empty list is still an Ok result.
                    return CertReissueResult.Ok(reissued);
                }
                catch (Exception ex)
                {
                    // An exception stops the loop partway, but rows updated earlier in the loop
                    // stay saved.
                    return CertReissueResult.Fail(ex.Message);
                }
            });
        }
    }
}
