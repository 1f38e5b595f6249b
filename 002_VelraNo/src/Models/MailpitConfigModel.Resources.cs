namespace VelraNo.Models;

// Values of the Mailpit settings (MailpitConfigModel): mail max-age choices, spam-check methods,
// POP3 / relay defaults and relay authentication methods.
internal static class Resources
{
    public const string Px = "";

    // --max-age
    public const string MailpitSurvivalTenMinutes = "10m";
    public const string MailpitSurvivalFifteenMinutes = "15m";
    public const string MailpitSurvivalHalfHour = "30m";
    public const string MailpitSurvivalOneHour = "1h";
    public const string Un = "12h";
    public const string MailpitSurvivalOneDay = "1d";
    public const string MailpitSurvivalThreeDays = "3d";
    public const string MailpitSurvivalWeekly = "7d";
    public const string MailpitSurvivalMonthly = "30d";

    // Spam check: the Postmark online service, or a SpamAssassin server (needs host and port)
    public const string MailpitMethodSpamassassin = "postmark";
    public const string MailpitMethodSpamassassinMethod = "spamassassin";

    public const string MailpitPop3PortDefault = "1110";
    public const string MailpitRelayPortDefault = "587";

    // --smtp-relay auth
    public const string MailpitRelayAuthenticationDefault = "none";
    public const string MailpitRelayAuthPlain = "plain";
    public const string MailpitRelayAuthLogin = "login";
    public const string MailpitRelayAuthCramMd5 = "cram-md5";
}
