/*
 * Backs an editor for one web server rewrite rule, either loaded by id or started blank. InitPage
 * fetches the rule through a RewriteRuleManager, marks it built-in by its category prefix, splits
 * the stored template into location, server and special-path text, lists the sites that use it,
 * and snapshots those values. SaveRule rebuilds a template with BuildContent and then creates or
 * updates the rule. ConfigReseted restores the last snapshot. The built-in flag, together with the
 * user's VIP status, drives the computed Can* flags, whose change notifications come from the
 * generated property attributes. The duplicate and highlight-editor flows keep their own small
 * state beside the edited fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.ModelInterfaces;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Utils;

namespace VelraNo.ViewModels
{
    /// <summary>
    /// 重写规则编辑 ViewModel
    /// </summary>
    public partial class RewriteRuleEditViewModel : ViewModelBase, IEditConfigViewModel
    {
        /// <summary>
        /// One manager instance per view model serves every lookup, save, delete and duplicate call
        /// below.
        /// </summary>
        private readonly RewriteRuleManager _rewriteRuleManager = new();

        /// <summary>
        /// 服务名称
        /// </summary>
        [ObservableProperty]
        private string _serviceName = string.Empty;

        /// <summary>
        /// 规则 ID（null 表示新建）
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNewRule))]
        [NotifyPropertyChangedFor(nameof(CanDelete))]
        private long? _ruleId;

        /// <summary>
        /// Web 服务器类型
        /// </summary>
        [ObservableProperty]
        private WebServerType _webServer = WebServerType.NGINX;

        /// <summary>
        /// 规则名称
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNameInvalid))]
        private string _ruleName = string.Empty;

        /// <summary>
        /// Location / rewrite 内容
        /// </summary>
        [ObservableProperty]
        private string _locationContent = string.Empty;

        /// <summary>
        /// 可选 server 块内容
        /// </summary>
        [ObservableProperty]
        private string _serverContent = string.Empty;

        /// <summary>
        /// 特殊放行路径文本
        /// </summary>
        [ObservableProperty]
        private string _specialPathsText = string.Empty;

        /// <summary>
        /// 是否为内置规则（只读）
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNameInvalid))]
        [NotifyPropertyChangedFor(nameof(IsEditable))]
        [NotifyPropertyChangedFor(nameof(CanDelete))]
        [NotifyPropertyChangedFor(nameof(CanReset))]
        [NotifyPropertyChangedFor(nameof(CanSave))]
        private bool _isBuiltin;

        /// <summary>
        /// 正在使用此规则的站点列表
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasUsage))]
        private ObservableCollection<string> _usageSites = [];

        /// <summary>
        /// 初始值（用于恢复）
        /// </summary>
        private string _nameInit = string.Empty;
        /// <summary>
        /// These snapshots are refreshed after a load, after a successful save and when entering
        /// new-rule state, so a reset returns to the last persisted text rather than the first
        /// load.
        /// </summary>
        private string _locationInit = string.Empty;
        private string _serverInit = string.Empty;
        private string _specialPathsInit = string.Empty;

        /// <summary>
        /// 新建规则
        /// </summary>
        public RewriteRuleEditViewModel()
        {
            // 默认新建 NGINX 规则
        }

        /// <summary>
        /// 编辑已有规则
        /// </summary>
        public RewriteRuleEditViewModel(WebServerType webServer, long? ruleId)
        {
            // Setting RuleId before InitPage matters because InitPage branches on it and may clear
            // it.
            WebServer = webServer;
            RuleId = ruleId;
            InitPage();
        }

        /// <summary>
        /// 是否为新建规则
        /// </summary>
        public bool IsNewRule => RuleId == null;

        /// <summary>
        /// 是否为 NGINX
        /// </summary>
        public bool IsNginx => WebServer == WebServerType.NGINX;

        /// <summary>
        /// 规则名称无效
        /// </summary>
        public bool IsNameInvalid => !IsBuiltin && !string.IsNullOrEmpty(RuleName) && !RewriteRuleManager.ValidateRuleName(RuleName);

        /// <summary>
        /// 是否有使用者
        /// </summary>
        public bool HasUsage => UsageSites.Count > 0;

        /// <summary>
        /// 是否可编辑（非内置）
        /// </summary>
        public bool IsEditable => !IsBuiltin;

        /// <summary>
        /// 是否可删除
        /// </summary>
        public bool CanDelete => !IsBuiltin && !IsNewRule && SubscriptionModel.Instance.IsUserVIP;

        /// <summary>
        /// 不可添加（Edit 标签不需要添加按钮）
        /// </summary>
        public bool CanAdd => false;

        /// <summary>
        /// 不可启停
        /// </summary>
        public bool CanStart => false;
        /// <summary>
        /// Start, stop and refresh do not apply to a rule edit tab, so these members always report
        /// false.
        /// </summary>
        public bool CanStop => false;

        /// <summary>
        /// 不可刷新
        /// </summary>
        public bool CanRefresh => false;

        /// <summary>
        /// 可恢复（自定义规则可恢复到保存前状态）
        /// </summary>
        public bool CanReset => !IsBuiltin;

        /// <summary>
        /// 可保存（内置规则不可保存）
        /// </summary>
        public bool CanSave => !IsBuiltin;

        /// <summary>
        /// 初始化页面
        /// </summary>
        public void InitPage()
        {
            // Only CADDY maps to its own service name; every other server type shares the generic
            // one.
            ServiceName = WebServer == WebServerType.CADDY ? "caddy" : "webserver";

            // A null id means a new rule, so no lookup is attempted.
            if (!RuleId.HasValue)
            {
                IsNewRuleState();
                return;
            }

            var rule = _rewriteRuleManager.GetRuleById(RuleId.Value);
            if (rule == null)
            {
                DebugLog.Log($"Rewrite rule not found: {RuleId}", "RewriteRuleEditViewModel");
                // If the id is unknown, it is cleared so that IsNewRule turns true and a later
                // save creates a rule instead of updating a missing one.
                RuleId = null;
                IsNewRuleState();
                return;
            }

            // The built-in test is a case-insensitive prefix match, so a category such as
            // "Builtin-php" counts as built-in.
            IsBuiltin = rule.Category.StartsWith("builtin", StringComparison.OrdinalIgnoreCase);
            // The stored name passes through ExtractRuleName, so the edited name can differ from
            // rule.Name.
            RuleName = RewriteRuleManager.ExtractRuleName(rule.Name);

            // Usage sites and the snapshot must follow the content parse so that the snapshot
            // holds the parsed field values.
            ParseContent(rule.Template);
            LoadUsageSites(rule);

            // 保存初始值（用于恢复）
            SaveInitialValues();
        }

        /// <summary>
        /// 初始化新规则状态
        /// </summary>
        private void IsNewRuleState()
        {
            // All fields, including the built-in flag and the usage list, are cleared so that
            // nothing from an earlier rule carries into a blank one.
            IsBuiltin = false;
            RuleName = string.Empty;
            LocationContent = string.Empty;
            ServerContent = string.Empty;
            SpecialPathsText = string.Empty;
            UsageSites = [];

            SaveInitialValues();
        }

        /// <summary>
        /// 解析规则内容
        /// </summary>
        private void ParseContent(string template)
        {
            // Only NGINX templates are parsed as JSON; if parsing fails, the code falls through
            // and the raw text is kept whole.
            if (IsNginx && RewriteRuleContent.TryParseJson(template, out var content))
            {
                LocationContent = content.Location;
                ServerContent = content.Server;
                // Paths are shown one per line and are split back apart by BuildContent.
                SpecialPathsText = string.Join(Environment.NewLine, content.SpecialPhpPaths);
            }
            else
            {
                // For non-NGINX servers, or for unparseable text, the whole template is edited as
                // location content, and the server and path fields stay empty.
                LocationContent = template;
                ServerContent = string.Empty;
                SpecialPathsText = string.Empty;
            }
        }

        /// <summary>
        /// 加载使用此规则的站点列表
        /// </summary>
        private void LoadUsageSites(TemplateModel rule)
        {
            var sites = _rewriteRuleManager.GetSitesUsingRule(rule)
                .Select(site => site.Domains)
                .ToList();
            // Each site contributes its Domains string as one list entry; assigning a new
            // collection raises HasUsage through the property attribute.
            UsageSites = new ObservableCollection<string>(sites);
        }

        /// <summary>
        /// 保存初始值（用于恢复）
        /// </summary>
        private void SaveInitialValues()
        {
            _nameInit = RuleName;
            _locationInit = LocationContent;
            _serverInit = ServerContent;
            _specialPathsInit = SpecialPathsText;
        }

        /// <summary>
        /// 构建保存内容
        /// </summary>
        public string BuildContent()
        {
            // Non-NGINX rules are saved as plain text, so the server and path fields are dropped
            // here.
            if (!IsNginx)
            {
                return LocationContent;
            }

            // Splitting on '\n' and trimming also removes the '\r' left by Environment.NewLine;
            // for example "a\r\n\r\n b " yields ["a", "b"].
            var paths = SpecialPathsText
                .Split('\n')
                .Select(path => path.Trim())
                .Where(path => path.Length > 0)
                .ToList();

            var content = new RewriteRuleContent
            {
                Server = ServerContent,
                Location = LocationContent,
                SpecialPhpPaths = paths,
            };

            // The JSON holds the server, location and path list, which ParseContent reads back
            // through TryParseJson.
            return JsonSerializer.Serialize(content);
        }

        /// <summary>
        /// 编辑保存后的处理
        /// </summary>
        public void ConfigSaved()
        {
            // The bool from SaveRule is not used here; failures are reported through the message
            // service inside SaveRule.
            SaveRule();
        }

        /// <summary>
        /// 保存规则
        /// </summary>
        public bool SaveRule()
        {
            // Built-in rules are rejected before any manager call, matching CanSave.
            if (IsBuiltin)
            {
                return false;
            }

            RewriteRuleResult result;
            // New versus existing is decided by RuleId, which InitPage or an earlier successful
            // save sets.
            if (IsNewRule)
            {
                // 新建规则
                result = _rewriteRuleManager.CreateCustomRule(RuleName, BuildContent(), WebServer);
            }
            else
            {
                // 编辑已有规则
                result = _rewriteRuleManager.UpdateCustomRule(RuleId!.Value, RuleName, BuildContent());
            }

            if (!result.Success)
            {
                // The manager's error code is turned into a translated message; the edited fields
                // stay as they are, so the user can correct them.
                GlobalMessageService.ShowAsync(GetErrorMessage(result));
                return false;
            }

            // 记录新建规则的 ID
            if (result.Rule != null)
            {
                // After a first create this stores the new id, so IsNewRule turns false and the
                // next save updates the same rule instead of creating another.
                RuleId = result.Rule.Id;
            }

            // 更新初始值
            SaveInitialValues();

            GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("Done"));

            return true;
        }

        /// <summary>
        /// 恢复到保存前状态
        /// </summary>
        public void ConfigReseted()
        {
            // Only the four text fields are restored; the id, built-in flag and usage list keep
            // their current values.
            RuleName = _nameInit;
            LocationContent = _locationInit;
            ServerContent = _serverInit;
            SpecialPathsText = _specialPathsInit;
        }

        /// <summary>
        /// 删除规则
        /// </summary>
        public bool DeleteRule()
        {
            // A rule that was never saved has nothing to delete.
            if (!RuleId.HasValue)
            {
                return false;
            }

            // The manager's result decides whether a built-in or in-use rule can be removed; its
            // error is shown via GetErrorMessage.
            var result = _rewriteRuleManager.DeleteCustomRule(RuleId.Value);
            if (!result.Success)
            {
                GlobalMessageService.ShowAsync(GetErrorMessage(result));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 高亮编辑器正在编辑的区域
        /// </summary>
        private EditorSection _editorSection = EditorSection.Location;

        /// <summary>
        /// 高亮编辑器编辑的文本内容
        /// </summary>
        public string HighlightEditorContent { get; private set; } = string.Empty;

        /// <summary>
        /// 高亮编辑器显示的标题
        /// </summary>
        public string HighlightEditorTitle { get; private set; } = string.Empty;

        /// <summary>
        /// 能否打开代码高亮编辑器
        /// </summary>
        public bool CanOpenHighlightEditor
        {
            // True when a name is entered, when the rule already exists, or when the rule is not
            // built-in.
            get => !string.IsNullOrEmpty(RuleName) || !IsNewRule || IsEditable;
        }

        /// <summary>
        /// 准备代码高亮编辑器
        /// </summary>
        public void PrepareHighlightEditor(EditorSection section)
        {
            // The chosen section is stored so that ApplyHighlightEditorContent writes back to the
            // same field that was loaded here.
            _editorSection = section;
            HighlightEditorContent = section == EditorSection.Server ? ServerContent : LocationContent;
            HighlightEditorTitle = section == EditorSection.Server
                ? LanguageManager.GetTranslatedText("Server Context")
                : LanguageManager.GetTranslatedText("Location Context");
        }

        /// <summary>
        /// 确认代码高亮编辑器的内容
        /// </summary>
        public void ApplyHighlightEditorContent(string content)
        {
            // Built-in rules ignore content coming back from the highlight editor.
            if (!IsEditable)
            {
                return;
            }

            // Any section other than Server writes to the location field, mirroring the choice in
            // PrepareHighlightEditor.
            if (_editorSection == EditorSection.Server)
            {
                ServerContent = content;
            }
            else
            {
                LocationContent = content;
            }
        }

        /// <summary>
        /// 规则编辑区域
        /// </summary>
        public enum EditorSection
        {
            /// <summary>Location / rewrite 区域</summary>
            Location,

            /// <summary>Server context 区域</summary>
            Server,
        }

        /// <summary>
        /// 复制成功后新规则的 ID，用于在编辑标签中跳转
        /// </summary>
        public long? DuplicatedRuleId { get; private set; }

        /// <summary>
        /// 可复制
        /// </summary>
        public bool CanDuplicate => !IsNewRule && SubscriptionModel.Instance.IsUserVIP;

        /// <summary>
        /// 新规则名称无效（非空但不符合规则）
        /// </summary>
        public bool IsDuplicateNameInvalid => !string.IsNullOrEmpty(DuplicateName) && !RewriteRuleManager.ValidateRuleName(DuplicateName);

        /// <summary>
        /// 复制名称
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsDuplicateNameInvalid))]
        private string _duplicateName = string.Empty;

        /// <summary>
        /// 准备复制
        /// </summary>
        public void PrepareDuplicate()
        {
            // Clearing the previous result prevents a stale id from being opened if this duplicate
            // attempt fails.
            DuplicatedRuleId = null;
            // The suggested name is used only if it passes validation; for example, "wp" gives
            // "wpCopy" when that is a valid name, and otherwise the field is left empty for the
            // user.
            DuplicateName = RewriteRuleManager.ValidateRuleName(RuleName + "Copy") ? RuleName + "Copy" : string.Empty;
        }

        /// <summary>
        /// 通过主窗口的标签容器打开编辑标签（避免自行打开独立窗口）
        /// </summary>
        public void RequestOpenRule(WebServerType webServer, long ruleId)
        {
            // The sender is wrapped in a WeakReference, so the message itself does not keep this
            // view model alive.
            WeakReferenceMessenger.Default.Send(new OpenRewriteRuleMessage
            {
                Sender = new WeakReference(this),
                WebServer = webServer,
                RuleId = ruleId,
            });
        }

        /// <summary>
        /// 复制规则
        /// </summary>
        public bool DuplicateRule()
        {
            if (!RuleId.HasValue)
            {
                return false;
            }

            // The copy is made from the stored rule by id, so unsaved edits in this tab are not
            // included.
            var result = _rewriteRuleManager.DuplicateRule(RuleId.Value, DuplicateName);
            if (!result.Success)
            {
                GlobalMessageService.ShowAsync(GetErrorMessage(result));
                return false;
            }

            // 记录新规则 ID，供主窗口打开编辑标签
            DuplicatedRuleId = result.Rule?.Id;

            return true;
        }

        /// <summary>
        /// 获取错误消息
        /// </summary>
        private static string GetErrorMessage(RewriteRuleResult result)
        {
            // Any error code not listed here, including an unexpected one, falls back to the "does
            // not exist" text.
            return result.Error switch
            {
                RewriteRuleError.InvalidName => LanguageManager.GetTranslatedText("Rule name is not compliant, please re-enter"),
                RewriteRuleError.DuplicateName => LanguageManager.GetTranslatedText("Rule name already exists, please re-enter"),
                RewriteRuleError.RuleNotFound => LanguageManager.GetTranslatedText("Configuration does not exist"),
                RewriteRuleError.CannotModifyBuiltin => LanguageManager.GetTranslatedText("This item cannot be edited"),
                RewriteRuleError.CannotDeleteBuiltin => LanguageManager.GetTranslatedText("This item cannot be deleted"),
                RewriteRuleError.RuleInUse => LanguageManager.GetTranslatedText("This item is being used by a website and cannot be deleted"),
                RewriteRuleError.WebServerNotSupported => LanguageManager.GetTranslatedText("Not corresponding to the current web server"),
                RewriteRuleError.UnbalancedBraces => LanguageManager.GetTranslatedText("This piece of code is illegal, please correct the data first"),
                _ => LanguageManager.GetTranslatedText("Configuration does not exist"),
            };
        }
    }
}
