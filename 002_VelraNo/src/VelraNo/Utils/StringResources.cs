namespace VelraNo.Utils
{
    // Default values and folder names of the Ollama settings (OllamaConfigDataModel).
    public static partial class StringResources
    {
        public static string DefaultTitle() => "Ollama";

        // Local domain the Ollama API can be published on.
        public static string DefaultDomain() => "ollama.test";

        // Site certificates: <basePath>/ssl/<domain>/<domain>.crt|.key
        public static string CertificatesFolderName() => "ssl";
        public static string CertificateFileExtension() => ".crt";
        public static string CertificateKeyFileExtension() => ".key";

        // OLLAMA_HOST
        public static string DefaultPort() => "11434";
        public static string DefaultListenAddress() => "127.0.0.1";

        // OLLAMA_KV_CACHE_TYPE
        public static string DefaultKvCacheType() => "f16";

        // Counts where 0 lets Ollama decide (OLLAMA_GPU_OVERHEAD, OLLAMA_MAX_LOADED_MODELS, OLLAMA_NUM_PARALLEL).
        public static string DefaultCountSetting() => "0";

        // OLLAMA_KEEP_ALIVE, OLLAMA_LOAD_TIMEOUT
        public static string DefaultTimeoutSetting() => "5m";

        // Settings left empty unless the user sets them (OLLAMA_LLM_LIBRARY, proxies).
        public static string DefaultOptionalSetting() => "";

        // OLLAMA_MAX_QUEUE
        public static string DefaultMaxQueue() => "512";

        // OLLAMA_MODELS: <basePath>/data/ollama/models
        public static string ModelsFolderName() => "data/ollama/models";

        // OLLAMA_ORIGINS
        public static string DefaultOrigins() => "*";

        // NO_PROXY
        public static string DefaultNoProxy() => "localhost,127.0.0.1";
    }
}
