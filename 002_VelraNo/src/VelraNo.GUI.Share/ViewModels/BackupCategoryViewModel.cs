/*
 * Lists the backup archives of one category and fills a checkbox list of items that can be backed
 * up for it. It also makes zip or database backups of the checked items, and restores or deletes a
 * chosen archive. GetCategoryItem stores the category in categroyName, and the commands and the
 * refresh at the end of ManualBackup read that field instead of taking a parameter, so
 * GetCategoryItem must run first. For MySQL and PostgreSQL, GetCategoryItem also builds the helper
 * kept in _mysqlHelper or _postgresHelper, which ManualBackup and RestoreBackup then call. Each
 * backup or restore ends with a translated success or failure message through
 * GlobalMessageService.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Compression;
using System.Text.Json;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using VelraNo.ViewModels.BackupItems;

namespace VelraNo.ViewModels
{
    public partial class BackupCategoryViewModel : ViewModelBase
    {
        /// <summary>
        /// Assigned only by GetCategoryItem, once a running MySQL config has been read and
        /// deserialized. Until then it is null, and RestoreBackup checks for that before using it.
        /// </summary>
        private MySqlBackupHelper _mysqlHelper;
        /// <summary>
        /// Assigned only by GetCategoryItem for PostgreSQL, under the same conditions as
        /// _mysqlHelper.
        /// </summary>
        private PostgreSqlBackupHelper _postgresHelper;

        /// <summary>
        /// Resolved again on every call rather than cached, so each lookup uses whatever base
        /// directory the resolver returns at that moment.
        /// </summary>
        private static string GetGuiBackupBase()
        {
            return Utils.BackupPathResolver.ResolveBackupBaseDir();
        }

        [ObservableProperty]
        private bool isShowBackupType = true;

        [ObservableProperty]
        private ObservableCollection<CategoryItemInfo> categoryItemList = [];

        [ObservableProperty]
        private ObservableCollection<BackupListInfo> backupList = [];

        [ObservableProperty]
        private bool hasRunningDb = false;

        [ObservableProperty]
        private bool isCheckedAll = false;

        [ObservableProperty]
        private float tableHeight = 200f;

        /// <summary>
        /// The category last passed to GetCategoryItem. OpenBackupFolder, RestoreBackup,
        /// RestoreExpressaFile and DeleteBackup all work on this category.
        /// </summary>
        private string categroyName = DataFixed.Empty;

        /// <summary>
        /// Rebuilds BackupList from the files in the category's backup folder. If the folder does
        /// not exist, both lists are left empty.
        /// </summary>
        public void LoadCurrentBackup(string categoryName)
        {
            // Clearing first empties any view still bound to the old instance. Assigning a new
            // instance then raises the property change, so GetCategoryItem fills a fresh
            // CategoryItemList.
            CategoryItemList.Clear();
            CategoryItemList = [];
            BackupList.Clear();
            BackupList = [];

            var folderPath = BackupPathResolver.ResolveCategoryDir(GetGuiBackupBase(), categoryName);
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            var files = BackupPathResolver.EnumerateBackupFiles(folderPath);
            var mlst = new ObservableCollection<BackupListInfo>();
            foreach (var file in files)
            {
                var finfo = new FileInfo(file);
                string itemName = DataFixed.Empty;

                // The note shown for each archive is found differently per category. For Redis,
                // and for any other category, it stays empty unless the database rule below
                // matches.
                if (categoryName == CategoryTypeFixed.sConfig)
                {
                    itemName = BackupPathResolver.ParseItemNameFromFileName(finfo.Name);
                }
                else if (categoryName == CategoryTypeFixed.sWebSite || categoryName == CategoryTypeFixed.sExtraTools)
                {
                    itemName = BackupPathResolver.ResolveItemName(file);
                }
                else if (categoryName == CategoryTypeFixed.sMySql || categoryName == CategoryTypeFixed.sPostgreSql || categoryName == CategoryTypeFixed.sRedis)
                {
                    // A database archive gets a note only when its name has exactly four
                    // underscore-separated parts, and the note is the last part including its
                    // extension. For example, "a_b_c_shop.sql" gives "shop.sql", while
                    // "a_b_shop.sql" gives no note.
                    if (finfo.Name.Split('_').Count() == 4)
                    {
                        itemName = finfo.Name.Split('_')[3];
                    }
                }
                // Bytes are shown as KB, or as MB from 1024 KB up, with invariant formatting so
                // the decimal separator is always a dot. For example, 512 bytes shows "0.5 KB" and
                // 2,097,152 bytes shows "2 MB".
                float length = finfo.Length / 1024f;
                string fileSize = $"{length.ToString(CultureInfo.InvariantCulture.NumberFormat)} KB";
                if (length >= 1024)
                {
                    fileSize = $"{(length / 1024f).ToString(CultureInfo.InvariantCulture.NumberFormat)} MB";
                }
                // Any "__" in the resolved item name is removed before it is shown as the note.
                mlst.Add(new BackupListInfo
                {
                    FileName = finfo.Name,
                    Date = finfo.CreationTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    Size = fileSize,
                    Note = itemName.Replace("__", DataFixed.Empty),
                    FolderPath = folderPath,
                    FilePath = finfo.FullName,
                });
            }

            // The list is posted to the UI thread and not awaited, so BackupList can still hold
            // the empty collection when this method returns.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                BackupList = mlst;
            });
        }

        /// <summary>
        /// Records the category, reloads its archive list and resets the table height to 200. It
        /// then fills CategoryItemList with the items that can be backed up. Config gets a taller
        /// table and no items, and Redis gets no items.
        /// </summary>
        public void GetCategoryItem(string categoryName)
        {
            categroyName = categoryName;
            LoadCurrentBackup(categoryName);
            TableHeight = 200;

            if (categoryName == CategoryTypeFixed.sConfig)
            {
                TableHeight = 520;
            }
            else if (categoryName == CategoryTypeFixed.sWebSite)
            {
                // Each website keeps its id and its public root folder, which ManualBackup zips.
                var websites = DatabaseHelper.GetAllWebsites();
                foreach (var website in websites)
                {
                    CategoryItemList.Add(
                        new CategoryItemInfo()
                        {
                            ItemName = website.Name,
                            IsChecked = false,
                            Id = website.Id,
                            FolderPath = website.PublicRootPath,
                        }
                    );
                }
            }
            else if (categoryName == CategoryTypeFixed.sExtraTools)
            {
                // Every subfolder of the static site folder becomes one item. GetDirectories
                // throws if that folder is missing.
                var packageFoldPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.ExpressaFolderName, AppConstants.ExpressaSitePathName, AppConstants.ExpressaStaticSitePathName });
                var dir = new DirectoryInfo(packageFoldPath);
                foreach (var folder in dir.GetDirectories())
                {
                    CategoryItemList.Add(
                        new CategoryItemInfo()
                        {
                            ItemName = folder.Name,
                            IsChecked = false,
                        }
                    );
                }
            }
            else if (categoryName == CategoryTypeFixed.sMySql)
            {
                //获取正在运行的服务
                var dbType = categoryName.ToLower();
                // HasRunningDb is set before the early returns below. So it can be true while the
                // list stays empty, when the config is empty, cannot be deserialized, or no
                // database names come back.
                var (isRunning, config) = MySqlBackupHelper.GetRunningDb(dbType);
                HasRunningDb = isRunning;
                if (!isRunning)
                {
                    return;
                }
                if (string.IsNullOrEmpty(config))
                {
                    return;
                }
                // A malformed config string makes Deserialize throw, and that exception is not
                // caught here.
                var mysqlConfig = JsonSerializer.Deserialize<MySQLConfigModel>(config);
                if (mysqlConfig == null)
                {
                    return;
                }
                _mysqlHelper = new MySqlBackupHelper(mysqlConfig, dbType);
                var dbList = _mysqlHelper.GetAllDatabase();
                if (dbList == null)
                {
                    return;
                }
                foreach (var item in dbList)
                {
                    // 获取所有数据库
                    if (item == DataFixed.information_schema || item == DataFixed.performance_schema)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(item))
                    {
                        CategoryItemList.Add(new CategoryItemInfo()
                        {
                            ItemName = item,
                            IsChecked = false,
                        });
                    }
                }
            }
            else if (categoryName == CategoryTypeFixed.sPostgreSql)
            {
                //获取正在运行的服务
                var name = categoryName.ToLower();
                // This helper returns only the config string, so null means not running. An empty
                // string counts as running but still returns below with no items.
                var config = PostgreSqlBackupHelper.GetRunningDb(name);
                var isRunning = config != null;
                HasRunningDb = isRunning;
                if (!isRunning)
                {
                    return;
                }
                if (string.IsNullOrEmpty(config))
                {
                    return;
                }
                var configObj = JsonSerializer.Deserialize<PostgreSQLConfigModel>(config);
                if (configObj == null)
                {
                    return;
                }
                _postgresHelper = new PostgreSqlBackupHelper(configObj, name);
                var dbList = _postgresHelper.GetAllDatabase();
                if (dbList == null)
                {
                    return;
                }
                foreach (var item in dbList)
                {
                    // 获取所有数据库
                    if (item == DataFixed.information_schema || item == DataFixed.performance_schema)
                    {
                        continue;
                    }
                    if (!string.IsNullOrEmpty(item))
                    {
                        CategoryItemList.Add(new CategoryItemInfo()
                        {
                            ItemName = item,
                            IsChecked = false,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Backs up the checked items of the given category, or the whole configuration for config.
        /// It reports the result and then reloads both lists. Exceptions in the config and database
        /// branches are not caught here.
        /// </summary>
        public void ManualBackup(string categoryName)
        {
            var hasBackup = false;
            var backupBase = GetGuiBackupBase();

            if (categoryName == CategoryTypeFixed.sConfig)
            {
                var folderPath = BackupPathResolver.ResolveCategoryDir(backupBase, categoryName);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // The config backup covers two folders: the config root folder, and the app's
                // config folder copied into a temporary folder.
                var ConfigFolderPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.ConfigRootFolderName });
                var AppFolderPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.AppFolderName, AppConstants.ConfigFolderName });
                var AppTempFolderPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.AppFolderName, AppConstants.configPathName });

                // The app's config is copied first, and the zip is built from this copy rather
                // than from the live folder. The copy is deleted after zipping.
                FolderHelper.CopyFolder(AppFolderPath, AppTempFolderPath, true, true);

                // One tick value is shared so both archives from the same run carry the same
                // suffix.
                var currentTicks = DateTime.Now.Ticks;
                string configZipFileName = Path.Combine(folderPath, $"{AppConstants.ConfigRootFolderName}{DataFixed.MkStr}{currentTicks}{AppConstants.zip}");
                string appZipFileName = Path.Combine(folderPath, $"{AppConstants.ConfigFolderName}{DataFixed.MkStr}{currentTicks}{AppConstants.zip}");
                // CreateFromDirectory throws if the target zip already exists or the source folder
                // is missing.
                ZipFile.CreateFromDirectory(ConfigFolderPath, configZipFileName);
                ZipFile.CreateFromDirectory(AppTempFolderPath, appZipFileName);

                //删除临时备份文件夹
                if (Directory.Exists(AppTempFolderPath))
                {
                    Directory.Delete(AppTempFolderPath, true);
                }

                hasBackup = true;
            }
            else if (categoryName == CategoryTypeFixed.sWebSite || categoryName == CategoryTypeFixed.sExtraTools)
            {
                var folderPath = BackupPathResolver.ResolveCategoryDir(backupBase, categoryName);
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
                // Each checked item is zipped separately. A failure is logged and the loop moves
                // on, so hasBackup is true if at least one archive was written.
                foreach (var item in CategoryItemList)
                {
                    if (!item.IsChecked)
                    {
                        continue;
                    }
                    try
                    {
                        var sourcePath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.ExpressaFolderName, AppConstants.ExpressaSitePathName, AppConstants.ExpressaStaticSitePathName, item.ItemName });
                        // A website is zipped from its stored public root path, not from the
                        // static site path built above.
                        if (categoryName == CategoryTypeFixed.sWebSite)
                        {
                            sourcePath = item.FolderPath;
                        }
                        // Only the file name uses the sanitized name. The sidecar written next to
                        // the archive records the category and the raw item name, and
                        // RestoreExpressaFile later resolves the item name from the archive path.
                        var safeName = BackupPathResolver.SanitizeFileNameComponent(item.ItemName);
                        var zipPath = Path.Combine(folderPath, $"{safeName}{DataFixed.MkStr}{DateTime.Now.Ticks}{AppConstants.zip}");
                        ZipFile.CreateFromDirectory(sourcePath, zipPath);
                        BackupPathResolver.WriteSidecar(zipPath, categoryName, item.ItemName);
                        hasBackup = true;
                    }
                    catch (Exception ex)
                    {
                        DebugLog.Log($"备份{categoryName}【{item.ItemName}】失败：{ex.Message}");
                    }
                }
            }
            else if (categoryName == CategoryTypeFixed.sMySql)
            {
                // Only the names of checked items are passed, and the helper's boolean becomes the
                // reported result.
                hasBackup = _mysqlHelper.BackupByDatabaseName(CategoryItemList.Where(x => x.IsChecked).Select(x => x.ItemName).ToList());
            }
            else if (categoryName == CategoryTypeFixed.sPostgreSql)
            {
                hasBackup = _postgresHelper.BackupByDatabaseName(CategoryItemList.Where(x => x.IsChecked).Select(x => x.ItemName).ToList());
            }

            //备份结果
            if (hasBackup)
            {
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(TranslationKeys.backupSuccess));
            }
            else
            {
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(TranslationKeys.backupFailed));
            }

            // Refreshes with the stored category rather than the parameter, which reloads the
            // archive list and rebuilds the item list and database helper.
            GetCategoryItem(categroyName);
        }

        /// <summary>
        /// Opens the stored category's backup folder, not the folder of the passed entry. It does
        /// nothing if the folder does not exist yet.
        /// </summary>
        [RelayCommand]
        private void OpenBackupFolder(BackupListInfo info)
        {
            var folderPath = BackupPathResolver.ResolveCategoryDir(GetGuiBackupBase(), categroyName);
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            ProcessManager.OpenFolder(folderPath);
        }

        /// <summary>
        /// Restores one archive according to the stored category. Any exception is logged and
        /// reported as a failed restore, and extraction overwrites existing files.
        /// </summary>
        [RelayCommand]
        private void RestoreBackup(BackupListInfo info)
        {
            var restored = false;
            try
            {
                if (categroyName == CategoryTypeFixed.sConfig)
                {
                    var configRootPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.ConfigRootFolderName });
                    var appConfigPath = PathConvertor.GetFullPath(new string[] { AppSettings.basePath, AppConstants.AppFolderName, AppConstants.ConfigFolderName });
                    // Config archives are routed by file name prefix: one prefix goes to the
                    // config root, the other to the app's config folder. Any other name is logged
                    // and counts as a failure.
                    if (info.FileName.StartsWith(CategoryTypeFixed.aPrefix))
                    {
                        ZipFile.ExtractToDirectory(info.FilePath, configRootPath, true);
                        restored = true;
                    }
                    else if (info.FileName.StartsWith(CategoryTypeFixed.dPrefix))
                    {
                        ZipFile.ExtractToDirectory(info.FilePath, appConfigPath, true);
                        restored = true;
                    }
                    else
                    {
                        DebugLog.Log("BackupCategoryViewModel.RestoreBackup() 文件名无法识别归属分类：" + info.FileName);
                    }
                }
                else if (categroyName == CategoryTypeFixed.sWebSite || categroyName == CategoryTypeFixed.sExtraTools)
                {
                    restored = RestoreExpressaFile(info);
                }
                else if (categroyName == CategoryTypeFixed.sMySql)
                {
                    if (_mysqlHelper == null)
                    {
                        DebugLog.Log("BackupCategoryViewModel.RestoreBackup() _mysqlHelper为空 " + categroyName + " 请确认数据库是否运行。");
                    }
                    else
                    {
                        // The out detail is discarded, so only the boolean decides the message.
                        restored = _mysqlHelper.RestoreMultipleDatabases(info.FilePath, out _);
                    }
                }
                else if (categroyName == CategoryTypeFixed.sPostgreSql)
                {
                    if (_postgresHelper == null)
                    {
                        DebugLog.Log("BackupCategoryViewModel.RestoreBackup() _postgresHelper为空 请确认redis数据库是否运行。");
                    }
                    else
                    {
                        restored = _postgresHelper.RestoreMultipleDatabases(info.FilePath, out _);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log("BackupCategoryViewModel.RestoreBackup() error" + categroyName + " Exception:" + ex.Message);
                restored = false;
            }

            if (restored)
            {
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(TranslationKeys.restoreSuccess));
            }
            else
            {
                GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText(TranslationKeys.restoreFailed));
            }
        }

        /// <summary>
        /// Extracts a website or extra-tool archive back into its target folder. The archive path
        /// is rebuilt from the current category folder and the entry's file name. Each failed check
        /// logs and returns false.
        /// </summary>
        private bool RestoreExpressaFile(BackupListInfo info)
        {
            var filePath = Path.Combine(BackupPathResolver.ResolveCategoryDir(GetGuiBackupBase(), categroyName), info.FileName);
            if (!File.Exists(filePath))
            {
                DebugLog.Log(TranslationKeys.restore_file_notfind + filePath);
                return false;
            }
            // An empty item name stops the restore, because it decides the target folder.
            var itemName = BackupPathResolver.ResolveItemName(filePath);
            if (string.IsNullOrEmpty(itemName))
            {
                DebugLog.Log($"{TranslationKeys.restore_file_error_empty_item}{info.FileName}");
                return false;
            }
            string unPackageFolderPath;
            if (categroyName == CategoryTypeFixed.sWebSite)
            {
                // The target is the first website whose name matches exactly. If no website has
                // that name now, nothing is extracted.
                var websiteInfo = DatabaseHelper.GetAllWebsites().Where(x => x.Name == itemName).FirstOrDefault();
                if (websiteInfo == null)
                {
                    DebugLog.Log($"{TranslationKeys.restore_file_error_empty_findWebsite}{itemName}");
                    return false;
                }
                unPackageFolderPath = websiteInfo.PublicRootPath;
            }
            else
            {
                // The target for an extra tool is the static site folder plus the sanitized item
                // name.
                var safeName = BackupPathResolver.SanitizeFileNameComponent(itemName);
                if (string.IsNullOrEmpty(safeName))
                {
                    DebugLog.Log($"{TranslationKeys.restore_file_error_empty_item}{itemName}");
                    return false;
                }
                unPackageFolderPath = PathConvertor.GetFullPath(new string[]
                {
                    AppSettings.basePath,
                    AppConstants.ExpressaFolderName,
                    AppConstants.ExpressaSitePathName,
                    AppConstants.ExpressaStaticSitePathName,
                    safeName
                });
            }
            if (string.IsNullOrEmpty(unPackageFolderPath))
            {
                DebugLog.Log($"{TranslationKeys.restore_file_error_empty_packageFolderPath}{itemName}");
                return false;
            }
            // The target folder is created if missing, so a deleted site folder can be restored.
            if (!Directory.Exists(unPackageFolderPath))
            {
                Directory.CreateDirectory(unPackageFolderPath);
            }
            ZipFile.ExtractToDirectory(filePath, unPackageFolderPath, true);
            return true;
        }

        /// <summary>
        /// Deletes the archive and its sidecar, then removes the entry from the list in place
        /// without reloading. If the file is already gone, nothing is deleted and the entry stays
        /// in the list.
        /// </summary>
        [RelayCommand]
        private void DeleteBackup(BackupListInfo info)
        {
            var filePath = Path.Combine(BackupPathResolver.ResolveCategoryDir(GetGuiBackupBase(), categroyName), info.FileName);
            if (!File.Exists(filePath))
            {
                return;
            }
            File.Delete(filePath);
            BackupPathResolver.DeleteSidecar(filePath);

            BackupList.Remove(info);
        }

        /// <summary>
        /// Toggling select-all sets every item currently in the list. Items added later, and later
        /// changes to a single item, leave IsCheckedAll as it is.
        /// </summary>
        partial void OnIsCheckedAllChanged(bool value)
        {
            //全选状态改变
            if (value)
            {
                foreach (var item in CategoryItemList)
                {
                    item.IsChecked = true;
                }
            }
            else
            {
                foreach (var item in CategoryItemList)
                {
                    item.IsChecked = false;
                }
            }
        }
    }
}
