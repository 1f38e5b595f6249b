namespace VelraNo.ViewModels.AiGatewayItems
{
    // The clients whose card carries a gateway onboarding record (the Clients page's card list names these four).
    public enum AiGatewayOnboardingClientKind
    {
        ClaudeCode,
        Codex,
        QwenCode,
        KimiCli,
    }
}
