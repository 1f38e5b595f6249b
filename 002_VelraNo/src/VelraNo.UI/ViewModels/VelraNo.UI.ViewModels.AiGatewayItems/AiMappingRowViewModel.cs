/*
 * Wraps one AI model mapping as a list row, exposing its fields for display and sending toggle,
 * edit and delete actions to the owning sheet view model. Channel and scope labels come from that
 * owner, and the enabled flag is seeded from the model when the row is built.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace VelraNo.ViewModels.AiGatewayItems
{
    public partial class AiMappingRowViewModel : ObservableObject
    {
        
        private readonly AiGatewayModelMappingSheetViewModel _owner;
        
        public VelraNo.Models.AiModelMapping Model { get; }
        public AiMappingRowViewModel(VelraNo.Models.AiModelMapping model, AiGatewayModelMappingSheetViewModel owner)
        {
            Model = model;
            _owner = owner;
            _isEnabled = model.Enabled;
        }

        public string Id => Model.Id;

        public string SourceModelPattern => Model.SourceModelPattern;

        public string TargetDisplay => Model.ResolvedTargetModel ?? Model.TargetModel;

        /// <summary>
        /// True only when no resolved target exists and the raw target contains a '{';
        /// TargetDisplay then shows that raw target.
        /// </summary>
        public bool IsUnresolvedLatest => Model.ResolvedTargetModel == null && Model.TargetModel.Contains('{');

        public bool IsManaged => VelraNo.Models.AiGatewayMappingFormRules.RequiresManagedRowConfirmation(Model);

        public string BoundChannelDisplay => _owner.ChannelDisplay(Model.ChannelId);

        public string ScopeDisplay => _owner.ScopeLabel(Model);
        
        [ObservableProperty]
        private bool _isEnabled;
        
        [RelayCommand(CanExecute = nameof(CanToggle))]
        private async Task ToggleEnabled() => await _owner.ToggleEnabledAsync(this);
        /// <summary>
        /// The toggle command is disabled while the owner reports a toggle in progress for this
        /// row, so toggles cannot overlap.
        /// </summary>
        private bool CanToggle() => !_owner.IsToggleBusyFor(this);
        
        [RelayCommand]
        private Task Edit() => _owner.EditAsync(this);
        
        [RelayCommand]
        private Task Delete() => _owner.DeleteAsync(this);
    }
}
