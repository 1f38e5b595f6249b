/*
 * Holds the settings for one set of PHP extensions: thirteen properties of type
 * ExtensionConfigInfo and two, OPcache and Xdebug, that use their own model types. Every backing
 * field starts with its own new instance, so a freshly built model never returns null and no two
 * properties or models share an object. Properties are plain get/set pairs with no validation or
 * side effects, so callers may read and replace them in any order.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models
{
    /// <summary>
    /// Although it derives from ObservableObject, no setter here calls SetProperty or
    /// OnPropertyChanged, so replacing a whole property object raises no PropertyChanged event from
    /// this class.
    /// </summary>
    public class PhpExtensionDataModel : ObservableObject
    {
        /// <summary>
        /// Initialized inline so the getter returns a usable object before anything is assigned;
        /// this also holds for every other backing field below.
        /// </summary>
        private ExtensionConfigInfo _APCuConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo APCuConfig
        {
            get => _APCuConfig;
            // Stores the value as given, with no null check, so assigning null makes later reads
            // return null.
            set => _APCuConfig = value;
        }

        
        private ExtensionConfigInfo _ImageMagickConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo ImageMagickConfig
        {
            get => _ImageMagickConfig;
            set => _ImageMagickConfig = value;
        }

        
        /// <summary>
        /// Memcache and Memcached are separate properties, each with its own instance, so a change
        /// to one leaves the other as it was.
        /// </summary>
        private ExtensionConfigInfo _MemcacheConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo MemcacheConfig
        {
            get => _MemcacheConfig;
            set => _MemcacheConfig = value;
        }

        private ExtensionConfigInfo _MemcachedConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo MemcachedConfig
        {
            get => _MemcachedConfig;
            set => _MemcachedConfig = value;
        }

        
        private ExtensionConfigInfo _MongoDBConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo MongoDBConfig
        {
            get => _MongoDBConfig;
            set => _MongoDBConfig = value;
        }

        
        /// <summary>
        /// Unlike the neighbouring properties, OPcache keeps its settings in
        /// PHPOpcacheConfigDataModel rather than ExtensionConfigInfo.
        /// </summary>
        private PHPOpcacheConfigDataModel _OpcacheConfigData = new PHPOpcacheConfigDataModel();

        public PHPOpcacheConfigDataModel OpcacheConfigData
        {
            get => _OpcacheConfigData;
            set => _OpcacheConfigData = value;
        }

        
        private ExtensionConfigInfo _RedisConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo RedisConfig
        {
            get => _RedisConfig;
            set => _RedisConfig = value;
        }

        
        private ExtensionConfigInfo _YamlConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo YamlConfig
        {
            get => _YamlConfig;
            set => _YamlConfig = value;
        }

        
        private ExtensionConfigInfo _PhalconConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo PhalconConfig
        {
            get => _PhalconConfig;
            set => _PhalconConfig = value;
        }

        
        private ExtensionConfigInfo _ProtobufConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo ProtobufConfig
        {
            get => _ProtobufConfig;
            set => _ProtobufConfig = value;
        }

        
        private ExtensionConfigInfo _GrpcConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo GrpcConfig
        {
            get => _GrpcConfig;
            set => _GrpcConfig = value;
        }

        
        private ExtensionConfigInfo _IgbinaryConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo IgbinaryConfig
        {
            get => _IgbinaryConfig;
            set => _IgbinaryConfig = value;
        }

        
        private ExtensionConfigInfo _MsgpackConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo MsgpackConfig
        {
            get => _MsgpackConfig;
            set => _MsgpackConfig = value;
        }

        
        private ExtensionConfigInfo _OauthConfig = new ExtensionConfigInfo();

        public ExtensionConfigInfo OauthConfig
        {
            get => _OauthConfig;
            set => _OauthConfig = value;
        }

        
        /// <summary>
        /// Xdebug also has its own model type, PHPXdebugConfigDataModel, and its setter, like every
        /// other setter here, assigns without notification or checks.
        /// </summary>
        private PHPXdebugConfigDataModel _XdebugConfigData = new PHPXdebugConfigDataModel();

        public PHPXdebugConfigDataModel XdebugConfigData
        {
            get => _XdebugConfigData;
            set => _XdebugConfigData = value;
        }
    }
}
