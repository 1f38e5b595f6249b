/*
 * Builds the main navigation list once, during construction, and then hands out the same array
 * through MainMenus. LoadMainMenus walks a fixed table of rows, runs each row's view model
 * factory, and wraps the result with the row's strings in a MainNavItemModel. A factory that
 * throws does not stop the load: its row is still added, but with a placeholder view model that
 * shows the stack trace.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using VelraNo.Models;
using VelraNo.ViewModels;

namespace VelraNo.Data
{
    public class MainNavMenuData
    {
        /// <summary>
        /// Filled once by the constructor and never reassigned; MainMenus returns this same
        /// instance, so all callers share its elements.
        /// </summary>
        private readonly MainNavItemModel[] _mainMenus;

        public MainNavItemModel[] MainMenus
        {
            get { return _mainMenus; }
        }

        public MainNavMenuData(ILogger<MainNavMenuData> logger = null)
        {
            // Every factory runs here, so constructing this object also constructs all the view
            // models up front.
            _mainMenus = LoadMainMenus();
        }

        private MainNavItemModel[] LoadMainMenus()
        {
            var models = new List<MainNavItemModel>();

            // Each row holds a first string, an optional second string, a label and a factory;
            // only one row sets the second string. The MainNavItemModel constructor below takes
            // them in the order Item1, Item3, view model, Item2.
            var menus = new (string, string, string, Func<ViewModelBase>)[] {
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_DASHBOARD, () => new DashboardViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Projects, () => new WebsiteViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_DNS, () => new DnsViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_SSL, () => new SslViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Databases, () => new DatabaseViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Language_Runtime, () => new LanguageViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Email_Delivery, () => new MailViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Web_Server, () => new WebServiceViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_NAT, () => new NatViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_AI_MODELS, () => new AiViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_AI_Gateway, () => new AiGatewayViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", "<<BASKERVILLE_TOC_LIST_EXAMPLE>>", Translations.L2_MCP, () => new McpViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_SEARCH, () => new SearchViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_COS, () => new CosViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Backup, () => new BackupViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Services, () => new ServiceViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Diag, () => new DiagnosticsViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_Settings, () => new SettingViewModel()),
                ("<<BASKERVILLE_TOC_LIST_EXAMPLE>>", null, Translations.L2_About, () => new AboutViewModel()),
            };

            foreach (var menu in menus)
            {
                try 
                {
                    var viewModel = menu.Item4();
                    models.Add(new MainNavItemModel(menu.Item1, menu.Item3, viewModel, menu.Item2));
                } 
                catch (Exception ex) 
                {
                    // The fallback keeps the row's strings but appends a debug suffix to the
                    // label. It swaps in UnderConstructionViewModel, whose message is another
                    // Translations text followed by the exception's stack trace.
                    models.Add(new MainNavItemModel
                    (
                        menu.Item1,
                        menu.Item3 + Translations.L2_Used_For_Debug_2, 
                        new UnderConstructionViewModel() { ShowMessage = Translations.L2_Used_For_Debug_3 + ex.StackTrace},
                        menu.Item2
                    ));
                }
            }

            // Both paths add exactly one entry per row, so the array matches the table's order and
            // length.
            return models.ToArray();
        }

    }
}
