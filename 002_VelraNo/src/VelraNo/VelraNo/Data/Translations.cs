namespace VelraNo.Data
{
    /// <summary>
    /// Page titles of the main navigation (MainNavMenuData), in plain English.
    /// </summary>
    public static partial class Translations
    {
        public const string L2_DASHBOARD = "Dashboard";
        public const string L2_Projects = "Projects";
        public const string L2_DNS = "DNS";
        public const string L2_SSL = "SSL";
        public const string L2_Databases = "Databases";
        public const string L2_Language_Runtime = "Language Runtime";
        public const string L2_Email_Delivery = "Email Delivery";
        public const string L2_Web_Server = "Web Server";
        public const string L2_NAT = "NAT";
        public const string L2_AI_MODELS = "AI Models";
        public const string L2_AI_Gateway = "AI Gateway";
        public const string L2_MCP = "MCP";
        public const string L2_SEARCH = "Search";
        public const string L2_COS = "COS";
        public const string L2_Backup = "Backup";
        public const string L2_Services = "Services";
        public const string L2_Diag = "Diagnostics";
        public const string L2_Settings = "Settings";
        public const string L2_About = "About";

        // Debug fallback when a page's view model cannot be created:
        // _2 is appended to the menu title, _3 starts the message shown on the fallback page (followed by the stack trace).
        public const string L2_Used_For_Debug_2 = " (failed to load)";
        public const string L2_Used_For_Debug_3 = "This page failed to load. Stack trace:\n";
    }
}
