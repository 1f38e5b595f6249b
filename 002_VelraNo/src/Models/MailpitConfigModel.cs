/*
 * Holds the settings for a Mailpit instance, along with fixed option lists for the drop-down
 * fields. These settings cover retention, SpamAssassin checking, a webhook, the SMTP listener,
 * POP3 and an SMTP relay. Each settable property keeps a backing field and raises PropertyChanged
 * through ObservableObject only when the new value differs from the stored one. The one piece of
 * logic that links properties is in the Method setter, which works out IsShowMethodConfig from
 * Method and EnableSpamAssassin. The three option lists are excluded from System.Text.Json
 * serialization, so a serialized model carries the chosen values but not the lists of choices.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace VelraNo.Models;

public class MailpitConfigModel : ObservableObject
{
    /// <summary>
    /// Defaults to 500. The setter stores any int, including zero or a negative number, without a
    /// range check.
    /// </summary>
    private int _MaxMailNum = 500;
    public int MaxMailNum
    {
        get { return _MaxMailNum; }
        set
        {
            // Comparing first makes assigning the current value a no-op that raises no
            // PropertyChanged. Every setter in this class follows this pattern, and for strings
            // the comparison is by value.
            if (_MaxMailNum != value)
            {
                _MaxMailNum = value;
                OnPropertyChanged(nameof(MaxMailNum));
            }
        }
    }

    /// <summary>
    /// Starts as the monthly entry, which is also an item in SurvivalTimeList, so the initial value
    /// matches one of the listed choices.
    /// </summary>
    private string _MaxSurvivalTime = Resources.MailpitSurvivalMonthly;
    public string MaxSurvivalTime
    {
        get { return _MaxSurvivalTime; }
        set
        {
            if (_MaxSurvivalTime != value)
            {
                _MaxSurvivalTime = value;
                OnPropertyChanged(nameof(MaxSurvivalTime));
            }
        }
    }

    /// <summary>
    /// Off by default. Changing this flag alone does not recompute IsShowMethodConfig, which is
    /// updated only when Method is assigned a new value.
    /// </summary>
    private bool _EnableSpamAssassin = false;
    public bool EnableSpamAssassin
    {
        get { return _EnableSpamAssassin; }
        set
        {
            if (_EnableSpamAssassin != value)
            {
                _EnableSpamAssassin = value;
                OnPropertyChanged(nameof(EnableSpamAssassin));
            }
        }
    }

    /// <summary>
    /// Defaults to the first MethodList entry. The default is set on the field, so the setter logic
    /// does not run at construction and IsShowMethodConfig keeps its own initial value.
    /// </summary>
    private string _Method = Resources.MailpitMethodSpamassassin;
    public string Method
    {
        get { return _Method; }
        set
        {
            if (_Method != value)
            {
                _Method = value;
                // PropertyChanged for Method fires before IsShowMethodConfig is updated, so a
                // handler reacting to Method still reads the previous flag.
                OnPropertyChanged(nameof(Method));

                // A null or empty Method is still stored and announced, but IsShowMethodConfig is
                // left as it was.
                if (!string.IsNullOrEmpty(value))
                {
                    // The flag is true only when SpamAssassin is enabled and the second MethodList
                    // entry is chosen. With EnableSpamAssassin false and that entry, the result is
                    // false; with EnableSpamAssassin true and the first entry, it is also false.
                    if (EnableSpamAssassin && value == Resources.MailpitMethodSpamassassinMethod)
                    {
                        IsShowMethodConfig = true;
                    }
                    else
                    {
                        IsShowMethodConfig = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts true even though EnableSpamAssassin starts false. Only a later Method assignment
    /// brings it in line with the rule in the Method setter.
    /// </summary>
    private bool _IsShowMethodConfig = true;
    public bool IsShowMethodConfig
    {
        get { return _IsShowMethodConfig; }
        set
        {
            if (_IsShowMethodConfig != value)
            {
                _IsShowMethodConfig = value;
                OnPropertyChanged(nameof(IsShowMethodConfig));
            }
        }
    }

    /// <summary>
    /// Starts from Resources.Px, the same initial value as SpamAssassinPort.
    /// </summary>
    private string _SpamAssassinIp = Resources.Px;
    public string SpamAssassinIp
    {
        get { return _SpamAssassinIp; }
        set
        {
            if (_SpamAssassinIp != value)
            {
                _SpamAssassinIp = value;
                OnPropertyChanged(nameof(SpamAssassinIp));
            }
        }
    }

    /// <summary>
    /// Ports in this class are held as strings, so any text is kept as entered, with no parsing or
    /// range check in this model.
    /// </summary>
    private string _SpamAssassinPort = Resources.Px;
    public string SpamAssassinPort
    {
        get { return _SpamAssassinPort; }
        set
        {
            if (_SpamAssassinPort != value)
            {
                _SpamAssassinPort = value;
                OnPropertyChanged(nameof(SpamAssassinPort));
            }
        }
    }

    /// <summary>
    /// Null until set. The nullable string properties here have no default, and their setters
    /// accept null.
    /// </summary>
    private string? _WebhookUrl;
    public string? WebhookUrl
    {
        get { return _WebhookUrl; }
        set
        {
            if (_WebhookUrl != value)
            {
                _WebhookUrl = value;
                OnPropertyChanged(nameof(WebhookUrl));
            }
        }
    }

    /// <summary>
    /// Defaults to 1 and, like the other int settings, accepts any value.
    /// </summary>
    private int _WebhookLimit = 1;
    public int WebhookLimit
    {
        get { return _WebhookLimit; }
        set
        {
            if (_WebhookLimit != value)
            {
                _WebhookLimit = value;
                OnPropertyChanged(nameof(WebhookLimit));
            }
        }
    }

    private string? _SmtpPort;
    public string? SmtpPort
    {
        get { return _SmtpPort; }
        set
        {
            if (_SmtpPort != value)
            {
                _SmtpPort = value;
                OnPropertyChanged(nameof(SmtpPort));
            }
        }
    }

    /// <summary>
    /// StartTls and SslTls are independent flags, and nothing in this model stops both from being
    /// true at once.
    /// </summary>
    private bool _SmtpStartTls = false;
    public bool SmtpStartTls
    {
        get { return _SmtpStartTls; }
        set
        {
            if (_SmtpStartTls != value)
            {
                _SmtpStartTls = value;
                OnPropertyChanged(nameof(SmtpStartTls));
            }
        }
    }

    private bool _SmtpSslTls = false;
    public bool SmtpSslTls
    {
        get { return _SmtpSslTls; }
        set
        {
            if (_SmtpSslTls != value)
            {
                _SmtpSslTls = value;
                OnPropertyChanged(nameof(SmtpSslTls));
            }
        }
    }

    private string? _SmtpUser;
    public string? SmtpUser
    {
        get { return _SmtpUser; }
        set
        {
            if (_SmtpUser != value)
            {
                _SmtpUser = value;
                OnPropertyChanged(nameof(SmtpUser));
            }
        }
    }

    private string? _SmtpPassword;
    public string? SmtpPassword
    {
        get { return _SmtpPassword; }
        set
        {
            if (_SmtpPassword != value)
            {
                _SmtpPassword = value;
                OnPropertyChanged(nameof(SmtpPassword));
            }
        }
    }

    /// <summary>
    /// Defaults to 100, with no lower or upper bound enforced.
    /// </summary>
    private int _MaxRecipients = 100;
    public int MaxRecipients
    {
        get { return _MaxRecipients; }
        set
        {
            if (_MaxRecipients != value)
            {
                _MaxRecipients = value;
                OnPropertyChanged(nameof(MaxRecipients));
            }
        }
    }

    /// <summary>
    /// A free-form string. This model does no splitting or validation of the recipients it lists.
    /// </summary>
    private string? _AllowRecipients;
    public string? AllowRecipients
    {
        get { return _AllowRecipients; }
        set
        {
            if (_AllowRecipients != value)
            {
                _AllowRecipients = value;
                OnPropertyChanged(nameof(AllowRecipients));
            }
        }
    }

    private bool _EnablePop3 = false;
    public bool EnablePop3
    {
        get { return _EnablePop3; }
        set
        {
            if (_EnablePop3 != value)
            {
                _EnablePop3 = value;
                OnPropertyChanged(nameof(EnablePop3));
            }
        }
    }

    /// <summary>
    /// Starts from a resource default, while the POP3 credentials start null. The port is kept even
    /// when EnablePop3 is false, because no property here depends on that switch.
    /// </summary>
    private string _Pop3Port = Resources.MailpitPop3PortDefault;
    public string Pop3Port
    {
        get { return _Pop3Port; }
        set
        {
            if (_Pop3Port != value)
            {
                _Pop3Port = value;
                OnPropertyChanged(nameof(Pop3Port));
            }
        }
    }

    private string? _Pop3User;
    public string? Pop3User
    {
        get { return _Pop3User; }
        set
        {
            if (_Pop3User != value)
            {
                _Pop3User = value;
                OnPropertyChanged(nameof(Pop3User));
            }
        }
    }

    private string? _Pop3Password;
    public string? Pop3Password
    {
        get { return _Pop3Password; }
        set
        {
            if (_Pop3Password != value)
            {
                _Pop3Password = value;
                OnPropertyChanged(nameof(Pop3Password));
            }
        }
    }

    private bool _Pop3SslTls = false;
    public bool Pop3SslTls
    {
        get { return _Pop3SslTls; }
        set
        {
            if (_Pop3SslTls != value)
            {
                _Pop3SslTls = value;
                OnPropertyChanged(nameof(Pop3SslTls));
            }
        }
    }

    /// <summary>
    /// This switch gates nothing in the class: the relay fields below keep and announce their
    /// values whether it is on or off.
    /// </summary>
    private bool _EnableSmtpRelay = false;
    public bool EnableSmtpRelay
    {
        get { return _EnableSmtpRelay; }
        set
        {
            if (_EnableSmtpRelay != value)
            {
                _EnableSmtpRelay = value;
                OnPropertyChanged(nameof(EnableSmtpRelay));
            }
        }
    }

    private string? _RelayHost;
    public string? RelayHost
    {
        get { return _RelayHost; }
        set
        {
            if (_RelayHost != value)
            {
                _RelayHost = value;
                OnPropertyChanged(nameof(RelayHost));
            }
        }
    }

    /// <summary>
    /// Unlike the other relay strings, RelayPort and Authentication start from resource defaults
    /// rather than null.
    /// </summary>
    private string? _RelayPort = Resources.MailpitRelayPortDefault;
    public string? RelayPort
    {
        get { return _RelayPort; }
        set
        {
            if (_RelayPort != value)
            {
                _RelayPort = value;
                OnPropertyChanged(nameof(RelayPort));
            }
        }
    }

    private bool _RelayStartTls = false;
    public bool RelayStartTls
    {
        get { return _RelayStartTls; }
        set
        {
            if (_RelayStartTls != value)
            {
                _RelayStartTls = value;
                OnPropertyChanged(nameof(RelayStartTls));
            }
        }
    }

    private bool _AllowInsecurity = false;
    public bool AllowInsecurity
    {
        get { return _AllowInsecurity; }
        set
        {
            if (_AllowInsecurity != value)
            {
                _AllowInsecurity = value;
                OnPropertyChanged(nameof(AllowInsecurity));
            }
        }
    }

    /// <summary>
    /// The default is the first AuthenticationList entry, so the initial value is one of the
    /// offered choices.
    /// </summary>
    private string? _Authentication = Resources.MailpitRelayAuthenticationDefault;
    public string? Authentication
    {
        get { return _Authentication; }
        set
        {
            if (_Authentication != value)
            {
                _Authentication = value;
                OnPropertyChanged(nameof(Authentication));
            }
        }
    }

    private string? _ReturnPath;
    public string? ReturnPath
    {
        get { return _ReturnPath; }
        set
        {
            if (_ReturnPath != value)
            {
                _ReturnPath = value;
                OnPropertyChanged(nameof(ReturnPath));
            }
        }
    }

    private string? _RelayAllowRecipients;
    public string? RelayAllowRecipients
    {
        get { return _RelayAllowRecipients; }
        set
        {
            if (_RelayAllowRecipients != value)
            {
                _RelayAllowRecipients = value;
                OnPropertyChanged(nameof(RelayAllowRecipients));
            }
        }
    }

    private string? _RelayBlockedRecipients;
    public string? RelayBlockedRecipients
    {
        get { return _RelayBlockedRecipients; }
        set
        {
            if (_RelayBlockedRecipients != value)
            {
                _RelayBlockedRecipients = value;
                OnPropertyChanged(nameof(RelayBlockedRecipients));
            }
        }
    }

    /// <summary>
    /// AllRelay and MatchRelay are stored independently, and setting one does not clear the other.
    /// </summary>
    private bool _AllRelay = false;
    public bool AllRelay
    {
        get { return _AllRelay; }
        set
        {
            if (_AllRelay != value)
            {
                _AllRelay = value;
                OnPropertyChanged(nameof(AllRelay));
            }
        }
    }

    private string? _MatchRelay;
    public string? MatchRelay
    {
        get { return _MatchRelay; }
        set
        {
            if (_MatchRelay != value)
            {
                _MatchRelay = value;
                OnPropertyChanged(nameof(MatchRelay));
            }
        }
    }

    /// <summary>
    /// Choices for MaxSurvivalTime. Each entry passes the same resource string as both constructor
    /// arguments, and the entries appear in the order written here.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _SurvivalTimeList = new()
    {
        new ComboItemModel<string>(Resources.MailpitSurvivalWeekly, Resources.MailpitSurvivalWeekly),
        new ComboItemModel<string>(Resources.MailpitSurvivalOneDay, Resources.MailpitSurvivalOneDay),
        new ComboItemModel<string>(Resources.Un, Resources.Un),
        new ComboItemModel<string>(Resources.MailpitSurvivalOneHour, Resources.MailpitSurvivalOneHour),
        new ComboItemModel<string>(Resources.MailpitSurvivalHalfHour, Resources.MailpitSurvivalHalfHour),
        new ComboItemModel<string>(Resources.MailpitSurvivalMonthly, Resources.MailpitSurvivalMonthly),
        new ComboItemModel<string>(Resources.MailpitSurvivalTenMinutes, Resources.MailpitSurvivalTenMinutes),
        new ComboItemModel<string>(Resources.MailpitSurvivalThreeDays, Resources.MailpitSurvivalThreeDays),
        new ComboItemModel<string>(Resources.MailpitSurvivalFifteenMinutes, Resources.MailpitSurvivalFifteenMinutes),
    };
    /// <summary>
    /// JsonIgnore keeps this list out of System.Text.Json reading and writing. The property has
    /// only a getter, so the collection instance cannot be replaced, although its items can still
    /// be changed.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> SurvivalTimeList => _SurvivalTimeList;

    /// <summary>
    /// The two choices for Method. The second one is the value the Method setter tests before
    /// showing the method configuration.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _MethodList = new()
    {
        new ComboItemModel<string>(Resources.MailpitMethodSpamassassin, Resources.MailpitMethodSpamassassin),
        new ComboItemModel<string>(Resources.MailpitMethodSpamassassinMethod, Resources.MailpitMethodSpamassassinMethod),
    };
    [System.Text.Json.Serialization.JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> MethodList => _MethodList;

    /// <summary>
    /// Relay authentication choices. The first entry is also the Authentication default.
    /// </summary>
    private readonly ObservableCollection<ComboItemModel<string>> _AuthenticationList = new()
    {
        new ComboItemModel<string>(Resources.MailpitRelayAuthenticationDefault, Resources.MailpitRelayAuthenticationDefault),
        new ComboItemModel<string>(Resources.MailpitRelayAuthPlain, Resources.MailpitRelayAuthPlain),
        new ComboItemModel<string>(Resources.MailpitRelayAuthLogin, Resources.MailpitRelayAuthLogin),
        new ComboItemModel<string>(Resources.MailpitRelayAuthCramMd5, Resources.MailpitRelayAuthCramMd5),
    };
    [System.Text.Json.Serialization.JsonIgnore]
    public ObservableCollection<ComboItemModel<string>> AuthenticationList => _AuthenticationList;
}
