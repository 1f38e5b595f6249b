/*
 * Holds the Ollama service settings as a bindable object. Attribute-marked fields become public
 * properties through the CommunityToolkit source generator, and those properties raise
 * PropertyChanged when they change. Title and Domain are hand-written properties that raise no
 * notification. The two certificate paths are recomputed from the current Domain each time they
 * are read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.Utils;

namespace VelraNo.Models;

/// <summary>
/// Configuration settings of the Ollama service.
/// </summary>
public partial class OllamaConfigDataModel : ObservableObject
{
    private string _title = StringResources.DefaultTitle();

    private string _domain = StringResources.DefaultDomain();

    /// <summary>
    /// The setter writes the field directly, so UI bound to Title is not told when it changes;
    /// Domain works the same way.
    /// </summary>
    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public string Domain
    {
        get => _domain;
        set => _domain = value;
    }

    /// <summary>
    /// Built from three segments: the certificates folder, a subfolder named after Domain, and a
    /// file named Domain plus the certificate extension. For example, Domain "host" gives
    /// certificates folder / host / host plus the extension.
    /// </summary>
    public string DomainCertificatePath =>
        PathConvertor.CreateAndGetFullFilePathForConfig(new[]
        {
            StringResources.CertificatesFolderName(),
            Domain,
            Domain + StringResources.CertificateFileExtension()
        });

    /// <summary>
    /// Uses the same folder as DomainCertificatePath, so the key sits beside its certificate and
    /// only the extension differs.
    /// </summary>
    public string DomainCertificateKeyPath =>
        PathConvertor.CreateAndGetFullFilePathForConfig(new[]
        {
            StringResources.CertificatesFolderName(),
            Domain,
            Domain + StringResources.CertificateKeyFileExtension()
        });

    /// <summary>
    /// The generator turns this field into a public Port property with change notification, which
    /// is why the class must be partial.
    /// </summary>
    [ObservableProperty]
    private string _port = StringResources.DefaultPort();

    [ObservableProperty]
    private string _listen = StringResources.DefaultListenAddress();

    [ObservableProperty]
    private bool _debug;

    [ObservableProperty]
    private bool _flashAttention;

    [ObservableProperty]
    private string _kvCacheType = StringResources.DefaultKvCacheType();

    [ObservableProperty]
    private string _gpuOverhead = StringResources.DefaultCountSetting();

    [ObservableProperty]
    private string _keepAlive = StringResources.DefaultTimeoutSetting();

    [ObservableProperty]
    private string _llmLibrary = StringResources.DefaultOptionalSetting();

    [ObservableProperty]
    private string _loadTimeout = StringResources.DefaultTimeoutSetting();

    [ObservableProperty]
    private string _maxLoadedModels = StringResources.DefaultCountSetting();

    [ObservableProperty]
    private string _maxQueue = StringResources.DefaultMaxQueue();

    /// <summary>
    /// The default is resolved once, when the object is constructed.
    /// </summary>
    [ObservableProperty]
    private string _models = PathConvertor.CreateAndGetFullPathForConfig(new[] { StringResources.ModelsFolderName() });

    [ObservableProperty]
    private bool _nohistory;

    [ObservableProperty]
    private bool _noprune;

    [ObservableProperty]
    private string _numParallel = StringResources.DefaultCountSetting();

    [ObservableProperty]
    private string _origins = StringResources.DefaultOrigins();

    [ObservableProperty]
    private bool _schedSpread;

    [ObservableProperty]
    private bool _multiuserCache;

    [ObservableProperty]
    private string _httpProxy = StringResources.DefaultOptionalSetting();

    [ObservableProperty]
    private string _httpsProxy = StringResources.DefaultOptionalSetting();

    [ObservableProperty]
    private string _noProxy = StringResources.DefaultNoProxy();

    /// <summary>
    /// The only integer setting here; it starts at one.
    /// </summary>
    [ObservableProperty]
    private int _maxDownloadThreads = 1;
}
