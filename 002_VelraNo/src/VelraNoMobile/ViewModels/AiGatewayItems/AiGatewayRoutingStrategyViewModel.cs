/*
 * Drives an AI gateway routing screen. It loads routing settings, strategy rows and channels, and
 * lets the user pick a load-balance strategy. It creates, edits and deletes model mappings and
 * routing rules, bulk-creates mappings from templates, previews which mapping a request would
 * match, and fetches recent match events for an expanded row. Each server call goes through an
 * internal Func property that falls back to a static AiGatewayAdminClient method when null; the
 * default create, update, preview and load-balance calls also pass a lease from
 * AiGatewayWriteGate.CaptureLease. Generated change hooks re-raise notifications for derived
 * flags, rebuild the template preview or discard a stale preview result. Saves, deletes and
 * template applies end by awaiting RefreshAsync, which loads channels before rows so rows can show
 * channel names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNo.Dialog;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.Services;
using VelraNo.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using L = cla.dpg;

namespace VelraNo.ViewModels.AiGatewayItems;

public partial class AiGatewayRoutingStrategyViewModel : ViewModelBase
{
	/// <summary>
	/// Optional replacements for the gateway calls. Each command reads its property at call time
	/// and uses the AiGatewayAdminClient default when it is null, so assigning one before a command
	/// runs redirects only that call path.
	/// </summary>
	internal Func<Task<AiRoutingStrategiesResponse>> GetRoutingStrategies { get; set; }

	internal Func<string, Task<AiRoutingSettings>> UpdateRoutingSettings { get; set; }

	internal Func<string, Task<AiModelMapping>> GetModelMapping { get; set; }

	internal Func<ModelMappingPreviewRequest, Task<AiModelMappingPreviewResponse>> PreviewModelMapping { get; set; }

	internal Func<CreateModelMappingRequest, Task<AiModelMapping>> CreateModelMapping { get; set; }

	internal Func<string, UpdateModelMappingRequest, Task<AiModelMapping>> UpdateModelMapping { get; set; }

	internal Func<string, Task> DeleteModelMapping { get; set; }

	internal Func<Task<List<AiChannel>>> GetChannels { get; set; }

	internal Func<RoutingRuleRequest, Task<AiRoutingRule>> CreateRoutingRule { get; set; }

	internal Func<string, RoutingRuleRequest, Task<AiRoutingRule>> UpdateRoutingRule { get; set; }

	internal Func<string, Task> DeleteRoutingRule { get; set; }

	/// <summary>
	/// Receives the row's kind and id; the default implementation passes 20 as the third argument
	/// to the client.
	/// </summary>
	internal Func<string, string, Task<List<AiStrategyMatchEvent>>> GetStrategyEvents { get; set; }

	internal Func<Task<List<TokenInfo>>> GetKeys { get; set; }

	/// <summary>
	/// Used only by DeleteRuleAsync to ask for confirmation before a rule is removed.
	/// </summary>
	private readonly DialogService _dialogService = new DialogService();

	private readonly ObservableCollection<AiGatewayRoutingOption> _channelOptions = new ObservableCollection<AiGatewayRoutingOption>();

	private readonly ObservableCollection<AiGatewayRoutingStrategyItem> _rows = new ObservableCollection<AiGatewayRoutingStrategyItem>();

	private readonly ObservableCollection<AiGatewayRoutingOption> _tokenOptions = new ObservableCollection<AiGatewayRoutingOption>();

	private readonly ObservableCollection<TemplatePreviewRow> _templatePreviewMappings = new ObservableCollection<TemplatePreviewRow>();

	/// <summary>
	/// Raw channel list kept beside ChannelOptions for name lookup, conflict hints and the tier
	/// preview; LoadChannelsAsync replaces it only after a fetch succeeds.
	/// </summary>
	private readonly List<AiChannel> _channels = new List<AiChannel>();

	/// <summary>
	/// Last settings received from the server; its change hook re-raises two further notifications
	/// so text derived from it refreshes.
	/// </summary>
	[ObservableProperty]
	private AiRoutingSettings _settings;

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedLoadBalanceStrategy;

	[ObservableProperty]
	private bool _isLoading;

	[ObservableProperty]
	private bool _isUpdatingLoadBalance;

	[ObservableProperty]
	private string _errorMessage;

	[ObservableProperty]
	private bool _isMappingEditorOpen;

	[ObservableProperty]
	private string _mappingName = string.Empty;

	[ObservableProperty]
	private bool _mappingEnabled = true;

	[ObservableProperty]
	private bool _isEditingMapping;

	[ObservableProperty]
	private string _editingMappingId;

	[ObservableProperty]
	private string _mappingTokenId = string.Empty;

	[ObservableProperty]
	private string _mappingClientKind = string.Empty;

	[ObservableProperty]
	private string _mappingSourceProtocol = L.aBA();

	[ObservableProperty]
	private string _mappingSourceModelPattern = string.Empty;

	[ObservableProperty]
	private string _mappingTargetProtocol = L.aBA();

	[ObservableProperty]
	private string _mappingTargetModel = string.Empty;

	/// <summary>
	/// Held as decimal for numeric input and truncated to int by decimal.ToInt32 when a request is
	/// built.
	/// </summary>
	[ObservableProperty]
	private decimal _mappingPriority;

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedMappingScopeType;

	[ObservableProperty]
	private bool _isRuleEditorOpen;

	[ObservableProperty]
	private bool _isEditingRule;

	[ObservableProperty]
	private string _editingRuleId;

	[ObservableProperty]
	private string _ruleName = string.Empty;

	[ObservableProperty]
	private bool _ruleEnabled = true;

	[ObservableProperty]
	private decimal _rulePriority;

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedRuleSourceChannel;

	/// <summary>
	/// The condition type is stored as its option value string; SelectedRuleConditionType is a view
	/// over this field.
	/// </summary>
	[ObservableProperty]
	private string _ruleConditionType = L.Bzb();

	/// <summary>
	/// Kept as text and parsed with the invariant culture, so "0.5" is accepted and "0,5" is
	/// rejected.
	/// </summary>
	[ObservableProperty]
	private string _ruleCostThresholdUsd = string.Empty;

	[ObservableProperty]
	private string _ruleActionType = L.BzC();

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedRuleTargetChannel;

	[ObservableProperty]
	private string _ruleTargetModel = string.Empty;

	[ObservableProperty]
	private bool _isTemplateEditorOpen;

	[ObservableProperty]
	private ModelMappingTemplateOption _selectedTemplate;

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedTemplateScope;

	[ObservableProperty]
	private string _selectedTemplateClientKind;

	[ObservableProperty]
	private AiGatewayRoutingOption _selectedTemplateToken;

	[ObservableProperty]
	private bool _isApplyingTemplate;

	[ObservableProperty]
	private string _templateErrorMessage;

	[ObservableProperty]
	private string _templateSuccessMessage;

	[ObservableProperty]
	private string _previewTokenId = string.Empty;

	[ObservableProperty]
	private string _previewClientKind = string.Empty;

	[ObservableProperty]
	private string _previewSourceProtocol = L.aBA();

	[ObservableProperty]
	private string _previewSourceModel = string.Empty;

	[ObservableProperty]
	private bool _isPreviewing;

	[ObservableProperty]
	private AiModelMapping _previewMapping;

	[ObservableProperty]
	private bool _hasPreviewResult;

	[ObservableProperty]
	private string _previewErrorMessage;

	public AiGatewayRoutingStrategyViewModel()
	{
		// Property initializers have already filled the option collections, so First() cannot fail
		// here; each assignment also fires its generated change hook.
		SelectedLoadBalanceStrategy = LoadBalanceStrategies.First();
		SelectedMappingScopeType = MappingScopeTypes.First();
		// A separate collection seeded with the same four scope options, so the template picker
		// and the mapping editor hold independent selections.
		TemplateScopeTypes = new ObservableCollection<AiGatewayRoutingOption>(MappingScopeTypes);
		// Fires OnSelectedTemplateChanged, which sets the template's default client kind and
		// builds the preview rows.
		SelectedTemplate = Templates.FirstOrDefault();
		SelectedTemplateScope = TemplateScopeTypes.First();
	}

	/// <summary>
	/// Value/label pairs whose values are compared with Settings.LoadBalanceStrategy; the first
	/// entry is the default and the fallback when the server value matches none.
	/// </summary>
	public ObservableCollection<AiGatewayRoutingOption> LoadBalanceStrategies { get; } = new ObservableCollection<AiGatewayRoutingOption>
	{
		new AiGatewayRoutingOption(L.Bza(), LanguageManager.GetTranslatedText(L.CEQ())),
		new AiGatewayRoutingOption(L.aHq(), LanguageManager.GetTranslatedText(L.CEq())),
		new AiGatewayRoutingOption(L.CER(), LanguageManager.GetTranslatedText(L.CEr()))
	};

	/// <summary>
	/// Per the Needs properties below, the first scope needs neither token nor client, the second
	/// needs a client, the third a token, and the fourth both.
	/// </summary>
	public ObservableCollection<AiGatewayRoutingOption> MappingScopeTypes { get; } = new ObservableCollection<AiGatewayRoutingOption>
	{
		new AiGatewayRoutingOption(L.BzB(), LanguageManager.GetTranslatedText(L.CES())),
		new AiGatewayRoutingOption(L.axq(), LanguageManager.GetTranslatedText(L.CEs())),
		new AiGatewayRoutingOption(L.aKW(), LanguageManager.GetTranslatedText(L.CET())),
		new AiGatewayRoutingOption(L.CEt(), LanguageManager.GetTranslatedText(L.CEU()))
	};

	public ObservableCollection<string> MappingSourceProtocols { get; } = new ObservableCollection<string>
	{
		L.aBA(),
		L.aaz(),
		L.aAK()
	};

	/// <summary>
	/// Holds a single protocol; OpenAddMapping and OpenEditMappingAsync always reset the target
	/// protocol to it.
	/// </summary>
	public ObservableCollection<string> MappingTargetProtocols { get; } = new ObservableCollection<string> { L.aBA() };

	public ObservableCollection<AiGatewayRoutingOption> RuleConditionTypes { get; } = new ObservableCollection<AiGatewayRoutingOption>
	{
		new AiGatewayRoutingOption(L.Bzb(), LanguageManager.GetTranslatedText(L.CEu())),
		new AiGatewayRoutingOption(L.CEV(), LanguageManager.GetTranslatedText(L.CEv()))
	};

	public ObservableCollection<AiGatewayRoutingOption> RuleActionTypes { get; } = new ObservableCollection<AiGatewayRoutingOption>
	{
		new AiGatewayRoutingOption(L.BzC(), LanguageManager.GetTranslatedText(L.CEW())),
		new AiGatewayRoutingOption(L.CEw(), LanguageManager.GetTranslatedText(L.CEX()))
	};

	public ObservableCollection<AiGatewayRoutingOption> ChannelOptions => _channelOptions;

	public ObservableCollection<AiGatewayRoutingStrategyItem> Rows => _rows;

	/// <summary>
	/// Built once from AiGatewayMappingTemplates.All when the view model is created.
	/// </summary>
	public ObservableCollection<ModelMappingTemplateOption> Templates { get; } = new ObservableCollection<ModelMappingTemplateOption>(from template in AiGatewayMappingTemplates.All
		select new ModelMappingTemplateOption(template));

	public ObservableCollection<AiGatewayRoutingOption> TemplateScopeTypes { get; }

	public ObservableCollection<string> ClientKindOptions { get; } = new ObservableCollection<string>
	{
		L.Wn(),
		L.aBG(),
		L.aAl(),
		L.aAM(),
		L.aAm(),
		L.aIP(),
		L.aGP(),
		L.aIH()
	};

	public ObservableCollection<AiGatewayRoutingOption> TokenOptions => _tokenOptions;

	public ObservableCollection<TemplatePreviewRow> TemplatePreviewMappings => _templatePreviewMappings;

	/// <summary>
	/// The getter returns null when the stored value matches no option; the setter ignores null so
	/// a cleared picker selection does not wipe the stored type.
	/// </summary>
	public AiGatewayRoutingOption SelectedRuleConditionType
	{
		get
		{
			return RuleConditionTypes.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == RuleConditionType);
		}
		set
		{
			if (value != null)
			{
				RuleConditionType = value.Value;
			}
		}
	}

	public AiGatewayRoutingOption SelectedRuleActionType
	{
		get
		{
			return RuleActionTypes.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == RuleActionType);
		}
		set
		{
			if (value != null)
			{
				RuleActionType = value.Value;
			}
		}
	}

	public bool HasRows => Rows.Count > 0;

	/// <summary>
	/// Stays false while loading, so the empty state is not shown during a refresh that briefly
	/// clears Rows.
	/// </summary>
	public bool HasNoRows => !IsLoading && Rows.Count == 0;

	/// <summary>
	/// True only for the third and fourth scope options; MappingNeedsClient, TemplateNeedsToken and
	/// TemplateNeedsClient apply the same test to their own scope and option pair.
	/// </summary>
	public bool MappingNeedsToken
	{
		get
		{
			string scopeType = SelectedMappingScopeType?.Value;
			if (!(scopeType == L.aKW()) && !(scopeType == L.CEt()))
			{
				return false;
			}
			return true;
		}
	}

	public bool MappingNeedsClient
	{
		get
		{
			string scopeType = SelectedMappingScopeType?.Value;
			if (!(scopeType == L.axq()) && !(scopeType == L.CEt()))
			{
				return false;
			}
			return true;
		}
	}

	public bool TemplateNeedsToken
	{
		get
		{
			string scopeType = SelectedTemplateScope?.Value;
			if (!(scopeType == L.aKW()) && !(scopeType == L.CEt()))
			{
				return false;
			}
			return true;
		}
	}

	public bool TemplateNeedsClient
	{
		get
		{
			string scopeType = SelectedTemplateScope?.Value;
			if (!(scopeType == L.axq()) && !(scopeType == L.CEt()))
			{
				return false;
			}
			return true;
		}
	}

	public bool RuleNeedsCostThreshold => RuleConditionType == L.CEV();

	/// <summary>
	/// Only the first action type uses a target channel, while RuleNeedsTargetModel holds for both
	/// action types even though only the second requires a model when saving.
	/// </summary>
	public bool RuleNeedsTargetChannel => RuleActionType == L.BzC();

	public bool RuleNeedsTargetModel
	{
		get
		{
			string actionType = RuleActionType;
			if (!(actionType == L.BzC()) && !(actionType == L.CEw()))
			{
				return false;
			}
			return true;
		}
	}

	public bool HasRuleConflictHint => !string.IsNullOrWhiteSpace(RuleConflictHint);

	/// <summary>
	/// Re-runs the GetRuleConflictHints iterator on every read, so each access reflects the current
	/// editor fields and channel list.
	/// </summary>
	public string RuleConflictHint => string.Join(Environment.NewLine, GetRuleConflictHints());

	/// <summary>
	/// Maps the server's description code to a translation key; a null Settings or unknown code
	/// uses the default key.
	/// </summary>
	public string LoadBalanceDescription
	{
		get
		{
			string key;
			string descriptionCode = Settings?.DescriptionCode;
			if (descriptionCode == L.CEx())
			{
				key = L.CEZ();
			}
			else if (descriptionCode == L.CEY())
			{
				key = L.CEz();
			}
			else if (descriptionCode == L.CEy())
			{
				key = L.CeA();
			}
			else
			{
				key = L.YM();
			}
			return LanguageManager.GetTranslatedText(key);
		}
	}

	public string LoadBalanceTierPreview => BuildLoadBalanceTierPreview();

	public string MappingEditorTitle => LanguageManager.GetTranslatedText(IsEditingMapping ? L.CeB() : L.Cea());

	public string RuleEditorTitle => LanguageManager.GetTranslatedText(IsEditingRule ? L.Ceb() : L.YR());

	/// <summary>
	/// FormatTranslated inserts the number of preview rows, falling back to the second key's text
	/// when the translation is unusable.
	/// </summary>
	public string TemplateApplyButtonText => FormatTranslated(L.CeC(), L.Cec(), TemplatePreviewMappings.Count);

	public bool HasPreviewMapping => PreviewMapping != null;

	/// <summary>
	/// True after a preview call succeeded but returned no mapping, as opposed to no preview having
	/// run yet.
	/// </summary>
	public bool HasPreviewNoMatch => HasPreviewResult && PreviewMapping == null;

	public string PreviewMappingDisplay
	{
		get
		{
			if (PreviewMapping != null)
			{
				// Uses the name or the id when the name is null, then appends the id, target
				// protocol and target model with fixed separators.
				return (PreviewMapping.Name ?? PreviewMapping.Id) + L.Zh() + PreviewMapping.Id + L.CeD() + PreviewMapping.TargetProtocol + L.Ub() + PreviewMapping.TargetModel;
			}
			return string.Empty;
		}
	}

	public override void OnPageActivated()
	{
		base.OnPageActivated();
		// The refresh is started without awaiting; the IsLoading guard inside makes an activation
		// during a running refresh a no-op.
		RefreshAsync();
	}

	partial void OnSettingsChanged(AiRoutingSettings value)
	{
		OnPropertyChanged(L.bpg());
		OnPropertyChanged(L.bpH());
	}

	partial void OnIsLoadingChanged(bool value)
	{
		OnPropertyChanged(L.bpj());
	}

	partial void OnIsEditingMappingChanged(bool value)
	{
		OnPropertyChanged(L.bof());
	}

	partial void OnSelectedMappingScopeTypeChanged(AiGatewayRoutingOption value)
	{
		OnPropertyChanged(L.bog());
		OnPropertyChanged(L.boH());
	}

	partial void OnIsEditingRuleChanged(bool value)
	{
		OnPropertyChanged(L.bpA());
	}

	/// <summary>
	/// Every rule editor field routes through NotifyRuleStateChanged so the needs-flags and
	/// conflict hints re-evaluate after any edit.
	/// </summary>
	partial void OnSelectedRuleSourceChannelChanged(AiGatewayRoutingOption value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnRuleConditionTypeChanged(string value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnRuleCostThresholdUsdChanged(string value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnRuleActionTypeChanged(string value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnSelectedRuleTargetChannelChanged(AiGatewayRoutingOption value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnRuleTargetModelChanged(string value)
	{
		NotifyRuleStateChanged();
	}

	partial void OnSelectedTemplateChanged(ModelMappingTemplateOption value)
	{
		if (value != null)
		{
			// An empty default client kind is stored as null; a null template leaves the client
			// kind unchanged but still clears the preview.
			SelectedTemplateClientKind = string.IsNullOrEmpty(value.Template.DefaultClientKind) ? null : value.Template.DefaultClientKind;
		}
		RebuildTemplatePreview();
	}

	/// <summary>
	/// The scope decides whether the token and client pickers apply, so two notifications are
	/// raised before the preview is rebuilt.
	/// </summary>
	partial void OnSelectedTemplateScopeChanged(AiGatewayRoutingOption value)
	{
		OnPropertyChanged(L.bok());
		OnPropertyChanged(L.boj());
		RebuildTemplatePreview();
	}

	partial void OnSelectedTemplateClientKindChanged(string value)
	{
		RebuildTemplatePreview();
	}

	partial void OnSelectedTemplateTokenChanged(AiGatewayRoutingOption value)
	{
		RebuildTemplatePreview();
	}

	/// <summary>
	/// Any change to a preview input discards the earlier result and error so a stale match is
	/// never shown against new inputs.
	/// </summary>
	partial void OnPreviewTokenIdChanged(string value)
	{
		ResetPreview();
	}

	partial void OnPreviewClientKindChanged(string value)
	{
		ResetPreview();
	}

	partial void OnPreviewSourceProtocolChanged(string value)
	{
		ResetPreview();
	}

	partial void OnPreviewSourceModelChanged(string value)
	{
		ResetPreview();
	}

	partial void OnPreviewMappingChanged(AiModelMapping value)
	{
		OnPropertyChanged(L.bpI());
		OnPropertyChanged(L.bpi());
	}

	partial void OnHasPreviewResultChanged(bool value)
	{
		OnPropertyChanged(L.bpJ());
	}

	[RelayCommand]
	private async Task RefreshAsync()
	{
		// A refresh requested while another is running returns at once, including the one awaited
		// after a save.
		if (IsLoading)
		{
			return;
		}
		IsLoading = true;
		ErrorMessage = null;
		try
		{
			try
			{
				Func<Task<AiRoutingStrategiesResponse>> getStrategies = GetRoutingStrategies ?? AiGatewayAdminClient.GetRoutingStrategiesAsync;
				AiRoutingStrategiesResponse response = await getStrategies();
				// Channels load before rows are built; LoadChannelsAsync swallows its own
				// failures, so a failed load keeps the previous channel list.
				await LoadChannelsAsync();
				Settings = response.RoutingSettings;
				// A strategy value the options do not contain selects the first option.
				SelectedLoadBalanceStrategy = LoadBalanceStrategies.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == Settings.LoadBalanceStrategy) ?? LoadBalanceStrategies.First();
				// ToDictionary throws on a duplicate or null channel id; the catch below then
				// reports an error before Rows is cleared, so the old rows remain.
				Dictionary<string, string> channelNames = _channels.ToDictionary((AiChannel channel) => channel.Id, (AiChannel channel) => channel.Name);
				Rows.Clear();
				foreach (AiRoutingStrategyRow row in response.Rows)
				{
					Rows.Add(new AiGatewayRoutingStrategyItem(row, channelNames));
				}
				OnPropertyChanged(L.cdY());
				OnPropertyChanged(L.bpj());
				OnPropertyChanged(L.bpH());
			}
			catch (Exception ex)
			{
				ErrorMessage = GetErrorMessage(ex);
				DebugLog.Log(L.cdy() + ex.GetType().Name, L.cDP(), L.cdP());
			}
		}
		finally
		{
			IsLoading = false;
		}
	}

	[RelayCommand]
	private async Task UpdateLoadBalanceAsync()
	{
		// Ignores the command when nothing is selected or an update is already in flight.
		if (SelectedLoadBalanceStrategy == null || IsUpdatingLoadBalance)
		{
			return;
		}
		IsUpdatingLoadBalance = true;
		ErrorMessage = null;
		try
		{
			try
			{
				Func<string, Task<AiRoutingSettings>> updateSettings = UpdateRoutingSettings ?? (strategy => AiGatewayAdminClient.UpdateRoutingSettingsAsync(strategy, AiGatewayWriteGate.CaptureLease()));
				// The server's response replaces Settings, which refreshes the description and
				// tier preview through the change hook.
				Settings = await updateSettings(SelectedLoadBalanceStrategy.Value);
			}
			catch (Exception ex)
			{
				ErrorMessage = GetErrorMessage(ex);
				// On failure the picker reverts to the last known server strategy; if that value
				// matches no option the selection becomes null.
				if (Settings != null)
				{
					SelectedLoadBalanceStrategy = LoadBalanceStrategies.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == Settings.LoadBalanceStrategy);
				}
				DebugLog.Log(L.cED() + ex.GetType().Name, L.cEd(), L.cdP());
			}
		}
		finally
		{
			IsUpdatingLoadBalance = false;
		}
	}

	[RelayCommand]
	private async Task PreviewMappingAsync()
	{
		if (IsPreviewing)
		{
			return;
		}
		// A blank source model makes no server call and shows a validation message instead.
		if (string.IsNullOrWhiteSpace(PreviewSourceModel))
		{
			ResetPreview();
			PreviewErrorMessage = LanguageManager.GetTranslatedText(L.cdw());
			return;
		}
		IsPreviewing = true;
		// Cleared after IsPreviewing is set so a repeated tap cannot start a second call while the
		// old result is removed.
		ResetPreview();
		try
		{
			try
			{
				Func<ModelMappingPreviewRequest, Task<AiModelMappingPreviewResponse>> previewMapping = PreviewModelMapping ?? (request => AiGatewayAdminClient.PreviewModelMappingAsync(request, AiGatewayWriteGate.CaptureLease()));
				// Token and client kind are sent as null when blank, and the source model is
				// trimmed.
				AiModelMappingPreviewResponse response = await previewMapping(new ModelMappingPreviewRequest
				{
					TokenId = TrimToNull(PreviewTokenId),
					ClientKind = TrimToNull(PreviewClientKind),
					SourceProtocol = PreviewSourceProtocol,
					SourceModel = PreviewSourceModel.Trim()
				});
				// A null mapping means the server found no match, which HasPreviewNoMatch reports.
				PreviewMapping = response.Mapping;
				HasPreviewResult = true;
			}
			catch (Exception ex)
			{
				PreviewErrorMessage = GetErrorMessage(ex);
				DebugLog.Log(L.cdX() + ex.GetType().Name, L.cdx(), L.cdP());
			}
		}
		finally
		{
			IsPreviewing = false;
		}
	}

	[RelayCommand]
	private void OpenAddMapping()
	{
		// Clears the edit id and resets every field to its default so the editor starts empty for
		// a new mapping.
		IsEditingMapping = false;
		EditingMappingId = null;
		MappingName = string.Empty;
		MappingEnabled = true;
		MappingPriority = 0m;
		SelectedMappingScopeType = MappingScopeTypes.First<AiGatewayRoutingOption>();
		MappingTokenId = string.Empty;
		MappingClientKind = string.Empty;
		MappingSourceProtocol = L.aBA();
		MappingSourceModelPattern = string.Empty;
		MappingTargetProtocol = L.aBA();
		MappingTargetModel = string.Empty;
		ErrorMessage = null;
		IsMappingEditorOpen = true;
	}

	[RelayCommand]
	private async Task OpenAddFromTemplateAsync()
	{
		TemplateErrorMessage = null;
		TemplateSuccessMessage = null;
		SelectedTemplate = Templates.FirstOrDefault();
		SelectedTemplateScope = TemplateScopeTypes.First();
		// Set explicitly because assigning the template that is already selected raises no change
		// hook.
		SelectedTemplateClientKind = SelectedTemplate?.Template.DefaultClientKind;
		SelectedTemplateToken = null;
		// Tokens load before the editor opens so the token picker is filled; a failed load keeps
		// the previous options.
		await LoadTokensAsync();
		RebuildTemplatePreview();
		IsTemplateEditorOpen = true;
	}

	[RelayCommand]
	private void CancelTemplateEditor()
	{
		IsTemplateEditorOpen = false;
		TemplateErrorMessage = null;
		TemplateSuccessMessage = null;
		TemplatePreviewMappings.Clear();
	}

	[RelayCommand]
	private async Task ApplyTemplateAsync()
	{
		if (IsApplyingTemplate)
		{
			return;
		}
		TemplateErrorMessage = null;
		TemplateSuccessMessage = null;
		ModelMappingTemplate template = SelectedTemplate?.Template;
		if (template == null)
		{
			TemplateErrorMessage = LanguageManager.GetTranslatedText(L.Ced());
			return;
		}
		// A missing scope selection is treated as the first scope, which requires neither token
		// nor client.
		string scopeType = SelectedTemplateScope?.Value ?? L.BzB();
		string tokenId = null;
		string clientKind = null;
		// Client kind is checked before token, so with the fourth scope and both missing only the
		// client message appears.
		if (scopeType == L.axq() || scopeType == L.CEt())
		{
			clientKind = TrimToNull(SelectedTemplateClientKind);
			if (clientKind == null)
			{
				TemplateErrorMessage = LanguageManager.GetTranslatedText(L.cdM());
				return;
			}
		}
		if (scopeType == L.aKW() || scopeType == L.CEt())
		{
			tokenId = TrimToNull(SelectedTemplateToken?.Value);
			if (tokenId == null)
			{
				TemplateErrorMessage = LanguageManager.GetTranslatedText(L.cdm());
				return;
			}
		}
		IsApplyingTemplate = true;
		try
		{
			Func<CreateModelMappingRequest, Task<AiModelMapping>> createMapping = CreateModelMapping ?? (request => AiGatewayAdminClient.CreateModelMappingAsync(request, AiGatewayWriteGate.CaptureLease()));
			Func<ModelMappingPreviewRequest, Task<AiModelMappingPreviewResponse>> previewMapping = PreviewModelMapping ?? (request => AiGatewayAdminClient.PreviewModelMappingAsync(request, AiGatewayWriteGate.CaptureLease()));
			int created = 0;
			int skipped = 0;
			Exception firstError = null;
			// Each entry is first previewed to see whether an existing mapping already matches,
			// then created when none does.
			foreach (ModelMappingTemplateEntry mapping in template.Mappings)
			{
				string name = BuildTemplateMappingName(template, mapping);
				try
				{
					// The preview uses the entry's pattern with one fixed substring replaced,
					// producing a concrete model name to test against existing mappings.
					AiModelMappingPreviewResponse previewResponse = await previewMapping(new ModelMappingPreviewRequest
					{
						TokenId = tokenId,
						ClientKind = clientKind,
						SourceProtocol = template.SourceProtocol,
						SourceModel = mapping.Pattern.Replace(L.PS(), L.cdN())
					});
					// An entry already covered by a mapping counts as skipped and is not created.
					if (previewResponse?.Mapping != null)
					{
						skipped++;
						continue;
					}
				}
				catch (Exception ex)
				{
					// A failed preview is only logged; the entry still goes on to creation.
					DebugLog.Log(L.cdn() + mapping.Pattern + L.cdO() + ex.GetType().Name, L.cdo(), L.cdP());
				}
				// Template mappings are always created enabled with priority 100 and the scope,
				// token and client chosen above.
				CreateModelMappingRequest request = new CreateModelMappingRequest
				{
					Name = name,
					Enabled = true,
					Priority = 100,
					ScopeType = scopeType,
					TokenId = tokenId,
					ClientKind = clientKind,
					SourceProtocol = template.SourceProtocol,
					SourceModelPattern = mapping.Pattern,
					TargetProtocol = template.TargetProtocol,
					TargetModel = mapping.Target
				};
				try
				{
					await createMapping(request);
					created++;
				}
				catch (Exception ex2)
				{
					// Only the first creation error is kept; later entries are still attempted.
					if (firstError == null)
					{
						firstError = ex2;
					}
					DebugLog.Log(L.cdp() + mapping.Pattern + L.CLq() + ex2.GetType().Name, L.cdo(), L.cdP());
				}
			}
			int count = template.Mappings.Count;
			if (firstError == null)
			{
				// With no creation errors the message reports created and skipped counts and the
				// editor closes.
				TemplateSuccessMessage = string.Format(LanguageManager.GetTranslatedText(L.cdQ()), created, skipped);
				IsTemplateEditorOpen = false;
				await RefreshAsync();
			}
			else
			{
				// The second number is entries minus created, so skipped entries are included: 5
				// entries with 2 created, 1 skipped and 2 failed shows 2 and 3. The editor stays
				// open.
				TemplateErrorMessage = string.Format(LanguageManager.GetTranslatedText(L.cdq()), created, count - created);
				await RefreshAsync();
			}
		}
		finally
		{
			IsApplyingTemplate = false;
		}
	}

	[RelayCommand]
	private async Task OpenEditMappingAsync(AiGatewayRoutingStrategyItem item)
	{
		// Only rows that are model mappings open this editor.
		if (item == null || !item.IsModelMapping)
		{
			return;
		}
		ErrorMessage = null;
		try
		{
			Func<string, Task<AiModelMapping>> getMapping = GetModelMapping ?? AiGatewayAdminClient.GetModelMappingAsync;
			// The full mapping is fetched by id rather than read from the row, so the editor shows
			// server values.
			AiModelMapping mapping = await getMapping(item.Id);
			IsEditingMapping = true;
			EditingMappingId = mapping.Id;
			MappingName = mapping.Name ?? string.Empty;
			MappingEnabled = mapping.Enabled;
			MappingPriority = mapping.Priority;
			// A scope value matching no option falls back to the first scope.
			SelectedMappingScopeType = MappingScopeTypes.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == mapping.ScopeType) ?? MappingScopeTypes.First();
			MappingTokenId = mapping.TokenId ?? string.Empty;
			MappingClientKind = mapping.ClientKind ?? string.Empty;
			MappingSourceProtocol = mapping.SourceProtocol;
			MappingSourceModelPattern = mapping.SourceModelPattern;
			// Always reset to the single available target protocol rather than taken from the
			// fetched mapping.
			MappingTargetProtocol = L.aBA();
			MappingTargetModel = mapping.TargetModel;
			IsMappingEditorOpen = true;
		}
		catch (Exception ex)
		{
			ErrorMessage = GetErrorMessage(ex);
			DebugLog.Log(L.cdv() + ex.GetType().Name, L.cdW(), L.cdP());
		}
	}

	[RelayCommand]
	private void CancelMappingEditor()
	{
		IsMappingEditorOpen = false;
	}

	[RelayCommand]
	private async Task SaveMappingAsync()
	{
		// TryGetMappingScope sets ErrorMessage itself when it fails.
		if (!TryGetMappingScope(out string scopeType, out string tokenId, out string clientKind))
		{
			return;
		}
		if (string.IsNullOrWhiteSpace(MappingSourceModelPattern) || string.IsNullOrWhiteSpace(MappingTargetModel))
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.Cef());
			return;
		}
		ErrorMessage = null;
		try
		{
			// The update path needs both the editing flag and a non-empty id; otherwise the form
			// is saved as a new mapping.
			if (IsEditingMapping && !string.IsNullOrEmpty(EditingMappingId))
			{
				UpdateModelMappingRequest updateRequest = new UpdateModelMappingRequest();
				updateRequest.SetName(TrimToNull(MappingName));
				updateRequest.SetEnabled(MappingEnabled);
				// decimal.ToInt32 truncates toward zero, so 2.9 becomes 2 and -2.9 becomes -2; a
				// value outside int range throws OverflowException, which the catch below reports.
				updateRequest.SetPriority(decimal.ToInt32(MappingPriority));
				updateRequest.SetScopeType(scopeType);
				updateRequest.SetTokenId(tokenId);
				updateRequest.SetClientKind(clientKind);
				updateRequest.SetSourceProtocol(MappingSourceProtocol);
				updateRequest.SetSourceModelPattern(MappingSourceModelPattern.Trim());
				updateRequest.SetTargetProtocol(MappingTargetProtocol);
				updateRequest.SetTargetModel(MappingTargetModel.Trim());
				Func<string, UpdateModelMappingRequest, Task<AiModelMapping>> updateMapping = UpdateModelMapping ?? ((id, request) => AiGatewayAdminClient.UpdateModelMappingAsync(id, request, AiGatewayWriteGate.CaptureLease()));
				await updateMapping(EditingMappingId, updateRequest);
			}
			else
			{
				CreateModelMappingRequest createRequest = new CreateModelMappingRequest
				{
					Name = TrimToNull(MappingName),
					Enabled = MappingEnabled,
					Priority = decimal.ToInt32(MappingPriority),
					ScopeType = scopeType,
					TokenId = tokenId,
					ClientKind = clientKind,
					SourceProtocol = MappingSourceProtocol,
					SourceModelPattern = MappingSourceModelPattern.Trim(),
					TargetProtocol = MappingTargetProtocol,
					TargetModel = MappingTargetModel.Trim()
				};
				Func<CreateModelMappingRequest, Task<AiModelMapping>> createMapping = CreateModelMapping ?? (request => AiGatewayAdminClient.CreateModelMappingAsync(request, AiGatewayWriteGate.CaptureLease()));
				await createMapping(createRequest);
			}
			// The editor closes only after the server call succeeds; on failure it stays open with
			// ErrorMessage set.
			IsMappingEditorOpen = false;
			await RefreshAsync();
		}
		catch (Exception ex)
		{
			ErrorMessage = GetErrorMessage(ex);
			DebugLog.Log(L.cEA() + ex.GetType().Name, L.cEa(), L.cdP());
		}
	}

	[RelayCommand]
	private async Task DeleteMappingAsync(AiGatewayRoutingStrategyItem item)
	{
		if (item == null || !item.IsModelMapping)
		{
			return;
		}
		ErrorMessage = null;
		try
		{
			Func<string, Task> deleteMapping = DeleteModelMapping ?? AiGatewayAdminClient.DeleteModelMappingAsync;
			await deleteMapping(item.Id);
			await RefreshAsync();
		}
		catch (Exception ex)
		{
			ErrorMessage = GetErrorMessage(ex);
			DebugLog.Log(L.cdR() + ex.GetType().Name, L.cdr(), L.cdP());
		}
	}

	[RelayCommand]
	private void OpenAddRule()
	{
		IsEditingRule = false;
		EditingRuleId = null;
		RuleName = string.Empty;
		RuleEnabled = true;
		RulePriority = 0m;
		// Source defaults to the first channel, or null when no channels are loaded.
		SelectedRuleSourceChannel = ChannelOptions.FirstOrDefault();
		RuleConditionType = L.Bzb();
		RuleCostThresholdUsd = string.Empty;
		RuleActionType = L.BzC();
		// Prefers a target different from the source: with channels A and B the source is A and
		// the target B; with only A both are A.
		SelectedRuleTargetChannel = ChannelOptions.FirstOrDefault((AiGatewayRoutingOption option) => option.Value != SelectedRuleSourceChannel?.Value) ?? ChannelOptions.FirstOrDefault();
		RuleTargetModel = string.Empty;
		ErrorMessage = null;
		IsRuleEditorOpen = true;
		// Called explicitly because assignments equal to current values raise no change hooks, yet
		// the derived flags must match the reset editor.
		NotifyRuleStateChanged();
	}

	[RelayCommand]
	private void OpenEditRule(AiGatewayRoutingStrategyItem item)
	{
		if (item == null || !item.IsRoutingRule)
		{
			return;
		}
		IsEditingRule = true;
		EditingRuleId = item.Id;
		// A name equal to the id is shown empty, and TrimToNull then sends null on save.
		RuleName = ((item.Name == item.Id) ? string.Empty : item.Name);
		RuleEnabled = item.Enabled;
		RulePriority = item.Priority;
		SelectedRuleSourceChannel = ChannelOptions.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == item.ChannelId) ?? ChannelOptions.FirstOrDefault();
		RuleConditionType = item.ConditionType ?? L.Bzb();
		// Written with the invariant culture so TryBuildRuleRequest can parse it back unchanged.
		RuleCostThresholdUsd = item.CostThresholdUsd?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
		RuleActionType = item.ActionType ?? L.BzC();
		// No fallback here: a target id matching no channel leaves the target channel null.
		SelectedRuleTargetChannel = ChannelOptions.FirstOrDefault((AiGatewayRoutingOption option) => option.Value == item.TargetChannelId);
		RuleTargetModel = item.TargetModel ?? string.Empty;
		ErrorMessage = null;
		IsRuleEditorOpen = true;
		NotifyRuleStateChanged();
	}

	[RelayCommand]
	private void CancelRuleEditor()
	{
		IsRuleEditorOpen = false;
	}

	[RelayCommand]
	private async Task SaveRuleAsync()
	{
		if (!TryBuildRuleRequest(out RoutingRuleRequest request))
		{
			return;
		}
		ErrorMessage = null;
		try
		{
			if (IsEditingRule && !string.IsNullOrEmpty(EditingRuleId))
			{
				Func<string, RoutingRuleRequest, Task<AiRoutingRule>> updateRule = UpdateRoutingRule ?? ((id, request) => AiGatewayAdminClient.UpdateRoutingRuleAsync(id, request, AiGatewayWriteGate.CaptureLease()));
				await updateRule(EditingRuleId, request);
			}
			else
			{
				Func<RoutingRuleRequest, Task<AiRoutingRule>> createRule = CreateRoutingRule ?? (request => AiGatewayAdminClient.CreateRoutingRuleAsync(request, AiGatewayWriteGate.CaptureLease()));
				await createRule(request);
			}
			IsRuleEditorOpen = false;
			await RefreshAsync();
		}
		catch (Exception ex)
		{
			ErrorMessage = GetErrorMessage(ex);
			DebugLog.Log(L.cEB() + ex.GetType().Name, L.cEb(), L.cdP());
		}
	}

	[RelayCommand]
	private async Task DeleteRuleAsync(AiGatewayRoutingStrategyItem item)
	{
		if (item == null || !item.IsRoutingRule)
		{
			return;
		}
		string confirmText = LanguageManager.GetTranslatedText(L.cdS());
		string message = string.Format(LanguageManager.GetTranslatedText(L.cds()), item.Name);
		// A dismissed dialog yields null, which GetValueOrDefault treats as not confirmed.
		bool? confirmed = await _dialogService.ShowConfirmation(LanguageManager.GetTranslatedText(L.bvy()), message, confirmText, cancelText: null);
		if (!confirmed.GetValueOrDefault())
		{
			return;
		}
		ErrorMessage = null;
		try
		{
			Func<string, Task> deleteRule = DeleteRoutingRule ?? AiGatewayAdminClient.DeleteRoutingRuleAsync;
			await deleteRule(item.Id);
			await RefreshAsync();
		}
		catch (Exception ex)
		{
			ErrorMessage = GetErrorMessage(ex);
			DebugLog.Log(L.cdT() + ex.GetType().Name, L.cdt(), L.cdP());
		}
	}

	[RelayCommand]
	private async Task ToggleDetailsAsync(AiGatewayRoutingStrategyItem item)
	{
		if (item == null)
		{
			return;
		}
		// The row always toggles; events are fetched only when expanding, not yet loaded and not
		// already loading.
		item.IsExpanded = !item.IsExpanded;
		if (!item.IsExpanded || item.EventsLoaded || item.IsLoadingEvents)
		{
			return;
		}
		item.IsLoadingEvents = true;
		item.EventsErrorMessage = null;
		try
		{
			try
			{
				Func<string, string, Task<List<AiStrategyMatchEvent>>> getEvents = GetStrategyEvents ?? ((string kind, string id) => AiGatewayAdminClient.GetRoutingStrategyEventsAsync(kind, id, 20));
				List<AiStrategyMatchEvent> events = await getEvents(item.Kind, item.Id);
				item.ReplaceEvents(events);
			}
			catch (Exception ex)
			{
				item.EventsErrorMessage = GetErrorMessage(ex);
				DebugLog.Log(L.cEC() + ex.GetType().Name, L.cEc(), L.cdP());
			}
		}
		finally
		{
			item.IsLoadingEvents = false;
		}
	}

	private bool TryGetMappingScope(out string scopeType, out string tokenId, out string clientKind)
	{
		// A missing selection counts as the first scope; token and client are forced to null for
		// scopes that do not use them so leftover text is never sent.
		scopeType = SelectedMappingScopeType?.Value ?? L.BzB();
		tokenId = ((scopeType == L.aKW() || scopeType == L.CEt()) ? TrimToNull(MappingTokenId) : null);
		clientKind = ((scopeType == L.axq() || scopeType == L.CEt()) ? TrimToNull(MappingClientKind) : null);
		// Both failures show the same translated message.
		if ((scopeType == L.aKW() || scopeType == L.CEt()) && tokenId == null)
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.Ced());
			return false;
		}
		if ((scopeType == L.axq() || scopeType == L.CEt()) && clientKind == null)
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.Ced());
			return false;
		}
		return true;
	}

	private async Task LoadChannelsAsync()
	{
		try
		{
			Func<Task<List<AiChannel>>> getChannels = GetChannels ?? AiGatewayAdminClient.GetChannelsAsync;
			List<AiChannel> channels = await getChannels();
			// The cached list and options are cleared only after the fetch returned, so an error
			// keeps the old data.
			_channels.Clear();
			_channels.AddRange(channels);
			ChannelOptions.Clear();
			foreach (AiChannel channel in channels)
			{
				ChannelOptions.Add(new AiGatewayRoutingOption(channel.Id, channel.Name));
			}
			OnPropertyChanged(L.bpH());
		}
		catch (Exception ex)
		{
			DebugLog.Log(L.cdU() + ex.GetType().Name, L.cCS(), L.cdP());
		}
	}

	private bool TryBuildRuleRequest(out RoutingRuleRequest request)
	{
		// Assigned up front because an out parameter must be set on every early return.
		request = new RoutingRuleRequest();
		if (SelectedRuleSourceChannel == null)
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.CeE());
			return false;
		}
		// Checks run in order source, threshold, target channel, target model, and the first
		// failure sets ErrorMessage; with the threshold condition, "1e-3" passes and "abc" fails.
		if (RuleConditionType == L.CEV() && !double.TryParse(RuleCostThresholdUsd, NumberStyles.Float, CultureInfo.InvariantCulture, out var _))
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.Cee());
			return false;
		}
		if (RuleActionType == L.BzC() && SelectedRuleTargetChannel == null)
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.CeF());
			return false;
		}
		if (RuleActionType == L.CEw() && string.IsNullOrWhiteSpace(RuleTargetModel))
		{
			ErrorMessage = LanguageManager.GetTranslatedText(L.Cef());
			return false;
		}
		request = new RoutingRuleRequest
		{
			ChannelId = SelectedRuleSourceChannel.Value,
			Name = TrimToNull(RuleName),
			Enabled = RuleEnabled,
			Priority = decimal.ToInt32(RulePriority),
			ConditionType = RuleConditionType,
			CostThresholdUsd = ((RuleConditionType == L.CEV()) ? new double?(double.Parse(RuleCostThresholdUsd, CultureInfo.InvariantCulture)) : null),
			ActionType = RuleActionType,
			TargetChannelId = ((RuleActionType == L.BzC()) ? SelectedRuleTargetChannel?.Value : null),
			TargetModel = TrimToNull(RuleTargetModel)
		};
		return true;
	}

	/// <summary>
	/// Yields warnings without blocking a save: a disabled target channel, a target model absent
	/// from the source channel's model list, and an unparseable threshold.
	/// </summary>
	private IEnumerable<string> GetRuleConflictHints()
	{
		if (RuleActionType == L.BzC() && SelectedRuleTargetChannel != null)
		{
			AiChannel targetChannel = _channels.FirstOrDefault((AiChannel channel) => channel.Id == SelectedRuleTargetChannel.Value);
			if (targetChannel != null && !targetChannel.Enabled)
			{
				yield return LanguageManager.GetTranslatedText(L.cdZ());
			}
		}
		string targetModel = TrimToNull(RuleTargetModel);
		if (RuleActionType == L.CEw() && targetModel != null && SelectedRuleSourceChannel != null)
		{
			AiChannel sourceChannel = _channels.FirstOrDefault((AiChannel channel) => channel.Id == SelectedRuleSourceChannel.Value);
			if (sourceChannel != null)
			{
				List<string> models = sourceChannel.Models;
				// No hint when the source channel has no model list or an empty one; the
				// comparison is ordinal, so case differences count as absent.
				if (models != null && models.Count > 0 && !models.Contains(targetModel, StringComparer.Ordinal))
				{
					yield return LanguageManager.GetTranslatedText(L.cdz());
				}
			}
		}
		if (RuleConditionType == L.CEV() && !double.TryParse(RuleCostThresholdUsd, NumberStyles.Float, CultureInfo.InvariantCulture, out var _))
		{
			yield return LanguageManager.GetTranslatedText(L.Cee());
		}
	}

	private void NotifyRuleStateChanged()
	{
		OnPropertyChanged(L.bpC());
		OnPropertyChanged(L.bpd());
		OnPropertyChanged(L.bpE());
		OnPropertyChanged(L.bpF());
		OnPropertyChanged(L.bpe());
	}

	private string BuildLoadBalanceTierPreview()
	{
		// Enabled channels grouped by priority, highest first, at most three tiers: priorities 10,
		// 10, 5, 1 and 0 give tiers 10, 5 and 1.
		List<string> tiers = _channels.Where((AiChannel channel) => channel.Enabled)
			.GroupBy((AiChannel channel) => channel.Priority)
			.OrderByDescending((IGrouping<int, AiChannel> tier) => tier.Key)
			.Take(3)
			.Select(FormatTier)
			.ToList();
		if (tiers.Count == 0)
		{
			return LanguageManager.GetTranslatedText(L.CeG());
		}
		return string.Join(Environment.NewLine, tiers);
	}

	private string FormatTier(IGrouping<int, AiChannel> tier)
	{
		List<AiChannel> channels = tier.OrderBy((AiChannel channel) => channel.Name).ToList();
		// Weights below 1 count as 1, so a tier with weights 3 and 0 totals 4.
		int totalWeight = Math.Max(channels.Sum((AiChannel channel) => Math.Max(channel.Weight, 1)), 1);
		IEnumerable<string> labels = channels.Select(delegate(AiChannel channel)
		{
			if (Settings?.LoadBalanceStrategy == L.CER())
			{
				// With weights 3 and 1 the labels read 75 and 25; Math.Round rounds halves to
				// even, and weights 1, 1, 1 give 33 each, totalling 99.
				int percent = (int)Math.Round((double)Math.Max(channel.Weight, 1) / totalWeight * 100.0);
				return $"{channel.Name}{L.mA()}{percent}{L.BZP()}";
			}
			if (Settings?.LoadBalanceStrategy == L.Bza())
			{
				return channel.Name + L.mA() + LanguageManager.GetTranslatedText(L.cdl());
			}
			return channel.Name;
		});
		// Channels in the tier are sorted by name and joined with a separator under a translated
		// tier heading.
		return string.Format(LanguageManager.GetTranslatedText(L.CeH()), tier.Key, string.Join(L.Uq(), labels));
	}

	private static string BuildTemplateMappingName(ModelMappingTemplate template, ModelMappingTemplateEntry entry)
	{
		// The same name is used for preview rows and for created mappings, so the preview shows
		// the names that will be saved.
		return template.Id + L.Uq() + entry.Pattern;
	}

	private static string FormatTranslated(string key, string fallback, int count)
	{
		string text = LanguageManager.GetTranslatedText(key);
		// Falls back when the translation is blank, is returned unchanged as the key, or lacks the
		// expected placeholder text, so string.Format always receives a usable format string.
		if (string.IsNullOrWhiteSpace(text) || text == key || !text.Contains(L.aIN(), StringComparison.Ordinal))
		{
			text = fallback;
		}
		return string.Format(text, count);
	}

	private void RebuildTemplatePreview()
	{
		// Cleared first so a null template leaves an empty preview; a notification follows in
		// either case.
		TemplatePreviewMappings.Clear();
		if (SelectedTemplate == null)
		{
			OnPropertyChanged(L.bom());
			return;
		}
		ModelMappingTemplate template = SelectedTemplate.Template;
		foreach (ModelMappingTemplateEntry mapping in template.Mappings)
		{
			TemplatePreviewMappings.Add(new TemplatePreviewRow(BuildTemplateMappingName(template, mapping), template.SourceProtocol, mapping.Pattern, template.TargetProtocol, mapping.Target));
		}
		OnPropertyChanged(L.bom());
	}

	private async Task LoadTokensAsync()
	{
		try
		{
			Func<Task<List<TokenInfo>>> getKeys = GetKeys ?? AiGatewayAdminClient.GetKeysAsync;
			List<TokenInfo> tokens = await getKeys();
			TokenOptions.Clear();
			foreach (TokenInfo token in tokens)
			{
				// A token without a name is labelled by its id; otherwise the name is followed by
				// its key prefix between two fixed strings.
				string label = string.IsNullOrWhiteSpace(token.Name) ? token.Id : token.Name + L.Zh() + token.KeyPrefix + L.ZI();
				TokenOptions.Add(new AiGatewayRoutingOption(token.Id, label));
			}
		}
		catch (Exception ex)
		{
			DebugLog.Log(L.cdu() + ex.GetType().Name, L.cdV(), L.cdP());
		}
	}

	private static string TrimToNull(string value)
	{
		// "  model  " becomes "model"; null, empty or whitespace-only input becomes null.
		if (!string.IsNullOrWhiteSpace(value))
		{
			return value.Trim();
		}
		return null;
	}

	private void ResetPreview()
	{
		PreviewMapping = null;
		HasPreviewResult = false;
		PreviewErrorMessage = null;
	}

	private static string GetErrorMessage(Exception exception)
	{
		// Exceptions flagged as silent for sub-pages produce an empty message; every other failure
		// shows one generic translated message, never the exception text.
		if (exception is AiGatewayAdminException { IsSilentForSubPage: true })
		{
			return string.Empty;
		}
		return LanguageManager.GetTranslatedText(L.Ceg());
	}
}
