/*
 * Drives a backup screen with two side menus: a settings entry and a list of backup categories,
 * each holding its own page view model. Picking a menu item goes through the object-typed command,
 * which looks up items by title, marks the matching ones active, swaps CurrentPage and flags
 * whether the settings view is shown. Reset, save and manual backup commands forward to whichever
 * page is current, and only when it has the matching type. Group-expansion flags are read from the
 * shared UI settings at construction and written back whenever they change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VelraNo.Services;
using VelraNo.ModelInterfaces;
using VelraNo.Models;

#nullable disable

namespace VelraNo.ViewModels
{
    public partial class BackupViewModel : ViewModelBase, IEditConfigViewModel
    {
        #region Menus & Data

        private string _serviceName;

        public string ServiceName
        {
            get => _serviceName;
            set
            {
                _serviceName = value;
                OnPropertyChanged(nameof(ServiceName));
            }
        }

        #endregion

        #region Service State

        /// <summary>
        /// Fixed capability flags for the shared edit toolbar: only reset and save are offered
        /// here.
        /// </summary>
        public bool CanDelete => false;
        public bool CanAdd => false;
        public bool CanStart => false;
        public bool CanStop => false;
        public bool CanRefresh => false;
        public bool CanReset => true;
        [ObservableProperty]
        public bool _canSave = true;

        #endregion

        #region State & Data

        // 持久化存储变量
        [ObservableProperty]
        bool isBackupGroupExpanded = true;

        [ObservableProperty]
        bool isCategoryGroupExpanded = true;

        [ObservableProperty]
        private ObservableCollection<SubNavItemModel> _backupSettingsMenus;

        [ObservableProperty]
        private ObservableCollection<SubNavItemModel> _categoryMenus;

        [ObservableProperty]
        private object _currentPage;

        /// <summary>
        /// True while the settings page is current and false while a category page is current, set
        /// in the string overload of MenuItemSelected.
        /// </summary>
        [ObservableProperty]
        private bool _isShowSettingView = true;

        #endregion

        #region Init

        public BackupViewModel()
        {
            // 加载配置并应用
            UISettingsService.Instance.LoadSync();
            var backupSettings = UISettingsService.Instance.Settings.Backup;
            
            IsBackupGroupExpanded = backupSettings.IsBackupGroupExpanded;
            IsCategoryGroupExpanded = backupSettings.IsCategoryGroupExpanded;

            BackupSettingsMenus = [
                new SubNavItemModel(GlobalWords.BackupSettings, GlobalWords.GlobalSettings, GlobalWords.GlobalSettings, new BackupSettingsViewModel(), false)
            ];

            CategoryMenus = [
                new SubNavItemModel(GlobalWords.Mysql, GlobalWords.DefaultCategory, GlobalWords.Default, new BackupCategoryViewModel(), false),
                new SubNavItemModel(GlobalWords.Postgresql, GlobalWords.PostgresqlCategory, GlobalWords.Default, new BackupCategoryViewModel(), false),
                new SubNavItemModel(GlobalWords.Redis, GlobalWords.RedisCategory, GlobalWords.Default, new BackupCategoryViewModel(), false),
                new SubNavItemModel(GlobalWords.Default, CategoryTypeFixed.sWebSite, GlobalWords.Default, new BackupCategoryViewModel(), false),
                new SubNavItemModel(GlobalWords.Default, CategoryTypeFixed.sExtraTools, GlobalWords.Default, new BackupCategoryViewModel(), false),
                new SubNavItemModel(GlobalWords.GetWord(WordKey.Config), GlobalWords.ConfigCategory, GlobalWords.Default, new BackupCategoryViewModel(), false)
            ];

            // Makes the settings page the initial CurrentPage, so the save and reset commands have
            // a target from the start.
            MenuItemSelected((object)BackupSettingsMenus.First());
        }

        #endregion

        #region Backup & Category

        [RelayCommand]
        private void MenuItemSelected(object title)
        {
            // Items that are not SubNavItemModel are ignored, so the selection stays as it was.
            if (title is SubNavItemModel selectedItem)
            {
                ServiceName = selectedItem.Title;
                MenuItemSelected(ServiceName);
            }
        }

        [RelayCommand]
        public void ConfigReseted()
        {
            if (CurrentPage is BackupSettingsViewModel view)
            {
                view.ConfigReseted();
            }
        }

        [RelayCommand]
        public void ConfigSaved()
        {
            if (CurrentPage is BackupSettingsViewModel view)
            {
                view.SaveConfig();
            }
        }

        [RelayCommand]
        private void ManualBackup()
        {
            if (CurrentPage is BackupCategoryViewModel view)
            {
                // 异步执行备份逻辑
                Task.Run(() =>
                {
                    view.ManualBackup(ServiceName);
                });
            }
        }

        public void InitPage()
        {
        }

        #endregion

        #region Menus

        private void MenuItemSelected(string title)
        {
            // Every item is checked against the title, not just the first match. Items in the
            // other menu are deactivated, so one title drives the whole selection.
            foreach (var menu in BackupSettingsMenus)
            {
                menu.IsActive = menu.Title == title;
                if (menu.IsActive)
                {
                    CurrentPage = menu.PageView;
                    IsShowSettingView = true;
                }
            }
            
            foreach (var menu in CategoryMenus)
            {
                // If several items share the title, all become active and the last one in
                // CategoryMenus becomes CurrentPage.
                menu.IsActive = menu.Title == title;
                if (menu.IsActive)
                {
                    CurrentPage = menu.PageView;
                    IsShowSettingView = false;
                    if (CurrentPage is BackupCategoryViewModel view)
                    {
                        // The default category page hides the backup-type option. Every other
                        // category shows it.
                        if (title == GlobalWords.DefaultCategory)
                        {
                            view.IsShowBackupType = false;
                        }
                        else
                        {
                            view.IsShowBackupType = true;
                        }
                        // The category items load in the background. The page switches before its
                        // data arrives.
                        Task.Run(() =>
                        {
                            view.GetCategoryItem(title);
                        });
                    }
                }
            }
        }

        #endregion

        #region Settings

        partial void OnIsBackupGroupExpandedChanged(bool value)
        {
            // Writes into the shared settings object first so that the background save below
            // persists the new value.
            UISettingsService.Instance.Settings.Backup.IsBackupGroupExpanded = value;
            Task.Run(async () => await UISettingsService.Instance.SaveAsync());
        }

        partial void OnIsCategoryGroupExpandedChanged(bool value)
        {
            UISettingsService.Instance.Settings.Backup.IsCategoryGroupExpanded = value;
            Task.Run(async () => await UISettingsService.Instance.SaveAsync());
        }

        #endregion
    }
}
