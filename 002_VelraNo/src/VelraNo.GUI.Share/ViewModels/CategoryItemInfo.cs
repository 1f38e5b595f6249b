/*
 * Holds one selectable row of the backup item list. The name and check state are observable, while
 * the optional id and folder path are plain properties that raise no change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.ViewModels
{
    public partial class CategoryItemInfo : ViewModelBase
    {
        [ObservableProperty]
        private string itemName;
        private string folderPath = string.Empty;
        [ObservableProperty]
        private bool isChecked;
        private long? id;

        public long? Id
        {
            get => id;
            set => id = value;
        }

        public string FolderPath
        {
            get => folderPath;
            set => folderPath = value;
        }
    }
}
