namespace VelraNo;

public static partial class Constants
{
    public static partial class Translations
    {
        // Language keys of the setup wizard's completion step (Assets/Strings/*.json)
        public static class Onboarding
        {
            public const string CompletionTitle = "gui.guide.completion.title";
            public const string CompletionDescription = "gui.guide.completion.description";
            public const string CompletionThankYou = "gui.guide.completion.thank_you";
            public const string CompletionNextSteps = "gui.guide.completion.next_steps";
            public const string CompletionInstalledSoftware = "gui.guide.completion.installed_software";
            public const string CompletionAllServicesRunning = "gui.guide.completion.all_services_running";
        }
    }

    // app_metadata keys written when the setup wizard finishes (the same keys as InitializationWizardViewModel.Complete)
    public static class BannerMetadataKeys
    {
        public const string UserRole = "onboarding_selected_role";
        public const string LastUpdate = "initialization_completed";
    }
}
