/*
 * Installs a package version by fetching its download details, downloading the archive, checking
 * its hash when one is listed, extracting it and generating its configuration. Each phase is
 * announced through the progress callback before it starts. The archive path arrives through a
 * downloader event raised during the download, so the later steps depend on that event having
 * fired. Every failure comes back as a PackageInstallResult instead of an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.PackageManager;
using VelraNo.Utils;

namespace VelraNo.Services
{
    public static class PackageInstallService
    {
        public static async Task<PackageInstallResult> InstallAsync(
            string name, string majorVersion, IProgress<PackageProgress> progress)
        {
            // A null detail means the package is unknown and gives NotFound; details without a URL
            // or file name give a Fail with a message instead.
            var detail = await PackageCatalogService.EnsureDownloadInfoAsync(name, majorVersion);
            if (detail == null)
            {
                return PackageInstallResult.NotFound;
            }
            if (string.IsNullOrEmpty(detail.DownloadUrl) || string.IsNullOrEmpty(detail.FileName))
            {
                return PackageInstallResult.Fail(
                    $"无法获取 {name} {majorVersion} 的安装包信息：请先刷新目录(manifest.json 缺失或网络不可用)");
            }

            // The downloader and the installer share this handler, so both report extraction in
            // the Extract phase. Events of any other argument type are ignored. The percentage is
            // truncated, so 42.7 becomes 42.
            void OnExtractionProgress(object sender, EventArgs e)
            {
                if (e is ExtractionProgressEventArgs extraction)
                {
                    progress.Report(new PackageProgress
                    {
                        Phase = PackageInstallPhase.Extract,
                        Percent = (int)extraction.ProgressPercentage,
                    });
                }
            }

            try
            {
                var installer = new PackageInstaller(name, majorVersion, null);

                // This is set by the InstallProcessing handler while the download runs. If that
                // event never fires, it stays null and the check further down catches it.
                string zipFilePath = null;
                var downloader = new DownloadClient(
                    detail.DownloadUrl, detail.FileName, 10,
                    PathHelper.VelraNoCachePath(), OnExtractionProgress, null);
                // Speed is reported in KB/s, so 204800 bytes per second shows as "200 KB/s".
                downloader.DownloadProgressChanged += (_, e) =>
                    progress.Report(new PackageProgress
                    {
                        Phase = PackageInstallPhase.Download,
                        Percent = (int)e.ProgressPercentage,
                        Message = $"{e.DownloadSpeed / 1024:0} KB/s",
                    });
                downloader.InstallProcessing += (_, d) => zipFilePath = d.zipFilePath;

                progress.Report(new PackageProgress
                {
                    Phase = PackageInstallPhase.Download,
                    Percent = 0,
                });
                // The download runs inside Task.Run, and awaiting it keeps verification and
                // extraction from starting before it returns.
                await Task.Run(() => downloader.StartDownload());

                progress.Report(new PackageProgress { Phase = PackageInstallPhase.Verify });
                // Verification runs only when the catalog lists a hash. A mismatch returns before
                // anything is extracted.
                if (!string.IsNullOrEmpty(detail.DownloadHash) &&
                    !await downloader.VerifyFileHashAsync(detail.DownloadHash))
                {
                    return PackageInstallResult.Fail("安装包校验失败(文件已损坏或不完整)");
                }

                if (string.IsNullOrEmpty(zipFilePath))
                {
                    return PackageInstallResult.Fail("下载未产生安装包文件");
                }

                progress.Report(new PackageProgress
                {
                    Phase = PackageInstallPhase.Extract,
                    Percent = 0,
                });
                // No cancellation token is passed, so extraction cannot be cancelled from here.
                await installer.InstallPackage(zipFilePath, OnExtractionProgress, default(CancellationToken));

                progress.Report(new PackageProgress { Phase = PackageInstallPhase.Configure });
                await ConfHelper.GenerateConfForService(name, majorVersion, detail.Version, false);

                progress.Report(new PackageProgress
                {
                    Phase = PackageInstallPhase.Finalize,
                    Percent = 100,
                });
                return PackageInstallResult.Ok;
            }
            catch (Exception ex)
            {
                // Any exception thrown while downloading, extracting or configuring becomes a Fail
                // whose detail is the exception message.
                return PackageInstallResult.Fail(ex.Message);
            }
        }
    }
}
