/*
 * Holds editable nginx settings as strings with defaults, plus three TLS version flags that
 * rebuild the SSLProtocols string, and a save flag. The list constructor reads a subset of
 * settings from parsed ConfItem lines through ConfEditor.GetValueByKey, and GetConfLines writes
 * the same subset back through ConfEditor.SetValueByKey, so a load, edit and save cycle passes
 * through these two methods. Settings outside that subset, such as the worker process count or the
 * FastCGI buffer sizes, are not loaded or saved by them and only carry their defaults here. Only
 * the TLS flags, SSLProtocols inside UpdateSSLProtocols, and AllowSave raise property-change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelraNo.Models;

public partial class NginxConfigModel : ObservableObject
{
    /// <summary>
    /// Like the other string settings below, a plain get and set over its backing field with no
    /// change notification, so bindings are not told when code changes it.
    /// </summary>
    public string ClientHeaderBufferSize
    {
        get => _clientHeaderBufferSize;
        set => _clientHeaderBufferSize = value;
    }

    public string ClientMaxBodySize
    {
        get => _clientMaxBodySize;
        set => _clientMaxBodySize = value;
    }

    public string FastcgiBuffers
    {
        get => _fastcgiBuffers;
        set => _fastcgiBuffers = value;
    }

    public string FastcgiBufferSize
    {
        get => _fastcgiBufferSize;
        set => _fastcgiBufferSize = value;
    }

    public string FastcgiBusyBuffersSize
    {
        get => _fastcgiBusyBuffersSize;
        set => _fastcgiBusyBuffersSize = value;
    }

    public string FastCGIConnectTimeout
    {
        get => _fastCGIConnectTimeout;
        set => _fastCGIConnectTimeout = value;
    }

    public string FastCGIReadTimeout
    {
        get => _fastCGIReadTimeout;
        set => _fastCGIReadTimeout = value;
    }

    public string FastCGISendTimeout
    {
        get => _fastCGISendTimeout;
        set => _fastCGISendTimeout = value;
    }

    public string FastcgiTempFileWriteSize
    {
        get => _fastcgiTempFileWriteSize;
        set => _fastcgiTempFileWriteSize = value;
    }

    /// <summary>
    /// On/off settings such as Gzip, HTTP2, HTTP3, TCPNodelay and ServerTokens are strings holding
    /// directive words like "on", not booleans.
    /// </summary>
    public string Gzip
    {
        get => _gzip;
        set => _gzip = value;
    }

    public string GzipBuffers
    {
        get => _gzipBuffers;
        set => _gzipBuffers = value;
    }

    public string GzipCompLevel
    {
        get => _gzipCompLevel;
        set => _gzipCompLevel = value;
    }

    public string GzipMinLength
    {
        get => _gzipMinLength;
        set => _gzipMinLength = value;
    }

    public string GzipTypes
    {
        get => _gzipTypes;
        set => _gzipTypes = value;
    }

    public string HTTP2
    {
        get => _hTTP2;
        set => _hTTP2 = value;
    }

    public string HTTP3
    {
        get => _hTTP3;
        set => _hTTP3 = value;
    }

    /// <summary>
    /// Ports are kept as strings, so no number or range check happens when they are set or saved.
    /// </summary>
    public string HttpPort
    {
        get => _httpPort;
        set => _httpPort = value;
    }

    public string HttpsPort
    {
        get => _httpsPort;
        set => _httpsPort = value;
    }

    public string Index
    {
        get => _index;
        set => _index = value;
    }

    public string KeepAliveTimeOut
    {
        get => _keepAliveTimeOut;
        set => _keepAliveTimeOut = value;
    }

    public string LargeClientHeaderBuffers
    {
        get => _largeClientHeaderBuffers;
        set => _largeClientHeaderBuffers = value;
    }

    public string SendfileMaxChunk
    {
        get => _sendfileMaxChunk;
        set => _sendfileMaxChunk = value;
    }

    public string ServerNamesHashBucketSize
    {
        get => _serverNamesHashBucketSize;
        set => _serverNamesHashBucketSize = value;
    }

    public string ServerTokens
    {
        get => _serverTokens;
        set => _serverTokens = value;
    }

    public string SSLCiphers
    {
        get => _sSLCiphers;
        set => _sSLCiphers = value;
    }

    public string SSLPreferServerCiphers
    {
        get => _sSLPreferServerCiphers;
        set => _sSLPreferServerCiphers = value;
    }

    public string SSLProtocols
    {
        get => _sSLProtocols;
        set => _sSLProtocols = value;
    }

    public string TCPNodelay
    {
        get => _tCPNodelay;
        set => _tCPNodelay = value;
    }

    public string WorkerConnections
    {
        get => _workerConnections;
        set => _workerConnections = value;
    }

    public string WorkerProcesses
    {
        get => _workerProcesses;
        set => _workerProcesses = value;
    }

    public string WorkerRlimitNoFile
    {
        get => _workerRlimitNoFile;
        set => _workerRlimitNoFile = value;
    }

    /// <summary>
    /// Each TLS setter stores the flag, announces it, then calls UpdateSSLProtocols, so after any
    /// flag change SSLProtocols matches the three flags.
    /// </summary>
    public bool IsTls11Selected
    {
        get => _isTls11Selected;
        set
        {
            _isTls11Selected = value;
            OnPropertyChanged("IsTls11Selected");
            UpdateSSLProtocols();
        }
    }

    public bool IsTls12Selected
    {
        get => _isTls12Selected;
        set
        {
            _isTls12Selected = value;
            OnPropertyChanged("IsTls12Selected");
            UpdateSSLProtocols();
        }
    }

    public bool IsTls13Selected
    {
        get => _isTls13Selected;
        set
        {
            _isTls13Selected = value;
            OnPropertyChanged("IsTls13Selected");
            UpdateSSLProtocols();
        }
    }

    /// <summary>
    /// Builds a space-separated list in the fixed order 1.1, 1.2, 1.3 from the selected flags, then
    /// notifies. Example: with 1.1 off and 1.2 and 1.3 on, protocols becomes " TLSv1.2 TLSv1.3" and
    /// is trimmed to "TLSv1.2 TLSv1.3"; with all three off, SSLProtocols becomes an empty string.
    /// </summary>
    public void UpdateSSLProtocols()
    {
        var protocols = "";
        if (IsTls11Selected)
        {
            protocols += " TLSv1.1";
        }

        if (IsTls12Selected)
        {
            protocols += " TLSv1.2";
        }

        if (IsTls13Selected)
        {
            protocols += " TLSv1.3";
        }
        // Trim drops the leading space that each appended token brings.
        SSLProtocols = protocols.Trim();
        // Needed because the SSLProtocols setter raises no notification of its own.
        OnPropertyChanged("SSLProtocols");
    }

    /// <summary>
    /// JsonIgnore keeps this flag out of System.Text.Json output.
    /// </summary>
    [JsonIgnore]
    public bool AllowSave
    {
        get => _allowSave;
        set
        {
            _allowSave = value;
            OnPropertyChanged("AllowSave");
        }
    }

    //  http 端口
    private string _httpPort = "80";

    //  https 端口
    private string _httpsPort = "443";

    //  TCP_NODELAY 是否开启
    private string _tCPNodelay = "on";

    // HTTP2 是否开启
    private string _hTTP2 = "on";

    // HTTP3 是否开启
    private string _hTTP3 = "on";

    //  worker 进程数
    private string _workerProcesses = "auto";

    //  worker 连接数
    private string _workerConnections = "512";

    //  worker 打开文件数
    private string _workerRlimitNoFile = "65535";

    //  client 头大小
    private string _clientHeaderBufferSize = "32k";

    //  client 请求最大上传文件大小
    private string _clientMaxBodySize = "20m";

    //  large 客户端头缓存
    private string _largeClientHeaderBuffers = "4 32k";

    //  FastCGI 缓冲区
    private string _fastcgiBuffers = "32 32k";

    //  FastCGI 忙碌缓冲区大小
    private string _fastcgiBusyBuffersSize = "192k";

    //  FastCGI 缓冲区大小
    private string _fastcgiBufferSize = "64k";

    //  FastCGI 临时文件写入大小
    private string _fastcgiTempFileWriteSize = "128k";

    //  FastCGI 连接超时
    private string _fastCGIConnectTimeout = "300";

    //  FastCGI 发送超时
    private string _fastCGISendTimeout = "300";

    //  FastCGI 读取超时
    private string _fastCGIReadTimeout = "300";

    //  长连接超时
    private string _keepAliveTimeOut = "65";

    //  文件发送大小
    private string _sendfileMaxChunk = "512k";

    // 服务器名哈希桶大小
    private string _serverNamesHashBucketSize = "128";

    //  服务器信息
    private string _serverTokens = "on";

    //  Gzip 是否开启
    private string _gzip = "on";

    //  Gzip 压缩等级
    private string _gzipCompLevel = "4";

    //  Gzip 最小压缩长度
    private string _gzipMinLength = "1k";

    //  Gzip 压缩文件类型
    private string _gzipTypes = "text/plain text/css application/xml text/javascript";

    //  Gzip 缓冲区
    private string _gzipBuffers = "4 16k";

    //  SSL 兼容协议
    private string _sSLProtocols = "TLSv1.2 TLSv1.3";

    //  SSL 优先使用服务器密码套件
    private string _sSLPreferServerCiphers = "on";

    //  SSL 密码套件
    private string _sSLCiphers = "TLS_AES_256_GCM_SHA384 TLS_AES_128_GCM_SHA256 TLS_CHACHA20_POLY1305_SHA256 TLS_AES_128_CCM_SHA256 TLS_AES_128_CCM_8_SHA256 ECDHE-ECDSA-CHACHA20-POLY1305 ECDHE-RSA-CHACHA20-POLY1305 ECDHE-ECDSA-AES256-GCM-SHA384 ECDHE-RSA-AES256-GCM-SHA384 ECDHE-ECDSA-AES256-CCM ECDHE-ECDSA-AES256-CCM8 ECDHE-RSA-AES256-SHA384 ECDHE-ECDSA-AES128-GCM-SHA256 ECDHE-RSA-AES128-GCM-SHA256 ECDHE-ECDSA-AES128-CCM ECDHE-ECDSA-AES128-CCM8 ECDHE-RSA-AES128-SHA256";

    /// <summary>
    /// These flags change SSLProtocols only through their setters; assigning SSLProtocols directly,
    /// as the list constructor does, leaves all three at their true defaults.
    /// </summary>
    private bool _isTls11Selected = true;
    private bool _isTls12Selected = true;
    private bool _isTls13Selected = true;

    private string _index = "index.html index.htm index.php";

    /// <summary>
    /// Starts true, so saving is allowed until something sets it false.
    /// </summary>
    private bool _allowSave = true;

    /// <summary>
    /// Leaves every setting at its field default, giving a complete default configuration.
    /// </summary>
    public NginxConfigModel()
    {
    }

    /// <summary>
    /// Each assignment replaces a default with whatever GetValueByKey returns for that key; the
    /// twelve string settings not read here keep their defaults. Assignments go through plain
    /// setters, so no notifications fire while loading.
    /// </summary>
    public NginxConfigModel(List<ConfItem> confLines)
    {
        HttpPort = ConfEditor.GetValueByKey("http_port", confLines);

        HttpsPort = ConfEditor.GetValueByKey("https_port", confLines);

        WorkerConnections = ConfEditor.GetValueByKey("worker_connections", confLines);

        ClientMaxBodySize = ConfEditor.GetValueByKey("client_max_body_size", confLines);

        KeepAliveTimeOut = ConfEditor.GetValueByKey("keepalive_timeout", confLines);

        TCPNodelay = ConfEditor.GetValueByKey("tcp_nodelay", confLines);

        HTTP2 = ConfEditor.GetValueByKey("http2", confLines);

        HTTP3 = ConfEditor.GetValueByKey("http3", confLines);

        FastCGIConnectTimeout = ConfEditor.GetValueByKey("fastcgi_connect_timeout", confLines);

        FastCGISendTimeout = ConfEditor.GetValueByKey("fastcgi_send_timeout", confLines);

        FastCGIReadTimeout = ConfEditor.GetValueByKey("fastcgi_read_timeout", confLines);

        Gzip = ConfEditor.GetValueByKey("gzip", confLines);

        GzipCompLevel = ConfEditor.GetValueByKey("gzip_comp_level", confLines);

        GzipTypes = ConfEditor.GetValueByKey("gzip_types", confLines);

        // Assigned through the plain setter, so the TLS flags are not derived from the loaded
        // string; the next flag change rebuilds SSLProtocols from the flags and replaces this
        // value.
        SSLProtocols = ConfEditor.GetValueByKey("ssl_protocols", confLines);

        SSLPreferServerCiphers = ConfEditor.GetValueByKey("ssl_prefer_server_ciphers", confLines);

        SSLCiphers = ConfEditor.GetValueByKey("ssl_ciphers", confLines);

        ServerTokens = ConfEditor.GetValueByKey("server_tokens", confLines);

        Index = ConfEditor.GetValueByKey("index", confLines);
    }

    /// <summary>
    /// Writes the same nineteen keys the constructor reads, in the same order, passing the given
    /// list to each call, and returns that same list instance rather than a copy.
    /// </summary>
    public List<ConfItem> GetConfLines(List<ConfItem> confLines)
    {
        ConfEditor.SetValueByKey("http_port", HttpPort, confLines);

        ConfEditor.SetValueByKey("https_port", HttpsPort, confLines);

        ConfEditor.SetValueByKey("worker_connections", WorkerConnections, confLines);

        ConfEditor.SetValueByKey("client_max_body_size", ClientMaxBodySize, confLines);

        ConfEditor.SetValueByKey("keepalive_timeout", KeepAliveTimeOut, confLines);

        ConfEditor.SetValueByKey("tcp_nodelay", TCPNodelay, confLines);

        ConfEditor.SetValueByKey("http2", HTTP2, confLines);

        ConfEditor.SetValueByKey("http3", HTTP3, confLines);

        ConfEditor.SetValueByKey("fastcgi_connect_timeout", FastCGIConnectTimeout, confLines);

        ConfEditor.SetValueByKey("fastcgi_send_timeout", FastCGISendTimeout, confLines);

        ConfEditor.SetValueByKey("fastcgi_read_timeout", FastCGIReadTimeout, confLines);

        ConfEditor.SetValueByKey("gzip", Gzip, confLines);

        ConfEditor.SetValueByKey("gzip_comp_level", GzipCompLevel, confLines);

        ConfEditor.SetValueByKey("gzip_types", GzipTypes, confLines);

        // Written as it stands, whether it was loaded, typed in or rebuilt from the TLS flags.
        ConfEditor.SetValueByKey("ssl_protocols", SSLProtocols, confLines);

        ConfEditor.SetValueByKey("ssl_prefer_server_ciphers", SSLPreferServerCiphers, confLines);

        ConfEditor.SetValueByKey("ssl_ciphers", SSLCiphers, confLines);

        ConfEditor.SetValueByKey("server_tokens", ServerTokens, confLines);
        // Key strings here must match those in the constructor exactly, or a round trip would load
        // one entry and save another.
        ConfEditor.SetValueByKey("index", Index, confLines);
        return confLines;
    }
}
