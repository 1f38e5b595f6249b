/*
 * Presents the stored certificates as a bindable list and carries out the user's certificate
 * actions: create, reissue, delete, export, open folder, install the private root CA and log one
 * certificate's details. Every change to the database or to disk is followed by RefreshViewModel,
 * which rebuilds the list from DatabaseHelper. The view model also trades messages over
 * WeakReferenceMessenger: it reloads when a certificate-added message arrives, and it sends
 * menu-selection messages when the user jumps to a certificate. Certificates are issued and read
 * through PkiHelper. Most commands confirm with the user first, and they log failures rather than
 * raise them.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Utils;
using VelraNo.Services;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VelraNo.ViewModels
{
    public partial class SslViewModel : ViewModelBase
    {
        /// <summary>
        /// Each refresh assigns a new collection here instead of editing the old one, so bound
        /// views are told that the whole list has changed.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SslModel> _sslModelList;

        /// <summary>
        /// This one DialogService instance handles the confirmation prompts for both update and
        /// delete.
        /// </summary>
        DialogService dialog = new DialogService();

        [ObservableProperty]
        private string _pageTitle;

        [ObservableProperty]
        private string _searchText;

        public SslViewModel()
        {
            // SearchText starts out holding the translated page subtitle, not an empty query.
            PageTitle = LanguageManager.GetTranslatedText("pageTitleSSLSSL");
            SearchText = LanguageManager.GetTranslatedText("pageSubtitleSSLSSL");

            RefreshViewModel();

            // The messenger holds this recipient weakly. The handler ignores the message content
            // and simply reloads the list from the database before showing the added notice.
            WeakReferenceMessenger.Default.Register<ReferenceMessages.AddCertificateCompletedMessage>(this, (r, m) =>
            {

                // 刷新列表
                RefreshViewModel();
                // 提示添加成功
                GlobalMessageService.ShowAsync("CertificateAdded");
            });
        }

        /// <summary>
        /// The list is reloaded on every activation, so changes made on other pages show up without
        /// an explicit message.
        /// </summary>
        public override void OnPageActivated()
        {
            base.OnPageActivated();

            DebugLog.Log($"[CHANGE TAB] SSL/TLS: on tab activated, will refresh.");

            // every time load this page, we need reflush the list
            RefreshViewModel();
        }

        /// <summary>
        /// Reads every certificate from the database and marks which rows may be deleted.
        /// </summary>
        private void RefreshViewModel()
        {
            var list = new ObservableCollection<SslModel>(DatabaseHelper.GetAllCertificates());
            // Only rows whose ManagedBy is something other than "CA" are switched to deletable.
            // Built-in CA rows keep whatever CanDelete value the model starts with.
            foreach (var i in list)
            {
                // 如果是不是内置CA证书,可以删除
                if (i.ManagedBy != "CA")
                {
                    i.CanDelete = true;
                }
            }
            SslModelList = list;
        }
        /// <summary>
        /// 点击左侧菜单,切换TabItem
        /// </summary>
        /// <param name="paramter"></param>
        [RelayCommand]
        private void JumpToWebSiteConfig(object paramter)
        {
            // The main menu selection is sent first and the certificate's common name second. A
            // parameter that is not an SslModel only switches the main menu to "SSL".
            WeakReferenceMessenger.Default.Send(new ReferenceMessages.MainMenuSelectedMessage()
            {
                Sender = new System.WeakReference(this),
                MenuItemName = "SSL"
            });

            //传递SSL CN
            if (paramter is SslModel ssl)
            {
                WeakReferenceMessenger.Default.Send(new ReferenceMessages.SslViewMenuSelectedMessage()
                {
                    Sender = new System.WeakReference(this),
                    MenuItemName = ssl.CommonName
                });


            }
        }
        /// <summary>
        /// 新建证书
        /// </summary>
        [ObservableProperty]
        private AddCertificateViewModel _addCertificateVm;
        [RelayCommand]
        public void CreateCertificate()
        {
            DebugLog.Log($"[CreateCertificate] 创建证书。");

            // Each call replaces the previous AddCertificateViewModel with a fresh one, which
            // raises a property change for AddCertificateVm.
            AddCertificateVm = new AddCertificateViewModel();
        }
        /// <summary>
        /// 更新证书
        /// </summary>
        [RelayCommand]
        private async Task UpdateCertificate(object item)
        {
            // The method reissues a certificate using its stored parameters. The old folder is
            // kept as a backup until the new certificate is confirmed, and it is put back if
            // issuing returns no details.
            var row = item as SslModel;
            if (row != null)
            {
                try
                {
                    var cnString = LanguageManager.GetTranslatedText("FormatString140");
                    // The first SAN entry names the certificate in the messages. For example, a
                    // San of "a.test,b.test" gives "a.test".
                    var cn = row.San.Split(',')[0];
                    var result = await dialog.ShowConfirmation(LanguageManager.GetTranslatedText("ConfirmUpdate"), string.Format(cnString, cn), LanguageManager.GetTranslatedText("ConfirmUpdate"), false);
                    if (result == true)
                    {

                        // 备份旧文件
                        var certFileFolder = System.IO.Path.GetDirectoryName(row.CertKeyFile);
                        string backFolderName = null;
                        if (Directory.Exists(certFileFolder))
                        {
                            // The backup is the sibling folder named with a "-back" suffix. Any
                            // earlier backup is deleted first because Directory.Move throws when
                            // the destination already exists.
                            backFolderName = certFileFolder + "-back";
                            if (Directory.Exists(backFolderName))
                            {
                                Directory.Delete(backFolderName, true);
                            }
                            Directory.Move(certFileFolder, backFolderName);
                        }

                        // 开始创建证书（重新用旧参数调用创建证书）
                        var finalDestinationFolder = Path.GetFullPath(AppLayout.VelranoSysSslCaPath);
                        var addCertmodel = new AddCertificateModel();
                        // The checks run in sequence and each match overwrites the one before, so
                        // the last matching file-name marker wins. For example, a name matching
                        // both the client and server markers ends as ServerandClient. If no marker
                        // matches, UsagePurpose stays at the model's default.
                        if (row.CertFile.Contains(HelperClass.Client_Pem))
                        {
                            addCertmodel.UsagePurpose = HelperClass.Client;
                        }
                        if (row.CertFile.Contains(HelperClass.Code_Pem))
                        {
                            addCertmodel.UsagePurpose = HelperClass.CodeSigning;
                        }
                        if (row.CertFile.Contains(HelperClass.Server_Pem))
                        {
                            addCertmodel.UsagePurpose = HelperClass.ServerandClient;
                        }
                        if (row.CertFile.Contains(HelperClass.SMIME))
                        {
                            addCertmodel.UsagePurpose = HelperClass.SMIME;
                        }

                        addCertmodel.CommonName = row.CommonName;
                        addCertmodel.Domains = row.San;
                        // Both Domains and EmailAddress take the full San string, and an empty
                        // stored password is replaced with a fixed default.
                        addCertmodel.EmailAddress = row.San;
                        addCertmodel.Password = string.IsNullOrEmpty(row.Password) ? "velrano.dev" : row.Password;
                        addCertmodel.AlgorithmType = row.AlgorithmType;
                        // The stored key length is converted back into the form PkiHelper expects
                        // before the request is made.
                        addCertmodel.KeyLength = ConvertKeyLength(row.KeyLength);

                        // The tuple returns the certificate details, the new certificate file path
                        // and the new key file path. A null details value is treated as failure.
                        var (details, backInfo, certName) = new PkiHelper(finalDestinationFolder).RequestCertificate(addCertmodel, finalDestinationFolder);

                        if (details == null)
                        {
                            // 证书创建失败，恢复旧文件
                            if (backFolderName != null && Directory.Exists(backFolderName))
                            {
                                // Any partial folder written by the failed attempt is removed
                                // first, so that moving the backup back into place can succeed.
                                if (Directory.Exists(certFileFolder))
                                {
                                    Directory.Delete(certFileFolder, true);
                                }
                                Directory.Move(backFolderName, certFileFolder);

                                DebugLog.Log($"证书 “{cn}” 创建失败，已恢复之前的占位符证书。");
                            }

                            // This notice is shown even when no backup existed to restore.
                            GlobalMessageService.ShowAsync($@"证书 “{cn}” 创建失败，已恢复之前的证书。", TimeSpan.FromSeconds(10));

                            return;
                        }
                        else
                        {

                            if (backFolderName != null && Directory.Exists(backFolderName))
                            {
                                try
                                {
                                    // The new certificate already exists at this point, so failing
                                    // to remove the backup is only logged and does not stop the
                                    // database update.
                                    Directory.Delete(backFolderName, true);
                                }
                                catch (Exception ex)
                                {
                                    DebugLog.Log($"[UpdateCertificate] 备份文件夹 “{backFolderName}” 删除失败, 原因: {ex.Message}");
                                }
                            }
                        }

                        // 记录新证书的序列号、日期与文件
                        row.SerialNumber = details.SerialNumber;
                        row.IssuedAt = details.IssuedAt;
                        row.ExpiresAt = details.ExpiresAt;
                        row.KeyLength = details.KeyLength;
                        row.CertStatus = details.CertStatus;
                        // backInfo becomes the certificate path and certName becomes the key path.
                        // Later deletes, exports and updates locate the folder from CertKeyFile.
                        row.CertFile = backInfo;
                        row.CertKeyFile = certName;
                        DatabaseHelper.UpdateCertification(row);
                        RefreshViewModel();

                        var cnString2 = LanguageManager.GetTranslatedText("FormatString143");
                        GlobalMessageService.ShowAsync(string.Format(cnString2, cn), TimeSpan.FromSeconds(10));

                        cn = null;

                    }

                }
                catch (Exception ex)
                {
                    // Failures in the confirmation, file moves, issuing or database update are all
                    // caught here and only logged, with no message shown to the user.
                    DebugLog.Log($"[UpdateCertificate] 证书更新失败, 原因: {ex.Message}");
                }
            }

        }

        /// <summary>
        /// 删除证书
        /// </summary>
        [RelayCommand]
        private async Task DeleteCertificate(object item)
        {
            // After confirmation, the method deletes the whole folder containing the key file,
            // then the database row by Id, then reloads the list.
            var row = item as SslModel;
            if (row != null)
            {
                try
                {
                    var cnString = LanguageManager.GetTranslatedText("FormatString144");
                    var cn = row.San.Split(',')[0];
                    var result = await dialog.ShowConfirmation(LanguageManager.GetTranslatedText("ConfirmDelete"), string.Format(cnString, cn), LanguageManager.GetTranslatedText("ConfirmDelete"), true);
                    if (result == true)
                    {
                        var folder = Path.GetDirectoryName(row.CertKeyFile);
                        if (Directory.Exists(folder))
                        {
                            // The delete is recursive, so every file in the certificate's folder
                            // is removed, not only the certificate and key.
                            Directory.Delete(folder, true);
                        }
                        DatabaseHelper.RemoveCertification(row.Id.ToString());
                        RefreshViewModel();
                        var cnString2 = LanguageManager.GetTranslatedText("FormatString146");
                        GlobalMessageService.ShowAsync(string.Format(cnString2, cn));
                        cn = null;
                    }

                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[DeleteCertificate] 证书删除失败, 原因: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// 导出证书
        /// </summary>
        [RelayCommand]
        private async Task ExportCertificate(object item)
        {
            var row = item as SslModel;
            if (row != null)
            {
                try
                {

                    // The CA certificate lives two folders above the key file's folder. For
                    // example, a key at root/x/y/key.pem gives root/x/y, then root/x, then root,
                    // and the CA file is read from root/CA/server.ca.cert.pem.
                    var folder = Path.GetDirectoryName(row.CertKeyFile);
                    DirectoryInfo dir = new DirectoryInfo(folder);
                    folder = dir.Parent.FullName;
                    DirectoryInfo dir2 = new DirectoryInfo(folder);
                    folder = dir2.Parent.FullName;

                    var fileList = new string[] {
                        folder+@"/CA/server.ca.cert.pem",
                        row.CertFile,
                        row.CertKeyFile
                    };

                    // An empty result from the folder picker, such as a cancelled dialog, skips
                    // the export.
                    var desFolder = await FolderHelper.SelectFolderPath();
                    if (!string.IsNullOrEmpty(desFolder))
                    {
                        // The archive is named after the San string, or after CommonName when San
                        // is empty. An existing file with that name is overwritten because of
                        // FileMode.Create.
                        var target = desFolder + @"/" + (string.IsNullOrEmpty(row.San) ? row.CommonName : row.San) + ".zip";
                        using (var zipStream = new FileStream(target, FileMode.Create))
                        using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
                        {
                            // Entries are stored flat, by file name only. A missing file throws,
                            // which ends the export through the outer catch.
                            foreach (var i in fileList)
                            {
                                if (File.Exists(i))
                                {
                                    // 获取文件名（不含路径）
                                    string entryName = Path.GetFileName(i);
                                    // 添加到压缩包根目录（entryName 作为压缩包中的路径）
                                    archive.CreateEntryFromFile(i, entryName);
                                }
                                else
                                {
                                    throw new Exception(@"要导出的文件不存在：" + i);
                                }
                            }
                        }

                        // 导出完成后打开文件夹
                        string directoryPath = Path.GetDirectoryName(target); ;

                        // The folder is opened only on Windows, Linux or macOS. On any other
                        // platform the export completes without opening anything.
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                        {
                            // Windows：使用 explorer 命令打开文件夹
                            Process.Start("explorer.exe", new[] { directoryPath });
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                        {
                            // Linux：使用 xdg-open（大多数 Linux 发行版通用的打开命令，依赖桌面环境）
                            Process.Start("xdg-open", new[] { directoryPath });
                        }
                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                        {
                            // macOS：使用 open 命令打开文件夹
                            Process.Start("open", new[] { directoryPath });
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"[ExportCertificate] 证书导出失败, 原因: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Maps stored index codes back to key specifications: "0" becomes Ed25519, "1" becomes
        /// 2048 and "2" becomes 3072. Any other value, such as "4096", is returned unchanged.
        /// </summary>
        private string ConvertKeyLength(string size)
        {
            switch (size)
            {
                case "0":
                    return "Ed25519";
                case "1":
                    return "2048";
                case "2":
                    return "3072";
                default:
                    // the stored curve name or RSA size (PkiHelper reads both)
                    return size;
            }
        }

        /// <summary>
        /// 安装Root证书
        /// </summary>
        [RelayCommand]
        public void InstallRootCertificate()
        {
            // The path is resolved against the application base directory, not the working
            // directory.
            var path = Path.Combine("var", "cert", "ssl");
            try
            {
                string fullPath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, path));

                DebugLog.Log($"[InstallRootCertificate] 执行安装 Root 证书, path = {fullPath}");

                var helper = new PkiHelper(fullPath);

                DebugLog.Log($"[InstallRootCertificate] make Private CA ...");

                // The private CA is created before any install step, so that PkiHelper.CaCertFile
                // exists for the copy or store install that follows.
                helper.MakePrivateCA();

                // On Linux the CA file is copied over any existing file in the system trust
                // folder, update-ca-certificates is run and awaited, and the method returns
                // without trying the Windows store.
                if (OperatingSystem.IsLinux())
                {
                    // Linux：复制到系统信任库（update-ca-certificates 读取的目录）并更新
                    File.Copy(PkiHelper.CaCertFile, "/usr/local/share/ca-certificates/velrano-ca.crt", true);
                    using var update = Process.Start("update-ca-certificates");
                    // The null-conditional operators cover Process.Start returning null, in which
                    // case nothing is awaited and the logged exit code is empty.
                    update?.WaitForExit();
                    DebugLog.Log($"[InstallRootCertificate] update-ca-certificates exit code {update?.ExitCode}");
                    return;
                }

                DebugLog.Log($"[InstallRootCertificate] install Certificates To WindowsStore ...");

                // Every platform other than Linux, macOS included, reaches the Windows store
                // install. Its result is only logged.
                if (helper.InstallCertificatesToWindowsStore())
                {
                    DebugLog.Log($"[InstallRootCertificate] Certificates installed success.");
                }
                else
                {
                    DebugLog.Log($"[InstallRootCertificate] Certificates installed failed.");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and are not shown to the user.
                DebugLog.Log($"[InstallRootCertificate] Certificates Error: {ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }


        /// <summary>
        /// 打开证书所在文件夹
        /// </summary>
        [RelayCommand]
        public void OpenCertFolder(object paramter)
        {
            var sslModel = paramter as SslModel;
            if (sslModel != null)
            {
                try
                {
                    // The folder opened is the directory that holds the key file.
                    var folder = System.IO.Path.GetDirectoryName(sslModel.CertKeyFile);
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        Process.Start("explorer.exe", new[] { folder });
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        Process.Start("xdg-open", new[] { folder });
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    {
                        Process.Start("open", new[] { folder });
                    }
                }
                catch (Exception ex)
                {
                    DebugLog.Log($"{ex.Message}");
                    // Unlike the other commands, this one logs the error and then rethrows it to
                    // the caller.
                    throw;
                }
            }
            
        }

        /// <summary>
        /// 读取证书信息
        /// </summary>
        [RelayCommand]
        public void ReadCertificateInfo()
        {
            // Path.Combine with a single argument returns it unchanged, so this path stays
            // relative to the current working directory.
            var path = @"var\cert\ssl";


            string fullPath = Path.Combine(path);
            string rootFolder = Path.Combine(fullPath, "ca");
            // The file read is the server CA certificate kept under the "ca" then "CA" subfolders
            // of that path.
            string readCertFile = Path.Combine(rootFolder, "CA", HelperClass.Server_Ca_Cert);

            //证书信息
            PkiHelper helper = new PkiHelper(fullPath);
            // The result is only written to the debug log. When no info is returned, just the path
            // line below is logged.
            var CertInfo = helper.GetCertificateInfo(readCertFile);
            if (CertInfo != null)
            {
                DebugLog.Log($"解析指定路径的证书: {readCertFile}");
                DebugLog.Log($"  CommonName = {CertInfo.CommonName}");
                DebugLog.Log($"  Issuer = {CertInfo.Issuer}");
                DebugLog.Log($"  SerialNumber = {CertInfo.SerialNumber}");
                DebugLog.Log($"  IssuedAt = {CertInfo.IssuedAt}");
                DebugLog.Log($"  ExpiresAt = {CertInfo.ExpiresAt}");
                DebugLog.Log($"  KeyLength = {CertInfo.KeyLength}, AlgorithmType = {CertInfo.AlgorithmType}");
                DebugLog.Log($"  SANs: {string.Join(",", CertInfo.Sans)}");
            }

            DebugLog.Log($"读取证书信息 fullPath = {fullPath}");
        }
    }
}
