/*
 * Runs the add-certificate dialog. Its commands open provider docs, cancel, or request a
 * certificate, and Request checks the subscription quota before choosing a path. When the request
 * method equals the manual constant, the external acme.sh script runs: PrepareAcmeEnvironment
 * builds its config and arguments, and HandleProcessTaskAsync runs it and reads the issued files.
 * Any other method issues the certificate in-process through PkiHelper. Both paths finish in
 * AddCertificateAsync, which stores an SslModel through DatabaseHelper, hides the dialog and
 * broadcasts AddCertificateCompletedMessage. Progress is shared through ConfigModel:
 * RequestStatus, the RequestLog text appended on the UI thread, and the CanRequest and
 * IsRequesting flags.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;

namespace VelraNo.ViewModels
{
    // 添加证书界面的视图模型
    public partial class AddCertificateViewModel : ViewModelBase
    {
        // 控制添加证书界面的显示状态
        [ObservableProperty]
        private bool _isShowAdd = true;

        // 证书配置模型，包含添加证书所需的所有信息
        [ObservableProperty]
        private AddCertificateModel _configModel = new AddCertificateModel();

        // ServStack 根目录的完整路径
        private readonly string _servStackPath = Path.GetFullPath(AppLayout.VelranoSysSslCaPath);

        // 构造函数，初始化默认值
        public AddCertificateViewModel()
        {
            // 设置默认用途
            ConfigModel.UsagePurpose = ConfigModel.UsagePurposeList.First().Value;
            
            // 设置默认请求方式
            var defaultMethod = ConfigModel.RequestMethodList.First();
            // First() throws InvalidOperationException on an empty list, so each option list on
            // AddCertificateModel needs at least one entry when this view model is built; the
            // first entries become the initial selections.
            ConfigModel.RequestMethod = ConfigModel.RequestMethodList.First().Value;
                
            // 设置默认算法类型
            ConfigModel.AlgorithmType = ConfigModel.AlgorithmList.First().Value;
        }

        // 打开文档的命令实现
        [RelayCommand]
        private void OpenDocument()
        {
            // Maps the selected DNS provider identifier to its documentation link. The match is
            // exact and case-sensitive, so "Cloudflare" or a null provider falls to the discard
            // arm and yields an empty string.
            var url = ConfigModel.DnsApiProvider switch
            {
                "acmeproxy" => Links.AcmeProxyDocsLink,
                "alidns" => Links.AliDnsDocsLink,
                "aws" => Links.AwsDocsLink,
                "azure" => Links.AzureDocsLink,
                "cloudflare" => Links.CloudflareDocsLink,
                "cpanel" => Links.CpanelDocsLink,
                "desec" => Links.DesecDocsLink,
                "dinahosting" => Links.DinahostingDocsLink,
                "ispconfig" => Links.IspConfigDocsLink,
                "gandi" => Links.GandiDocsLink,
                "gcore" => Links.GcoreDocsLink,
                "godaddy" => Links.GodaddyDocsLink,
                "huaweicloud" => Links.HuaweicloudDocsLink,
                "hetzner" => Links.HetznerDocsLink,
                "linode" => Links.LinodeDocsLink,
                "namecheap" => Links.NamecheapDocsLink,
                "spaceship" => Links.SpaceshipDocsLink,
                "tencentcloud" => Links.TencentcloudDocsLink,
                _ => string.Empty
            };

            // With no known provider nothing is opened, so the command does nothing rather than
            // launching a browser with an empty address.
            if (!string.IsNullOrEmpty(url))
            {
                ProcessManager.OpenUrlInBrowser(url);
            }
        }
        
        // 取消添加证书的命令实现
        [RelayCommand]
        private void Cancel()
        {
            // Only hides the dialog; ConfigModel is left as it is, and a request already running
            // is not stopped.
            IsShowAdd = false;
        }
        
        // 申请证书的命令实现
        [RelayCommand]
        private async Task Request()
        {
            // The whole request runs inside one try. Any exception from the quota check, PkiHelper
            // or the acme.sh path (which rethrows its own failures) ends in the catch below, which
            // reports it and re-enables requesting.
            try
            {
                DebugLog.Log($"[AddCertificateViewModel] ConfigModel.RequestMethod.{ConfigModel.RequestMethod}", nameof(Request), nameof(AddCertificateViewModel));
                                
                // IsRequesting is raised before the quota check; the quota-refusal branch, the
                // catch below and the acme.sh finally block lower it again.
                ConfigModel.IsRequesting = true;
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("preparation_phase");
                            
                // 清空处理日志
                ConfigModel.RequestLog = string.Empty;

                // 判断账户授权
                if (!CheckPurchasePlan())
                {
                    // CheckPurchasePlan returned false, for example for a free plan asking for a
                    // manual request or for an eleventh server certificate. The plan name is
                    // logged as stored, not lowercased.
                    DebugLog.Log($"[AddCertificateViewModel] Limited by purchase plan: {SubscriptionModel.Instance.Plan} through {ConfigModel.RequestMethod}", nameof(Request), nameof(AddCertificateViewModel));
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("upgrade_required");
                    
                    // Post queues the log update on the UI thread without waiting. The free-plan
                    // prompt below is awaited through InvokeAsync, so the prompt view is created
                    // on the UI thread before this method returns.
                    Dispatcher.UIThread.Post(UpdateRequestLogUpgrade);
                    
                    // Only the free plan gets the upgrade prompt; starter or pro users over their
                    // quota see just the status and log lines. The plan is lowercased with the
                    // invariant culture before comparing, as in CheckPurchasePlan.
                    if (SubscriptionModel.Instance.Plan.ToLowerInvariant() == VelraNo.Consts.SubscriptionFree)
                    {
                        await Dispatcher.UIThread.InvokeAsync(DisplayUpgradePromptView);
                    }
                    
                    // CanRequest is left false after a refusal, unlike the catch below, which sets
                    // it back to true.
                    ConfigModel.CanRequest = false;
                    ConfigModel.IsRequesting = false;
                    return;
                }
                            
                // 首先，判断是否是手动签发
                ConfigModel.CanRequest = false;
                // CanRequest is cleared here and set back to true by AddCertificateAsync, by the
                // acme.sh finally block or by the catch below.
                DebugLog.Log("[AddCertificateViewModel] 申请证书名额判断通过", nameof(Request), nameof(AddCertificateViewModel));
                // The manual request method is the one that runs acme.sh through
                // CheckCertificateExistenceAsync; every other method value issues in-process
                // through PkiHelper.
                if (ConfigModel.RequestMethod == VelraNo.Consts.ManualRequest)
                {
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("pending_manual_process_status");
                    DebugLog.Log("[AddCertificateViewModel] Processing manual request", nameof(Request), nameof(AddCertificateViewModel));
                    
                    // Failures inside the acme.sh path after the availability check are logged
                    // there and rethrown, so they also reach the catch below. A non-zero exit code
                    // or a missing output file returns normally instead.
                    await CheckCertificateExistenceAsync();
                } else {
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("request_certificate_status");
                    // The automatic path posts only this starting line. PkiHelper then runs
                    // synchronously inside this method, and no further progress lines are added
                    // before saving.
                    Dispatcher.UIThread.Post(UpdateRequestLogBegin);
                    
                    DebugLog.Log("[AddCertificateViewModel] Processing automatic request", nameof(Request), nameof(AddCertificateViewModel));
                    
                    // 自动签发核心逻辑
                    var (details, certFile, certKeyFile) = new PkiHelper(_servStackPath).RequestCertificate(ConfigModel, _servStackPath);
                    
                    // PkiHelper gets the ServStack path both as its constructor argument and as a
                    // parameter. Its result tuple goes straight to AddCertificateAsync, which
                    // handles null details by reporting and re-enabling rather than throwing.
                    await AddCertificateAsync(details, certFile, certKeyFile);
                }
            }
            catch (Exception ex)
            {
                // GetErrorDescriptionByException turns the exception into a user-facing sentence.
                // The same text goes to the toast, which is not awaited, and to the request log
                // posted to the UI thread.
                var message = GetErrorDescriptionByException(ex);
                GlobalMessageService.ShowAsync(message, TimeSpan.FromSeconds(10));
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                Dispatcher.UIThread.Post(() => UpdateRequestLogError(message));
                // Unlike the quota refusal, an exception leaves the form ready for another
                // attempt.
                ConfigModel.CanRequest = true;
                ConfigModel.IsRequesting = false;
                // The raw message and stack trace go only to the debug log, not to the user.
                DebugLog.Log($"[AddCertificateViewModel] Error requesting certificate, {ex.Message}\n{ex.StackTrace}", nameof(Request), nameof(AddCertificateViewModel));
            }
        }

        // 保存证书并关闭界面
        private Task AddCertificateAsync(PkiHelper.CertificateDetails? details, string certFile, string certKeyFile)
        {
            // Receives the details of an issued certificate and the paths of its certificate and
            // key files. Null details means issuance produced nothing readable: it reports,
            // re-enables requesting and returns a completed task without saving.
            if (details == null)
            {
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("miss_certificate_details"), TimeSpan.FromSeconds(10));
                ConfigModel.CanRequest = true;
                ConfigModel.IsRequesting = false;
                return Task.CompletedTask;
            }
                        
            // The SAN column depends on the purpose. Server certificates store the Domains list,
            // email certificates store the email address, and any other purpose falls back to the
            // common name.
            var domains = ConfigModel.CommonName;
            
            if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeServer)
            {
                domains = ConfigModel.Domains;
            } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeEmail)
            {
                domains = ConfigModel.EmailAddress;
            }

            // 写入到数据库
            DatabaseHelper.AddCertificates(new SslModel
            {
                CommonName = ConfigModel.CommonName,
                SerialNumber = details.SerialNumber, 
                San = domains,
                Issuer = ConfigModel.Issuer,
                IssuedAt = details.IssuedAt, 
                ExpiresAt = details.ExpiresAt, 
                AlgorithmType = ConfigModel.AlgorithmType, 
                KeyLength = details.KeyLength, 
                CertFile = certFile, 
                CertKeyFile = certKeyFile,
                UsagePurpose = ConfigModel.UsagePurpose,
                RequestMethod = ConfigModel.RequestMethod,
                ManagedBy = ConfigModel.RequestMethod == VelraNo.Consts.ManualRequest ? VelraNo.Consts.ManagedByManual : VelraNo.Consts.ManagedByVelraNo,
                CertStatus = details.CertStatus,
                Password = ConfigModel.Password
            }).ToString();
            
            // ManagedBy above comes from the request method: the manual method is recorded as
            // manually managed and every other method as managed by VelraNo. CheckPurchasePlan
            // counts the manual ones against the starter and pro limits. After saving, the dialog
            // closes and requesting is re-enabled.
            IsShowAdd = false;
            ConfigModel.CanRequest = true;
            // Sent only after the database write, so any recipient that reloads sees the new row.
            WeakReferenceMessenger.Default.Send(new AddCertificateCompletedMessage());
            // Returns an already completed task; all work above runs synchronously.
            return Task.CompletedTask;
        }

        // 通过 acme.sh 申请证书
        private async Task CheckCertificateExistenceAsync()
        {
            // Runs the acme.sh path from start to end. It verifies that the acme package is
            // installed and the script exists, then hands off to PrepareAcmeEnvironment. A missing
            // script or package returns without throwing, while other failures are logged, shown
            // and rethrown to Request. The finally block re-enables requesting in every case.
            try
            {
                DebugLog.Log("[AddCertificateViewModel] Start acme.sh request", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("domains_algorithm_processing_status");
                Dispatcher.UIThread.Post(UpdateRequestLogDomainsAndAlgorithm);
                
                // 第一阶段，检查是否已经启用 acme.sh 且存在相关文件
                var service = AppSettings.Instance.AllServices.Where(i => i.ServiceName == VelraNo.Consts.ServicePackageAcme).FirstOrDefault();
                
                // The package must appear in AppSettings, be flagged as installed, and the script
                // file must exist. If any of these fails, the request ends here with a failed
                // status but no exception.
                if ((service == null || !service.IsInstalled) || !File.Exists(VelraNo.Consts.AcmeScript))
                {
                    DebugLog.Log($"[AddCertificateViewModel] Need enable acme for acme.sh", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                    Dispatcher.UIThread.Post(UpdateRequestLogAcmeDisabled);
                    GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("preparation_phase_failed"), TimeSpan.FromSeconds(10));
                    return;
                }

                Dispatcher.UIThread.Post(UpdateRequestLogAcmeEnabled);
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("verifying_acme_availability_status");
                // The summary lists domains, issuer, algorithm with key length and DNS provider.
                // The values are read when the posted item runs on the UI thread.
                Dispatcher.UIThread.Post(UpdateRequestLogAcmeAvailabilityCheck);

                try
                {
                    // The specific catches below add a targeted toast for I/O and JSON failures
                    // and then rethrow. The rethrown exception also reaches the outer catch of
                    // this method and then Request's catch, and each of those reports it again.
                    await PrepareAcmeEnvironment();
                }
                catch (IOException ex)
                {
                    // FileNotFoundException derives from IOException, so a missing config file
                    // lands here; that happens when neither the user config nor the template
                    // exists.
                    GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: I/O error, {ex.Message}", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] I/O error processing acme.sh, {ex.Message}\n{ex.StackTrace}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    throw;
                }
                catch (JsonException ex)
                {
                    // JsonNode.Parse raises JsonException for malformed config text.
                    GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: invalid acme.sh configuration file.", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] Invalid acme.sh configuration, {ex.Message}\n{ex.StackTrace}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    throw;
                }
            }
            catch (Exception ex)
            {
                GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: {ex.Message}", TimeSpan.FromSeconds(10));
                DebugLog.Log($"[AddCertificateViewModel] Error requesting acme.sh certificate, {ex.Message}\n{ex.StackTrace}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                throw;
            }
            finally
            {
                // Runs whether the acme.sh path succeeded, returned early or threw, so the form is
                // ready for another request afterwards.
                ConfigModel.CanRequest = true;
                ConfigModel.IsRequesting = false;
                DebugLog.Log("[AddCertificateViewModel] Acme.sh request finished.", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
            }
        }
        
        
        /// <summary>
        /// 准备 acme.sh 环境并执行申请。
        /// </summary>
        private async Task PrepareAcmeEnvironment()
        {
            // 判断是否存在 config.json，如果不存在需要复制初始配置文件到 acme.sh，如果存在直接读取文件即可
            var configTempPath = VelraNo.Consts.AcmeConfigTemplate;
            // The user config is created from the template only once. Later runs reuse and rewrite
            // the existing file, and fields this method does not set keep their earlier values.
            var configUserPath = VelraNo.Consts.AcmeConfig;

            // If neither file exists, ReadAllText below throws FileNotFoundException.
            if (!File.Exists(configUserPath) && File.Exists(configTempPath))
            {
                File.Copy(configTempPath, configUserPath);
                DebugLog.Log($"[AddCertificateViewModel] Init acme.sh from {configUserPath}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
            }

            // 导入 acme.sh 必要环境变量
            var content = File.ReadAllText(configUserPath);
            // contentPath stays empty unless the algorithm matches RSA or ECDSA. In those cases it
            // carries the matching shell path into the argument string.
            var contentPath = string.Empty;
            
            // An empty or whitespace config is neither parsed nor rewritten, so no key-length
            // settings are written for that run.
            if (!string.IsNullOrWhiteSpace(content))
            {
                // For RSA the config must contain env.secret_hidden as an object, and for ECDSA
                // env.secret_hidden_ecc, because the indexers below write straight into them.
                var json = JsonNode.Parse(content);
                // 根据算法写入密钥长度相关配置
                if (json != null && !string.IsNullOrEmpty(ConfigModel.AlgorithmType))
                {
                    if (ConfigModel.AlgorithmType == ConfigModel.AlgorithmRSA)
                    {
                        // Example: RSA with KeyLength equal to RSA_4096 stores "4096" as
                        // ACME_KEY_LENGTH, while an unrecognised length stores "2048".
                        json["env"]["secret_hidden"]["ACME_KEY_LENGTH"] = GetSignatureKeyLength(ConfigModel.KeyLength);
                        // GetSignatureUrl returns one directory address for every key length, so
                        // LE_API always gets that value.
                        json["env"]["secret_hidden"]["LE_API"] = GetSignatureUrl(ConfigModel.KeyLength);
                        
                        contentPath = VelraNo.Consts.PrependRsaAcmeShellPath;
                    } else if (ConfigModel.AlgorithmType == ConfigModel.AlgorithmECDSA)
                    {
                        // Example: ECDSA with ECDSA_P384 writes "ec-384" into ACME_ECC_LENGTH.
                        json["env"]["secret_hidden_ecc"]["ACME_ECC_LENGTH"] = GetSignatureKeyLength(ConfigModel.KeyLength);
                        json["env"]["secret_hidden_ecc"]["LE_API"] = GetSignatureUrl(ConfigModel.KeyLength);
                        
                        contentPath = VelraNo.Consts.PrependEccAcmeShellPath;
                    }
                    
                    // The whole document is serialized back without indentation and replaces the
                    // file. This happens even when the algorithm is neither RSA nor ECDSA, in
                    // which case the values stay unchanged.
                    File.WriteAllText(configUserPath, JsonSerializer.Serialize(json));
                    
                    DebugLog.Log($"[AddCertificateViewModel] Acme.sh algorithm type is {ConfigModel.AlgorithmType}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                }
            }
            
            // 根据签发机构确定服务器地址
            var path = VelraNo.Consts.PrependLetsEncryptShellPath;

            // The Let's Encrypt path is the default, so any issuer other than ZeroSSL, Buypass
            // included, is sent to the Let's Encrypt server.
            if (ConfigModel.Issuer == VelraNo.Consts.IssuerLetsEncrypt)
            {
                path = VelraNo.Consts.PrependLetsEncryptShellPath;
            } else if (ConfigModel.Issuer == VelraNo.Consts.IssuerZeroSSL)
            {
                path = VelraNo.Consts.PrependZeroSSLShellPath;
            }

            // 设置 DNS 服务商环境变量。
            var dnsApiTokens = string.Empty;
            
            // Tokens are entered one per line. Full-width commas are stripped, each line is
            // trimmed and a non-breaking hyphen is replaced by an ASCII hyphen, then the pieces
            // are joined with trailing spaces. Example: "A=1\n B=2" becomes "A=1 B=2 ", which sits
            // directly before --cert-home in the argument string. Empty input gives a single
            // space.
            foreach (var item in ConfigModel.DnsApiTokens.Replace("，", string.Empty).Split("\n"))
            {
                var tokenItem = item.Trim().Replace('‑', '-');
                
                dnsApiTokens = $"{dnsApiTokens}{tokenItem} ";
            }

            // 主域名
            var mainDomain = ConfigModel.Domains.Split(',')[0];
            
            // 证书保存目录
            var dnsPath = VelraNo.Consts.SslDirectory + mainDomain;

            if (!Directory.Exists(dnsPath))
            {
                Directory.CreateDirectory(dnsPath);
                DebugLog.Log($"[AddCertificateViewModel] Creating random DNS path: {dnsPath}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
            }
            
            // 判断是否开启了调试
            var debugParameter = string.Empty;

            if (ConfigModel.IsEnableDebug)
            {
                // The debug flag carries spaces on both sides, so it can sit at the end of the
                // argument string.
                debugParameter = $" --debug ";
            }
            
            // 判断是否存在额外参数 
            var emailParameter = string.Empty;

            // Only Buypass and Let's Encrypt get --email. ZeroSSL gets EAB credentials instead,
            // and other issuers get neither.
            if (ConfigModel.Issuer == VelraNo.Consts.IssuerBuypass || ConfigModel.Issuer == VelraNo.Consts.IssuerLetsEncrypt)
            {
                emailParameter = $"--email {ConfigModel.EmailAddress} ";
            }

            var eabParameter = string.Empty;

            if (ConfigModel.Issuer == VelraNo.Consts.IssuerZeroSSL)
            {
                eabParameter = $"--eab-kid {ConfigModel.EabKeyId} --eab-hmac-key {ConfigModel.EabHmacKey} ";
            }
            
            // Each optional fragment ends with its own trailing space, so an empty fragment leaves
            // no gap. Example for a.com through cloudflare with Let's Encrypt: "--issue -d a.com
            // --server <path> --dns cloudflare <tokens>--cert-home <SslDirectory>a.com -w a.com
            // <contentPath> --log <log> --email <address> ". The domains are passed as typed,
            // commas included.
            var parameters =  $"--issue -d {ConfigModel.Domains} --server {path} --dns {ConfigModel.DnsApiProvider} {dnsApiTokens}--cert-home {dnsPath} -w {mainDomain} {contentPath} --log {VelraNo.Consts.Acme} {emailParameter}{eabParameter}{debugParameter}";
            // Only domains and provider are logged, not the parameter string, which holds DNS
            // tokens and EAB keys.
            DebugLog.Log($"[AddCertificateViewModel] Acme.sh parameters prepared for {ConfigModel.Domains} via {ConfigModel.DnsApiProvider}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
            
            ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("requesting_status");
            Dispatcher.UIThread.Post(UpdateRequestLogDomainsAndAlgorithmProcessed);
            
            // 构造参数
            using var process = ProcessManager.GetProcess(VelraNo.Consts.AcmeScript, parameters);
            // The process object is disposed when this method returns, after
            // HandleProcessTaskAsync has awaited its exit.
            await HandleProcessTaskAsync(process, mainDomain);
        }
        
        // 执行 acme.sh 进程并保存签发的证书
        private async Task HandleProcessTaskAsync(Process process, string mainDomain)
        {
            // 处理流程中的输出日志
            process.OutputDataReceived += (s, es) => {
                // A null Data marks the end of the stream and is ignored.
                if (es.Data != null)
                {
                    // The handler only posts the append, so RequestLog is changed on the UI thread
                    // rather than on the thread that raised the event.
                    Dispatcher.UIThread.Post(() => ConfigModel.RequestLog += $"{es.Data}\n");
                    
                    // 处理交互
                    if (es.Data.Contains("choice [1-2]"))
                    {
                        try
                        {
                            // When acme.sh asks for a choice between 1 and 2, an empty line
                            // accepts its default. Any exception from the write is swallowed, so
                            // output handling keeps running.
                            process.StandardInput.WriteLine();
                        } catch {}
                    }
                    
                    // 检查是否需要 EAB 申请资料
                    if (es.Data.Contains("ZeroSSL.com requires an external account bound"))
                    {
                        // Only a hint is added to the log; the run continues and its exit code
                        // decides the outcome.
                        Dispatcher.UIThread.Post(ShowUpdateRequestLogRecommendEab);
                    }
                }
            };
                            
            // 处理流程中的错误日志
            process.ErrorDataReceived += (s, es) => {
                if (es.Data != null)
                {
                    // Every stderr line is prefixed with the translated error label.
                    var prefix = $"{LanguageManager.GetTranslatedText("error_happened")}: ";
                    Dispatcher.UIThread.Post(() => ConfigModel.RequestLog += $"{prefix}{es.Data}\n");
                }
            };

            try
            {
                // 执行命令
                process.Start();
                DebugLog.Log($"[AddCertificateViewModel] Start to process.", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                
                // The asynchronous reads begin after Start, and they are what make the two
                // handlers above fire.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                        
                // 等待进程完成
                await process.WaitForExitAsync();
                
                // 验证输出
                var exitCode = process.ExitCode;
                DebugLog.Log($"[AddCertificateViewModel] Processed finished, exit: {exitCode}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                
                // A non-zero exit reports and returns without throwing. Request's catch is not
                // reached, and the finally block in CheckCertificateExistenceAsync re-enables
                // requesting. Example: exit code 2 shows "acme.sh did not issue a new
                // certificate.".
                if (exitCode != 0)
                {
                    var message = GetErrorDescriptionByCode(exitCode);
                    
                    // 请求失败
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                    Dispatcher.UIThread.Post(() => UpdateRequestLogFailed(exitCode, message));
                    GlobalMessageService.ShowAsync($"{message}", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] The process failed, exit: {exitCode}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    return;
                }
                
                // 设置 ACME 进程日志
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("convert_ca_cert_to_This_machine");
                // From here on the run exited with zero, and the remaining steps read the files
                // written under the cert-home folder.
                Dispatcher.UIThread.Post(UpdateRequestLogSign);
                        
                // 读取签发的证书
                var pki = new PkiHelper(_servStackPath);
                PkiHelper.CertificateDetails? details = null;
                            
                // 构造证书文件路径
                var certFile = $"{VelraNo.Consts.SslDirectory}{mainDomain}/{mainDomain}.cert";
                // Both paths sit in the folder passed as --cert-home. For a.com they are
                // SslDirectory + "a.com/a.com.cert" and SslDirectory + "a.com/a.com.key".
                var certKeyFile = $"{VelraNo.Consts.SslDirectory}{mainDomain}/{mainDomain}.key";
                            
                // 判断证书文件是否存在
                if (!File.Exists(certFile))
                {
                    // The English message goes to the log helper and, behind a translated prefix,
                    // to the toast.
                    var message = "Certificate file not found: " + certFile;
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                    Dispatcher.UIThread.Post(() => UpdateRequestLodCertCodeNoExist(message));
                    GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: {message}", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] Cert file not exist: {certFile}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    return;
                }
                
                // 判断密钥是否存在 XXX.key
                if (!File.Exists(certKeyFile))
                {
                    var message = "Certificate key file not found: " + certKeyFile;
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                    Dispatcher.UIThread.Post(() => UpdateRequestLodCertKeyNoExist(message));
                    GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: {message}", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] Cert key file not exist: {certKeyFile}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    return;
                }
                
                // 读取并加载证书内容
                Dispatcher.UIThread.Post(UpdateRequestLogConverting);
                
                // GetCertificateInfo reads the certificate file. A null result means it could not
                // be read, and it is handled like a missing file.
                details = pki.GetCertificateInfo(certFile);
                
                // 对于无效证书，它将显示在错误界面中
                if (details == null)
                {
                    var message = "Unable to read the issued certificate.";
                    ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                    Dispatcher.UIThread.Post(() => UpdateRequestLodConvertFailed(message));
                    GlobalMessageService.ShowAsync($"{LanguageManager.GetTranslatedText("miss_certificate_details")}: {message}", TimeSpan.FromSeconds(10));
                    DebugLog.Log($"[AddCertificateViewModel] Convert ca cert failed.", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                    return;                 
                }

                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("created_cert_sucess_");
                Dispatcher.UIThread.Post(UpdateRequestLodCreatedCertSucess);

                // 入库
                DebugLog.Log($"[AddCertificateViewModel] Request finished, and will save {mainDomain}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                // AddCertificateAsync saves, closes the dialog and broadcasts completion. The
                // final status and log lines are set afterwards, so they arrive after the dialog
                // is hidden.
                await AddCertificateAsync(details, certFile, certKeyFile);
                
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("request_completed");
                Dispatcher.UIThread.Post(() => UpdateRequestLogCompleted(details));
            } catch (Exception ex)
            {
                // Rethrowing sends the exception through CheckCertificateExistenceAsync's catch
                // and on to Request's catch, and each of them reports it as well.
                var message = GetErrorDescriptionByException(ex);
                ConfigModel.RequestStatus = LanguageManager.GetTranslatedText("failed");
                Dispatcher.UIThread.Post(() => UpdateRequestLogException(message));
                GlobalMessageService.ShowAsync(message, TimeSpan.FromSeconds(10));
                DebugLog.Log($"[AddCertificateViewModel] Error processing acme.sh, {ex.Message}\n{ex.StackTrace}", nameof(CheckCertificateExistenceAsync), nameof(AddCertificateViewModel));
                throw;
            }
        }
        
        // 检查订阅方案
        private bool CheckPurchasePlan()
        {
            // 获取所有可用证书列表
            var listCerts = DatabaseHelper.GetAllCertificates();
            
            // Counts cover every stored certificate grouped by usage purpose. The manual count is
            // taken by ManagedBy across all purposes.
            var totalBasicCertCount = listCerts.Where(c => c.UsagePurpose == VelraNo.Consts.TslPurposeServer).Count();
            var totalBasicClientCertCount = listCerts.Where(c => c.UsagePurpose == VelraNo.Consts.TslPurposeEmail).Count();
            var totalBasicDevCertCount = listCerts.Where(c => c.UsagePurpose == VelraNo.Consts.TslPurposeApp).Count();
            var totalBasicAcmeCertCount = listCerts.Where(c => c.UsagePurpose == VelraNo.Consts.TslPurposeCode).Count();
            var totalBasicManaulCertCount = listCerts.Where(c => c.ManagedBy == VelraNo.Consts.ManagedByManual).Count();
            
            // Free plan: the manual request method is refused outright. Server certificates are
            // allowed while fewer than 10 exist, so an eleventh is refused, and email certificates
            // while fewer than 2 exist. App and code purposes are refused, and server or email at
            // their limit fall through to the final false.
            if (SubscriptionModel.Instance.Plan.ToLowerInvariant() == VelraNo.Consts.SubscriptionFree)
            {
                if (ConfigModel.RequestMethod == VelraNo.Consts.ManualRequest)
                {
                    return false;
                }

                if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeServer && totalBasicCertCount < 10)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeEmail && totalBasicClientCertCount < 2)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeApp)
                {
                    return false;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeCode)
                {
                    return false;
                }
            } else if (SubscriptionModel.Instance.Plan.ToLowerInvariant() == VelraNo.Consts.SubscriptionStarter)
            {
                // Starter plan: server certificates have no count limit except for the manual
                // method, which is refused once 20 manually managed certificates of any purpose
                // exist. Email needs fewer than 10, app fewer than 2 and code fewer than 5; with 5
                // code certificates stored, a sixth is refused.
                if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeServer)
                {
                    // 限制可以手动的证书数量
                    if (ConfigModel.RequestMethod == VelraNo.Consts.ManualRequest && totalBasicManaulCertCount >= 20)
                    {
                        return false;
                    } 
                    
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeEmail && totalBasicClientCertCount < 10)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeApp && totalBasicDevCertCount < 2)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeCode && totalBasicAcmeCertCount < 5)
                {
                    return true;
                }
            } else if (SubscriptionModel.Instance.Plan.ToLowerInvariant() == VelraNo.Consts.SubscriptionPro)
            {
                // Pro plan follows the same rules as starter with higher limits: 100 manual
                // certificates, and fewer than 30 email, 10 app and 30 code certificates.
                if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeServer)
                {
                    // 限制可以手动的证书数量
                    if (ConfigModel.RequestMethod == VelraNo.Consts.ManualRequest && totalBasicManaulCertCount >= 100)
                    {
                        return false;
                    } 

                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeEmail && totalBasicClientCertCount < 30)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeApp && totalBasicDevCertCount < 10)
                {
                    return true;
                } else if (ConfigModel.UsagePurpose == VelraNo.Consts.TslPurposeCode && totalBasicAcmeCertCount < 30)
                {
                    return true;
                }
            }

            // Reached by any plan name not matched above, by a purpose outside the four constants,
            // or by a purpose at its limit.
            return false;
        }
        
        // 更新请求日志 - 升级
        private void UpdateRequestLogUpgrade()
        {
            // Like the other log helpers, appends translated lines to RequestLog. Every caller
            // reaches it through Dispatcher.Post, so it runs on the UI thread.
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("error_happened")}: {LanguageManager.GetTranslatedText("purchase_plan_limited")}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("upgrade_required_description")}\n";
        }
        
        // 显示升级提示 View
        private void DisplayUpgradePromptView()
        {
            // The view is created on the UI thread and sent with a weak reference to this view
            // model, so the receiver that displays it does not keep the view model alive.
            var upgradePromptView = new UpgradePromptView();
            WeakReferenceMessenger.Default.Send(new DisplayUserControlMessage
            {
                ViewModel = new WeakReference(this),
                UserControl = upgradePromptView,
            });
        }
        
        // 更新请求日志 - 开始
        private void UpdateRequestLogBegin()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("request_certificate_status")}...\n";
        }
        
        // 更新请求日志 - 域名和算法验证中
        private void UpdateRequestLogDomainsAndAlgorithm()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("domains_algorithm_processing_status")}...\n";
        }
        
        // 更新请求日志 - ACME 服务未启用
        private void UpdateRequestLogAcmeDisabled()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("error_happened")}: {LanguageManager.GetTranslatedText("preparation_phase_failed")}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("preparation_phase_failed_acme_sh")}\n";
        }
        
        // 更新请求日志 - ACME 服务启用完成
        private void UpdateRequestLogAcmeEnabled()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("preparation_phase_status_successfully")}: {LanguageManager.GetTranslatedText("preparation_phase_ready")}\n";
        }
        
        // 更新请求日志 - 检查 ACME 服务可用性
        private void UpdateRequestLogAcmeAvailabilityCheck()
        {
            // Values are read when the posted item runs, so they reflect ConfigModel at that
            // moment.
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("preparation_phase_status_required_description")}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("domains")}: {ConfigModel.Domains}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("issuer")}: {ConfigModel.Issuer}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("algorithm_type")}: {ConfigModel.AlgorithmType} {ConfigModel.KeyLength}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("dns_api_provider")}: {ConfigModel.DnsApiProvider}\n\n";
        }
        
        // 更新请求日志 - 申请过程
        private void UpdateRequestLogDomainsAndAlgorithmProcessed()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("in_progress_phase_description")}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("in_progress_phase_wait_description")}\n\n";
        }

        // 更新请求日志 - 失败
        private void UpdateRequestLogFailed(int exitCode, string message)
        {
            // The leading newline separates the failure from the acme.sh output streamed into the
            // log just before it.
            ConfigModel.RequestLog += $"\n{LanguageManager.GetTranslatedText("error_happened")}: {LanguageManager.GetTranslatedText("failed")} (exit code: {exitCode})\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {message}\n";
        }
        
        // 更新请求日志 - 申请异常
        private void UpdateRequestLogError(string message)
        {
            // Used by Request's catch, while the acme.sh path uses UpdateRequestLogException. Both
            // take their text from GetErrorDescriptionByException.
            ConfigModel.RequestLog += $"\n{LanguageManager.GetTranslatedText("failed")}: {message}\n";
        }
        
        // 更新请求日志 - 执行异常
        private void UpdateRequestLogException(string message)
        {
            ConfigModel.RequestLog += $"\n{LanguageManager.GetTranslatedText("error_happened")}: {message}\n";
        }
        
        // 更新请求日志 - 转换证书
        private void UpdateRequestLogSign()
        {
            ConfigModel.RequestLog += $"\n{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("saving_phase")}\n";
        }
        
        // 更新请求日志 - 证书缺失时
        private void UpdateRequestLodCertCodeNoExist(string message)
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("error_happened")}: {message}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("miss_cert_information")}\n";
        }
        
        // 更新请求日志 - 证书密钥缺失时
        private  void UpdateRequestLodCertKeyNoExist(string message)
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("error_happened")}: {message}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("miss_cert_private_information")}\n";
        }
        
        // 更新请求日志 - 转换错误时
        private void UpdateRequestLodConvertFailed(string message)
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("error_happened")}: {message}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("convert_ca_cert_to_This_machine_did_fail")}\n";
        }
        
        // 更新请求日志 - 读取证书
        private void UpdateRequestLogConverting()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("preparation_phase_status_successfully")}: {LanguageManager.GetTranslatedText("convert_ca_cert_to_This_machine")}\n";
        }
        
        // 更新请求日志 - 保存成功时
        private void UpdateRequestLodCreatedCertSucess()
        {
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("creating_cert_sucess_description")}\n";
        }
        
        // 更新请求日志 - 证书已签发
        private void UpdateRequestLogCompleted(PkiHelper.CertificateDetails details)
        {
            // Dates use a fixed year-month-day, 24-hour pattern whatever the UI language.
            ConfigModel.RequestLog += $"\n{LanguageManager.GetTranslatedText("preparation_phase_status_successfully")}: {LanguageManager.GetTranslatedText("certificate_issued")}\n";
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("in_progress_phase")}: {LanguageManager.GetTranslatedText("certificate_issued_description")}\n\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("serial_number")}: {details.SerialNumber}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("issued_at")}: {details.IssuedAt:yyyy-MM-dd HH:mm:ss}\n";
            ConfigModel.RequestLog += $"  - {LanguageManager.GetTranslatedText("expires_at")}: {details.ExpiresAt:yyyy-MM-dd HH:mm:ss}\n";
        }
        
        // 更新请求日志 - 推荐 EAB
        private void ShowUpdateRequestLogRecommendEab()
        {
            // Triggered by the ZeroSSL external-account line in acme.sh output. It is appended
            // again each time that line appears.
            ConfigModel.RequestLog += $"{LanguageManager.GetTranslatedText("recommend_obtain_eab_key")}\n";
        }

        // 根据异常返回错误描述
        private string GetErrorDescriptionByException(Exception ex)
        {
            // Checks run in order, so any IOException subtype, FileNotFoundException and
            // DirectoryNotFoundException included, gets the file-operation message.
            // UnauthorizedAccessException does not derive from IOException and is handled
            // separately.
            if (ex is IOException)
            {
                return "File operation failed: " + ex.Message + ". Please check whether the file is in use.";
            }

            if (ex is JsonException)
            {
                return "The acme.sh configuration file is invalid.";
            }

            if (ex is UnauthorizedAccessException)
            {
                return "Access denied, please check the permissions of the installation directory.";
            }

            // Matched as a case-sensitive substring, so a message such as "The operation has timed
            // out." maps here, but "Timed out" does not.
            if (ex.Message.Contains("timed out"))
            {
                return "The request timed out, please try again later.";
            }

            return "Unexpected error: " + ex.Message;
        }

        // 根据代码返回错误描述
        private string GetErrorDescriptionByCode(int code)
        {
            // Known acme.sh exit codes get a short sentence. Any other code, such as 3, gets a
            // generic text that names the code and suggests debug mode.
            return code switch
            {
                -1 => "acme.sh could not be started.",
                 1 => "acme.sh failed to issue the certificate.",
                 2 => "acme.sh did not issue a new certificate.",
                 _ => $"acme.sh exited with code {code}, please check the request log.\n" + "Enable debug mode and try again for more details."
            };
        }
        
        // 根据密钥长度返回 API 地址
        private string GetSignatureUrl(string value)
        {
            // Every key-length case and the default return the same ACME directory address, so the
            // result does not depend on the value.
            return value switch
            {
                VelraNo.Consts.ECDSA_P256 => "https://acme-v02.api.letsencrypt.org/directory",
                VelraNo.Consts.RSA_2048 => "https://acme-v02.api.letsencrypt.org/directory",
                VelraNo.Consts.RSA_3072 => "https://acme-v02.api.letsencrypt.org/directory",
                VelraNo.Consts.RSA_4096 => "https://acme-v02.api.letsencrypt.org/directory",
                VelraNo.Consts.ECDSA_P384 => "https://acme-v02.api.letsencrypt.org/directory",
                VelraNo.Consts.RSA_8192 => "https://acme-v02.api.letsencrypt.org/directory",
                
                _ => "https://acme-v02.api.letsencrypt.org/directory"
            };
        }
        
        // 获取密钥长度
        private string GetSignatureKeyLength(string value)
        {
            // Turns a key-length option into the string written to ACME_KEY_LENGTH or
            // ACME_ECC_LENGTH: a plain bit count for RSA and an ec- prefix for the ECDSA curves.
            // An unknown or empty value becomes "2048".
            return value switch
            {
                VelraNo.Consts.ECDSA_P256 => "ec-256",
                VelraNo.Consts.RSA_2048 => "2048",
                
                VelraNo.Consts.RSA_3072 => "3072",
                VelraNo.Consts.RSA_4096 => "4096",
                
                VelraNo.Consts.ECDSA_P384 => "ec-384",
                VelraNo.Consts.RSA_8192 => "8192",
                _ => "2048"
            };
        }
    }
}
