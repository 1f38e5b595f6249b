/*
 * Builds and caches the property accessors that Avalonia bindings use to read and write view-model
 * and model properties by name without reflection. Each public method checks its own static field
 * and, on the first call, runs a static local factory that creates a ClrPropertyInfo, stores it in
 * that field and returns it. Each ClrPropertyInfo holds the property name, a getter lambda, a
 * setter lambda or null, and the reported property type. Command properties get a null setter, so
 * they are read-only, while plain values and collections can be written back. No accessor depends
 * on another, so the methods can be called in any order.
 */
#pragma warning disable
#nullable enable
namespace A
{
    /// <summary>
    /// Helper class that provides access to source-generated bindings.
    /// </summary>
    internal partial class Y
    {
        /// <summary>
        /// Gets the binding accessor for the 'McpViewModel.DetectAiClientsCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rO()
        {
            // Uses the ?? operator, so the factory runs only while xcp is null. After the first
            // call has stored an accessor, every later call returns that same instance without
            // allocating.
            return xcp ?? CreateAiClientsList_DetectAiClientsCommandInfo();
            // The local function is static, so it cannot capture locals or this. It can reach
            // shared state only through the static field it assigns, which is why it writes xcp
            // directly instead of handing a value back for the caller to store.
            static Avalonia.Data.Core.IPropertyInfo CreateAiClientsList_DetectAiClientsCommandInfo()
            {
                // Passing null as the setter makes DetectAiClientsCommand read-only through this
                // accessor: a binding can fetch the command to run it, but it cannot assign one.
                // The reported type is the IRelayCommand interface, not a concrete command class.
                xcp = new Avalonia.Data.Core.ClrPropertyInfo(
                    "DetectAiClientsCommand",
                    static o => ((global::VelraNo.ViewModels.McpViewModel)o).DetectAiClientsCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                // No lock guards the null check. Two first calls at the same moment may each build
                // an accessor; the field keeps whichever assignment runs last, and both instances
                // read the same property.
                return xcp;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'AdvancedExpanded' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo ro()
        {
            // Same cache-or-create pattern, backed by xcq. The source type here is
            // AiClientRowModel, not McpViewModel, so this accessor applies to per-row objects.
            return xcq ?? CreateAdvancedExpanded_AdvancedExpanded_Info();
            static Avalonia.Data.Core.IPropertyInfo CreateAdvancedExpanded_AdvancedExpanded_Info()
            {
                // This accessor has a setter, so a two-way binding can write AdvancedExpanded. The
                // setter unboxes with (bool)v: a boxed true or false is stored, null throws
                // NullReferenceException, and a boxed value of any other type throws
                // InvalidCastException.
                xcq = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AdvancedExpanded",
                    static o => ((global::VelraNo.ViewModels.AiClientRowModel)o).AdvancedExpanded,
                    static (o, v) => ((global::VelraNo.ViewModels.AiClientRowModel)o).AdvancedExpanded = (bool)v,
                    typeof(bool));
                return xcq;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'McpViewModel.OpenAiClientConfigCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rP()
        {
            // Read-only command accessor cached in xcr. The reported type,
            // IAsyncRelayCommand<object>, means the bound command takes an object parameter and
            // exposes an asynchronous execution.
            return xcr ?? CreateBackupRow_OpenAiClientConfigCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateBackupRow_OpenAiClientConfigCommandInfo()
            {
                // The getter casts its argument to McpViewModel. Handing this accessor any other
                // source object makes the getter throw InvalidCastException rather than return
                // null.
                xcr = new Avalonia.Data.Core.ClrPropertyInfo(
                    "OpenAiClientConfigCommand",
                    static o => ((global::VelraNo.ViewModels.McpViewModel)o).OpenAiClientConfigCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<object>));
                return xcr;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'McpViewModel.CopyAiClientConfigCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rp()
        {
            // Built like rP but with its own field, xcs. The two accessors stay separate instances
            // even though both read McpViewModel and report IAsyncRelayCommand<object>.
            return xcs ?? CreateBackupRow_CopyAiClientConfigCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateBackupRow_CopyAiClientConfigCommandInfo()
            {
                // The property name string is what identifies this accessor to the binding system.
                // It has to stay equal to the member the getter lambda reads, or lookups by name
                // and the value actually read would disagree.
                xcs = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CopyAiClientConfigCommand",
                    static o => ((global::VelraNo.ViewModels.McpViewModel)o).CopyAiClientConfigCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<object>));
                return xcs;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'McpViewModel.CopyAiRuleCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rQ()
        {
            // Third read-only asynchronous command accessor on McpViewModel, cached in xct. Any
            // call after the first returns the cached object, even if the McpViewModel instance
            // behind a binding changes, because the accessor holds no instance.
            return xct ?? CreateBackupRow_CopyAiRuleCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateBackupRow_CopyAiRuleCommandInfo()
            {
                // The accessor stores only static lambdas and metadata. The McpViewModel to read
                // from is supplied as o on each get, so one cached accessor serves every
                // McpViewModel instance.
                xct = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CopyAiRuleCommand",
                    static o => ((global::VelraNo.ViewModels.McpViewModel)o).CopyAiRuleCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<object>));
                return xct;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'SubscriptionModel.UserPlanDiamondColor' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rq()
        {
            // Accessor for a string property on SubscriptionModel, cached in xcu. Unlike the
            // command accessors above it, this one is writable.
            return xcu ?? CreateBackupRow_UserPlanDiamondColorInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateBackupRow_UserPlanDiamondColorInfo()
            {
                // The setter casts with (string?)v. Null is stored as null, a string is stored
                // unchanged, and a boxed number throws InvalidCastException, because no conversion
                // to text happens here. typeof(string) is reported because a nullable annotation
                // is not part of the runtime type.
                xcu = new Avalonia.Data.Core.ClrPropertyInfo(
                    "UserPlanDiamondColor",
                    static o => ((global::VelraNo.Models.SubscriptionModel)o).UserPlanDiamondColor,
                    static (o, v) => ((global::VelraNo.Models.SubscriptionModel)o).UserPlanDiamondColor = (string?)v,
                    typeof(string));
                return xcu;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.GetAuthorizationFromCloudflaredCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rR()
        {
            // Read-only accessor cached in xcv. The reported IAsyncRelayCommand has no type
            // argument, which marks a command that takes no parameter.
            return xcv ?? CreateCloudflareConfigView_GetAuthorizationFromCloudflaredCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_GetAuthorizationFromCloudflaredCommandInfo()
            {
                // The getter reads from CloudflareConfigViewModel. Passing a
                // CloudflaredConfigModel, the type the next accessors use, would fail the cast.
                xcv = new Avalonia.Data.Core.ClrPropertyInfo(
                    "GetAuthorizationFromCloudflaredCommand",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).GetAuthorizationFromCloudflaredCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand));
                return xcv;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.ConfigModel' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rr()
        {
            // Returns the ConfigModel accessor for CloudflareConfigViewModel. Its value type,
            // CloudflaredConfigModel, is the source type the getters of rS, rs and ru cast to.
            return xcw ?? CreateCloudflareConfigView_ConfigModelInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_ConfigModelInfo()
            {
                // (CloudflaredConfigModel)v is a reference cast, so null passes through and is
                // stored even though the property type carries no nullable mark. An object of
                // another type throws InvalidCastException.
                xcw = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigModel",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).ConfigModel,
                    static (o, v) => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).ConfigModel = (global::VelraNo.Models.CloudflaredConfigModel)v,
                    typeof(global::VelraNo.Models.CloudflaredConfigModel));
                return xcw;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel.IsAuthorized' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rS()
        {
            // Cached in xcx. It reads IsAuthorized from CloudflaredConfigModel, not from the view
            // model.
            return xcx ?? CreateConfigModel_IsAuthorizedInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModel_IsAuthorizedInfo()
            {
                // The getter returns object, so each read boxes the bool into a new object. The
                // setter has to unbox it again with (bool)v.
                xcx = new Avalonia.Data.Core.ClrPropertyInfo(
                    "IsAuthorized",
                    static o => ((global::VelraNo.Models.CloudflaredConfigModel)o).IsAuthorized,
                    static (o, v) => ((global::VelraNo.Models.CloudflaredConfigModel)o).IsAuthorized = (bool)v,
                    typeof(bool));
                return xcx;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel.CloudflaredTunnelDomainList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rs()
        {
            // Collection accessor cached in xcy. The value can be any ObservableCollection of
            // CloudflaredTunnelDomainInfo, or null.
            return xcy ?? CreateConfigModel_CloudflaredTunnelDomainListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModel_CloudflaredTunnelDomainListInfo()
            {
                // The setter replaces the whole collection reference. Items added to or removed
                // from the existing collection do not go through this accessor; those changes are
                // raised by the ObservableCollection's own CollectionChanged event.
                xcy = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CloudflaredTunnelDomainList",
                    static o => ((global::VelraNo.Models.CloudflaredConfigModel)o).CloudflaredTunnelDomainList,
                    static (o, v) => ((global::VelraNo.Models.CloudflaredConfigModel)o).CloudflaredTunnelDomainList = (global::System.Collections.ObjectModel.ObservableCollection<VelraNo.Models.CloudflaredTunnelDomainInfo>?)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.CloudflaredTunnelDomainInfo>));
                return xcy;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.LocalDomainList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rT()
        {
            // LocalDomainList on CloudflareConfigViewModel, cached in xcz. FrpConfigViewModel and
            // NgrokConfigViewModel have same-named properties, but those use the separate fields
            // xdo and xeh because their source types differ.
            return xcz ?? CreateCloudflareConfigView_LocalDomainListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_LocalDomainListInfo()
            {
                // The element type has to match exactly. An ObservableCollection with a different
                // type argument is a distinct runtime type, so the setter cast would throw
                // InvalidCastException.
                xcz = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomainList",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).LocalDomainList,
                    static (o, v) => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).LocalDomainList = (global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>));
                return xcz;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflaredTunnelDomainInfo.LocalDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rt()
        {
            // Cached in xda. LocalDomain also appears on FrpDomainInfo and NgrokDomainInfo (SB,
            // Sk), and each of those has its own field and accessor because the getter casts to
            // one specific class.
            return xda ?? CreateCloudflaredTunnelDomainInfo_LocalDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflaredTunnelDomainInfo_LocalDomainInfo()
            {
                // Getter and setter both cast to CloudflaredTunnelDomainInfo. This accessor
                // therefore suits bindings whose source is an item of CloudflaredTunnelDomainList.
                xda = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomain",
                    static o => ((global::VelraNo.Models.CloudflaredTunnelDomainInfo)o).LocalDomain,
                    static (o, v) => ((global::VelraNo.Models.CloudflaredTunnelDomainInfo)o).LocalDomain = (string?)v,
                    typeof(string));
                return xda;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflaredTunnelDomainInfo.SubDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rU()
        {
            // Accessor for SubDomain, cached in xdb and built the same way as rt.
            return xdb ?? CreateCloudflaredTunnelDomainInfo_SubDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflaredTunnelDomainInfo_SubDomainInfo()
            {
                // Null and any string are stored as given by the (string?)v cast. Validating or
                // normalizing the subdomain text is left to the property itself.
                xdb = new Avalonia.Data.Core.ClrPropertyInfo(
                    "SubDomain",
                    static o => ((global::VelraNo.Models.CloudflaredTunnelDomainInfo)o).SubDomain,
                    static (o, v) => ((global::VelraNo.Models.CloudflaredTunnelDomainInfo)o).SubDomain = (string?)v,
                    typeof(string));
                return xdb;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel.PrimaryDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo ru()
        {
            // PrimaryDomain is read from CloudflaredConfigModel, not from a list item. The source
            // object is the model returned through rr.
            return xdc ?? CreateConfigModel_PrimaryDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModel_PrimaryDomainInfo()
            {
                // The field xdc is written before it is returned, so a second call takes the fast
                // path through the ?? check.
                xdc = new Avalonia.Data.Core.ClrPropertyInfo(
                    "PrimaryDomain",
                    static o => ((global::VelraNo.Models.CloudflaredConfigModel)o).PrimaryDomain,
                    static (o, v) => ((global::VelraNo.Models.CloudflaredConfigModel)o).PrimaryDomain = (string?)v,
                    typeof(string));
                return xdc;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.CopyTextCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rV()
        {
            // Command accessor cached in xdd, reporting IAsyncRelayCommand<object>. The parameter
            // it receives is untyped, so its type is checked only inside the command, not here.
            return xdd ?? CreateCloudflareConfigView_CopyTextCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_CopyTextCommandInfo()
            {
                // The getter reads CopyTextCommand anew on each call. If the view model swaps in a
                // different command object, the next read returns the new one.
                xdd = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CopyTextCommand",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).CopyTextCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IAsyncRelayCommand<object>));
                return xdd;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.OpenUrlCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rv()
        {
            // OpenUrlCommand on CloudflareConfigViewModel is a synchronous IRelayCommand<object>.
            // The OpenUrlCommand accessor in Sl is a different entry, typed with NgrokDomainInfo?.
            return xde ?? CreateCloudflareConfigView_OpenUrlCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_OpenUrlCommandInfo()
            {
                // The reported type tells the binding which command interface to expect; a null
                // setter leaves the property unassignable through bindings.
                xde = new Avalonia.Data.Core.ClrPropertyInfo(
                    "OpenUrlCommand",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).OpenUrlCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<object>));
                return xde;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.AddDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rW()
        {
            // Parameterless command accessor cached in xdf. IRelayCommand without a type argument
            // takes no typed parameter.
            return xdf ?? CreateCloudflareConfigView_AddDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_AddDomainInfoCommandInfo()
            {
                // Each command accessor gets its own static field, so xdf is filled independently
                // of every other accessor in the class.
                xdf = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AddDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).AddDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                return xdf;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CloudflareConfigView.DeleteDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rw()
        {
            // DeleteDomainInfoCommand takes a CloudflaredTunnelDomainInfo parameter. The ? in the
            // reported type is only an annotation, so the runtime type is
            // IRelayCommand<CloudflaredTunnelDomainInfo>.
            return xdg ?? CreateCloudflareConfigView_DeleteDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCloudflareConfigView_DeleteDomainInfoCommandInfo()
            {
                // Cached in xdg. The null setter follows the same read-only rule as the other
                // commands.
                xdg = new Avalonia.Data.Core.ClrPropertyInfo(
                    "DeleteDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.CloudflareConfigViewModel)o).DeleteDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::VelraNo.Models.CloudflaredTunnelDomainInfo?>));
                return xdg;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rX()
        {
            // ConfigModel on FrpConfigViewModel, cached in xdh. The same name on the Cloudflare,
            // Ngrok and Pinggy view models uses xcw, xee and xeo instead.
            return xdh ?? CreateConfigModelInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModelInfo()
            {
                // The value type here is FrpConfigModel, the source type the getters of rx, rY,
                // ry, rz and SA cast to.
                xdh = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigModel",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).ConfigModel,
                    static (o, v) => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).ConfigModel = (global::VelraNo.Models.FrpConfigModel)v,
                    typeof(global::VelraNo.Models.FrpConfigModel));
                return xdh;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ServerAddress' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rx()
        {
            // Accessor for ServerAddress on FrpConfigModel, cached in xdi.
            return xdi ?? CreateServerAddressInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateServerAddressInfo()
            {
                // A null assignment is accepted by the (string?)v cast and stored as null.
                xdi = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ServerAddress",
                    static o => ((global::VelraNo.Models.FrpConfigModel)o).ServerAddress,
                    static (o, v) => ((global::VelraNo.Models.FrpConfigModel)o).ServerAddress = (string?)v,
                    typeof(string));
                return xdi;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ServerPort' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rY()
        {
            // ServerPort is reported as string, so a value such as "7000" passes through as text.
            // A boxed int would fail the setter's cast, because this accessor converts nothing.
            return xdj ?? CreateServerPortInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateServerPortInfo()
            {
                // Cached in xdj. The accessor itself places no limit on the text it stores, such
                // as a range check or digits-only rule.
                xdj = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ServerPort",
                    static o => ((global::VelraNo.Models.FrpConfigModel)o).ServerPort,
                    static (o, v) => ((global::VelraNo.Models.FrpConfigModel)o).ServerPort = (string?)v,
                    typeof(string));
                return xdj;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'AuthToken' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo ry()
        {
            // AuthToken on FrpConfigModel, cached in xdk. SJ reads a same-named property on
            // NgrokConfigModel through the separate field xef.
            return xdk ?? CreateAuthTokenInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateAuthTokenInfo()
            {
                // The getter returns the stored string as is. This accessor does nothing to mask
                // or hide the value it hands to the binding.
                xdk = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AuthToken",
                    static o => ((global::VelraNo.Models.FrpConfigModel)o).AuthToken,
                    static (o, v) => ((global::VelraNo.Models.FrpConfigModel)o).AuthToken = (string?)v,
                    typeof(string));
                return xdk;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpConfigView.IsExpandedExample' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rZ()
        {
            // IsExpandedExample lives on FrpConfigViewModel, not on FrpConfigModel, so its binding
            // source is the view model even though nearby accessors read the model.
            return xdl ?? CreateFrpConfigView_IsExpandedExampleInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpConfigView_IsExpandedExampleInfo()
            {
                // Like the other bool setters, (bool)v rejects null and non-bool values with an
                // exception, so the value written must already be a bool.
                xdl = new Avalonia.Data.Core.ClrPropertyInfo(
                    "IsExpandedExample",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).IsExpandedExample,
                    static (o, v) => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).IsExpandedExample = (bool)v,
                    typeof(bool));
                return xdl;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ExampleConfigContent' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo rz()
        {
            // ExampleConfigContent is read from FrpConfigModel and cached in xdm.
            return xdm ?? CreateExampleConfigContentInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateExampleConfigContentInfo()
            {
                // The setter makes the text writable through two-way bindings; without it, edits
                // in a bound control could not reach the model.
                xdm = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ExampleConfigContent",
                    static o => ((global::VelraNo.Models.FrpConfigModel)o).ExampleConfigContent,
                    static (o, v) => ((global::VelraNo.Models.FrpConfigModel)o).ExampleConfigContent = (string?)v,
                    typeof(string));
                return xdm;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpDomainInfoList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SA()
        {
            // Accessor for FrpDomainInfoList, cached in xdn. Its items are FrpDomainInfo objects,
            // the source type used by SB, Sb and Sc.
            return xdn ?? CreateFrpDomainInfoListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpDomainInfoListInfo()
            {
                // Like rs, the setter swaps the list reference. Per-item changes bypass this
                // accessor.
                xdn = new Avalonia.Data.Core.ClrPropertyInfo(
                    "FrpDomainInfoList",
                    static o => ((global::VelraNo.Models.FrpConfigModel)o).FrpDomainInfoList,
                    static (o, v) => ((global::VelraNo.Models.FrpConfigModel)o).FrpDomainInfoList = (global::System.Collections.ObjectModel.ObservableCollection<VelraNo.Models.FrpDomainInfo>?)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.FrpDomainInfo>));
                return xdn;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpConfigView.LocalDomainList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sa()
        {
            // LocalDomainList on FrpConfigViewModel, cached in xdo, with the same element type
            // ComboItemModel<string> as SC.
            return xdo ?? CreateFrpConfigView_LocalDomainListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpConfigView_LocalDomainListInfo()
            {
                // The setter casts without a nullable mark, but being a reference cast it still
                // lets null through.
                xdo = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomainList",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).LocalDomainList,
                    static (o, v) => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).LocalDomainList = (global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>));
                return xdo;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'LocalDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SB()
        {
            // LocalDomain for FrpDomainInfo items, cached in xdp.
            return xdp ?? CreateLocalDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateLocalDomainInfo()
            {
                // Each accessor's getter reads only one property. Binding a different property of
                // FrpDomainInfo needs its own accessor, such as Sb or Sc.
                xdp = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomain",
                    static o => ((global::VelraNo.Models.FrpDomainInfo)o).LocalDomain,
                    static (o, v) => ((global::VelraNo.Models.FrpDomainInfo)o).LocalDomain = (string?)v,
                    typeof(string));
                return xdp;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ExternalDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sb()
        {
            // ExternalDomain on FrpDomainInfo, cached in xdq. SL handles the same name for
            // NgrokDomainInfo.
            return xdq ?? CreateExternalDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateExternalDomainInfo()
            {
                // Null or any string is stored through the (string?)v cast. No format check
                // happens here.
                xdq = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ExternalDomain",
                    static o => ((global::VelraNo.Models.FrpDomainInfo)o).ExternalDomain,
                    static (o, v) => ((global::VelraNo.Models.FrpDomainInfo)o).ExternalDomain = (string?)v,
                    typeof(string));
                return xdq;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpConfigView.PublicCaCertList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SC()
        {
            // PublicCaCertList on FrpConfigViewModel, cached in xdr. It shares the
            // ObservableCollection<ComboItemModel<string>> type of Sa.
            return xdr ?? CreateFrpConfigView_PublicCaCertListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpConfigView_PublicCaCertListInfo()
            {
                // Because the generic argument must match exactly, a list of another item type
                // fails the setter's cast.
                xdr = new Avalonia.Data.Core.ClrPropertyInfo(
                    "PublicCaCertList",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).PublicCaCertList,
                    static (o, v) => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).PublicCaCertList = (global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>));
                return xdr;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpDomainInfo.CertFile' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sc()
        {
            // CertFile on FrpDomainInfo, cached in xds.
            return xds ?? CreateFrpDomainInfo_CertFileInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpDomainInfo_CertFileInfo()
            {
                // Stored as plain text through (string?)v. The accessor does not check that the
                // text names an existing file.
                xds = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CertFile",
                    static o => ((global::VelraNo.Models.FrpDomainInfo)o).CertFile,
                    static (o, v) => ((global::VelraNo.Models.FrpDomainInfo)o).CertFile = (string?)v,
                    typeof(string));
                return xds;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpConfigView.AddFrpDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SD()
        {
            // AddFrpDomainInfoCommand on FrpConfigViewModel, cached in xdt. SM holds a same-named
            // command on NgrokConfigViewModel.
            return xdt ?? CreateFrpConfigView_AddFrpDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpConfigView_AddFrpDomainInfoCommandInfo()
            {
                // Parameterless IRelayCommand, read-only through the null setter.
                xdt = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AddFrpDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).AddFrpDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                return xdt;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'FrpConfigView.DeleteFrpDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sd()
        {
            // DeleteFrpDomainInfoCommand takes an FrpDomainInfo parameter, and the nullable mark
            // does not change its runtime type.
            return xdu ?? CreateFrpConfigView_DeleteFrpDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateFrpConfigView_DeleteFrpDomainInfoCommandInfo()
            {
                // Cached in xdu. The getter cast ties it to FrpConfigViewModel.
                xdu = new Avalonia.Data.Core.ClrPropertyInfo(
                    "DeleteFrpDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.FrpConfigViewModel)o).DeleteFrpDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::VelraNo.Models.FrpDomainInfo?>));
                return xdu;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatMenus' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SE()
        {
            // NatMenus on NatViewModel, cached in xdv. It is an ObservableCollection of
            // SubNavItemModel that may be null.
            return xdv ?? CreateNatMenusInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatMenusInfo()
            {
                // The setter replaces the whole menu list reference and passes null through
                // unchanged.
                xdv = new Avalonia.Data.Core.ClrPropertyInfo(
                    "NatMenus",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).NatMenus,
                    static (o, v) => ((global::VelraNo.ViewModels.NatViewModel)o).NatMenus = (global::System.Collections.ObjectModel.ObservableCollection<VelraNo.Models.SubNavItemModel>?)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.SubNavItemModel>));
                return xdv;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatViewModel.IsNatGroupExpanded' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Se()
        {
            // IsNatGroupExpanded is a bool on NatViewModel, cached in xdw.
            return xdw ?? CreateNatViewModel_IsNatGroupExpandedInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatViewModel_IsNatGroupExpandedInfo()
            {
                // A null or non-bool value makes (bool)v throw, so the value written must be a
                // real bool.
                xdw = new Avalonia.Data.Core.ClrPropertyInfo(
                    "IsNatGroupExpanded",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).IsNatGroupExpanded,
                    static (o, v) => ((global::VelraNo.ViewModels.NatViewModel)o).IsNatGroupExpanded = (bool)v,
                    typeof(bool));
                return xdw;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatView.MenuItemSelectedCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SF()
        {
            // MenuItemSelectedCommand is an IRelayCommand<object>, so any parameter type is passed
            // through to the command.
            return xdx ?? CreateNatView_MenuItemSelectedCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatView_MenuItemSelectedCommandInfo()
            {
                // Cached in xdx. It is read-only because of the null setter.
                xdx = new Avalonia.Data.Core.ClrPropertyInfo(
                    "MenuItemSelectedCommand",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).MenuItemSelectedCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<object>));
                return xdx;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatViewModel.ServiceName' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sf()
        {
            // ServiceName is a string on NatViewModel, cached in xdy, and writable.
            return xdy ?? CreateNatViewModel_ServiceNameInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatViewModel_ServiceNameInfo()
            {
                // Null is allowed and stored through the (string?)v cast.
                xdy = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ServiceName",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).ServiceName,
                    static (o, v) => ((global::VelraNo.ViewModels.NatViewModel)o).ServiceName = (string?)v,
                    typeof(string));
                return xdy;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatView.StartedCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SG()
        {
            // StartedCommand is typed IRelayCommand<bool>, so its parameter is a bool rather than
            // an untyped object.
            return xdz ?? CreateNatView_StartedCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatView_StartedCommandInfo()
            {
                // Cached in xdz. Read-only through the null setter.
                xdz = new Avalonia.Data.Core.ClrPropertyInfo(
                    "StartedCommand",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).StartedCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<bool>));
                return xdz;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatView.StopedCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sg()
        {
            // StopedCommand, spelled as declared, is also an IRelayCommand<bool> and is cached in
            // xea.
            return xea ?? CreateNatView_StopedCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatView_StopedCommandInfo()
            {
                // The name string matches the property spelling exactly, which is what lets
                // lookups by name find this accessor.
                xea = new Avalonia.Data.Core.ClrPropertyInfo(
                    "StopedCommand",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).StopedCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<bool>));
                return xea;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatView.ConfigResetedCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SH()
        {
            // ConfigResetedCommand, spelled as declared, is a parameterless IRelayCommand cached
            // in xeb.
            return xeb ?? CreateNatView_ConfigResetedCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatView_ConfigResetedCommandInfo()
            {
                // Same read-only command shape as SH's neighbor Sh, but each has its own field.
                xeb = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigResetedCommand",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).ConfigResetedCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                return xeb;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NatView.ConfigSavedCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sh()
        {
            // ConfigSavedCommand, parameterless, cached in xec.
            return xec ?? CreateNatView_ConfigSavedCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNatView_ConfigSavedCommandInfo()
            {
                // The getter reads the command from NatViewModel each time it is called.
                xec = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigSavedCommand",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).ConfigSavedCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                return xec;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'CurrentPage' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SI()
        {
            // CurrentPage is typed object on NatViewModel and cached in xed.
            return xed ?? CreateCurrentPageInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateCurrentPageInfo()
            {
                // The setter's (object?)v cast accepts any value, including null, so it can never
                // throw. The reported type object gives the binding no narrower type to convert
                // to.
                xed = new Avalonia.Data.Core.ClrPropertyInfo(
                    "CurrentPage",
                    static o => ((global::VelraNo.ViewModels.NatViewModel)o).CurrentPage,
                    static (o, v) => ((global::VelraNo.ViewModels.NatViewModel)o).CurrentPage = (object?)v,
                    typeof(object));
                return xed;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokConfigView.ConfigModel' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Si()
        {
            // ConfigModel on NgrokConfigViewModel, cached in xee. Its value, NgrokConfigModel, is
            // the source type for SJ and Sj.
            return xee ?? CreateNgrokConfigView_ConfigModelInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokConfigView_ConfigModelInfo()
            {
                // A reference cast, so null is stored and a value of another type throws
                // InvalidCastException.
                xee = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigModel",
                    static o => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).ConfigModel,
                    static (o, v) => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).ConfigModel = (global::VelraNo.Models.NgrokConfigModel)v,
                    typeof(global::VelraNo.Models.NgrokConfigModel));
                return xee;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel.AuthToken' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SJ()
        {
            // AuthToken on NgrokConfigModel, cached in xef, kept apart from the FrpConfigModel
            // accessor in ry.
            return xef ?? CreateConfigModel_AuthTokenInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModel_AuthTokenInfo()
            {
                // Writable string through (string?)v, with no conversion.
                xef = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AuthToken",
                    static o => ((global::VelraNo.Models.NgrokConfigModel)o).AuthToken,
                    static (o, v) => ((global::VelraNo.Models.NgrokConfigModel)o).AuthToken = (string?)v,
                    typeof(string));
                return xef;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'ConfigModel.NgrokDomainInfoList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sj()
        {
            // NgrokDomainInfoList, cached in xeg. Its items are NgrokDomainInfo, the source type
            // for Sk, SL and the commands Sl and Sm.
            return xeg ?? CreateConfigModel_NgrokDomainInfoListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateConfigModel_NgrokDomainInfoListInfo()
            {
                // As with the other list setters, only reference replacement goes through here.
                xeg = new Avalonia.Data.Core.ClrPropertyInfo(
                    "NgrokDomainInfoList",
                    static o => ((global::VelraNo.Models.NgrokConfigModel)o).NgrokDomainInfoList,
                    static (o, v) => ((global::VelraNo.Models.NgrokConfigModel)o).NgrokDomainInfoList = (global::System.Collections.ObjectModel.ObservableCollection<VelraNo.Models.NgrokDomainInfo>?)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.NgrokDomainInfo>));
                return xeg;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokConfigView.LocalDomainList' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SK()
        {
            // LocalDomainList on NgrokConfigViewModel, cached in xeh.
            return xeh ?? CreateNgrokConfigView_LocalDomainListInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokConfigView_LocalDomainListInfo()
            {
                // The exact element type ComboItemModel<string> is required by the setter cast.
                xeh = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomainList",
                    static o => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).LocalDomainList,
                    static (o, v) => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).LocalDomainList = (global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>)v,
                    typeof(global::System.Collections.ObjectModel.ObservableCollection<global::VelraNo.Models.ComboItemModel<string>>));
                return xeh;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokDomainInfo.LocalDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sk()
        {
            // LocalDomain for NgrokDomainInfo items, cached in xei.
            return xei ?? CreateNgrokDomainInfo_LocalDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokDomainInfo_LocalDomainInfo()
            {
                // Stores null or a string unchanged.
                xei = new Avalonia.Data.Core.ClrPropertyInfo(
                    "LocalDomain",
                    static o => ((global::VelraNo.Models.NgrokDomainInfo)o).LocalDomain,
                    static (o, v) => ((global::VelraNo.Models.NgrokDomainInfo)o).LocalDomain = (string?)v,
                    typeof(string));
                return xei;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokDomainInfo.ExternalDomain' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SL()
        {
            // ExternalDomain for NgrokDomainInfo, cached in xej.
            return xej ?? CreateNgrokDomainInfo_ExternalDomainInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokDomainInfo_ExternalDomainInfo()
            {
                // Getter and setter both cast to NgrokDomainInfo, so this accessor is only valid
                // on those items.
                xej = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ExternalDomain",
                    static o => ((global::VelraNo.Models.NgrokDomainInfo)o).ExternalDomain,
                    static (o, v) => ((global::VelraNo.Models.NgrokDomainInfo)o).ExternalDomain = (string?)v,
                    typeof(string));
                return xej;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokConfigView.OpenUrlCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sl()
        {
            // OpenUrlCommand on NgrokConfigViewModel takes an NgrokDomainInfo parameter, unlike
            // rv, whose command takes object.
            return xek ?? CreateNgrokConfigView_OpenUrlCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokConfigView_OpenUrlCommandInfo()
            {
                // Cached in xek and read-only.
                xek = new Avalonia.Data.Core.ClrPropertyInfo(
                    "OpenUrlCommand",
                    static o => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).OpenUrlCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::VelraNo.Models.NgrokDomainInfo?>));
                return xek;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokConfigView.AddFrpDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SM()
        {
            // AddFrpDomainInfoCommand on NgrokConfigViewModel, cached in xel. It is a
            // parameterless IRelayCommand.
            return xel ?? CreateNgrokConfigView_AddFrpDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokConfigView_AddFrpDomainInfoCommandInfo()
            {
                // The getter casts to NgrokConfigViewModel, so this accessor cannot stand in for
                // SD on FrpConfigViewModel even though the property name matches.
                xel = new Avalonia.Data.Core.ClrPropertyInfo(
                    "AddFrpDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).AddFrpDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand));
                return xel;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'NgrokConfigView.DeleteFrpDomainInfoCommand' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sm()
        {
            // DeleteFrpDomainInfoCommand on NgrokConfigViewModel takes an NgrokDomainInfo, not an
            // FrpDomainInfo as in Sd.
            return xem ?? CreateNgrokConfigView_DeleteFrpDomainInfoCommandInfo();
            static Avalonia.Data.Core.IPropertyInfo CreateNgrokConfigView_DeleteFrpDomainInfoCommandInfo()
            {
                // Cached in xem. Read-only through the null setter.
                xem = new Avalonia.Data.Core.ClrPropertyInfo(
                    "DeleteFrpDomainInfoCommand",
                    static o => ((global::VelraNo.ViewModels.NgrokConfigViewModel)o).DeleteFrpDomainInfoCommand, 
                    null,
                    typeof(global::CommunityToolkit.Mvvm.Input.IRelayCommand<global::VelraNo.Models.NgrokDomainInfo?>));
                return xem;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'PinggyConfigView.IsPasswordVisible' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo SN()
        {
            // IsPasswordVisible is a bool on PinggyConfigViewModel, cached in xen.
            return xen ?? CreatePinggyConfigView_IsPasswordVisibleInfo();
            static Avalonia.Data.Core.IPropertyInfo CreatePinggyConfigView_IsPasswordVisibleInfo()
            {
                // Two-way writes have to supply a real bool, or the (bool)v unboxing throws.
                xen = new Avalonia.Data.Core.ClrPropertyInfo(
                    "IsPasswordVisible",
                    static o => ((global::VelraNo.ViewModels.PinggyConfigViewModel)o).IsPasswordVisible,
                    static (o, v) => ((global::VelraNo.ViewModels.PinggyConfigViewModel)o).IsPasswordVisible = (bool)v,
                    typeof(bool));
                return xen;
            }
        }

        /// <summary>
        /// Gets the binding accessor for the 'PinggyConfigView.ConfigModel' property.
        /// </summary>
        public static Avalonia.Data.Core.IPropertyInfo Sn()
        {
            // ConfigModel on PinggyConfigViewModel, cached in xeo, whose value type is
            // PinggyConfigModel.
            return xeo ?? CreatePinggyConfigView_ConfigModelInfo();
            static Avalonia.Data.Core.IPropertyInfo CreatePinggyConfigView_ConfigModelInfo()
            {
                // A reference cast in the setter, so null is stored and a value of a different
                // type throws InvalidCastException.
                xeo = new Avalonia.Data.Core.ClrPropertyInfo(
                    "ConfigModel",
                    static o => ((global::VelraNo.ViewModels.PinggyConfigViewModel)o).ConfigModel,
                    static (o, v) => ((global::VelraNo.ViewModels.PinggyConfigViewModel)o).ConfigModel = (global::VelraNo.Models.PinggyConfigModel)v,
                    typeof(global::VelraNo.Models.PinggyConfigModel));
                // The stored instance is returned, so later calls to Sn reuse it through the ??
                // check.
                return xeo;
            }
        }
    }
}
#pragma warning restore
#nullable restore
