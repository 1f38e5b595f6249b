/*
 * Fetches an Ollama registry manifest for a model name and tag, keeps a local copy of the raw JSON
 * or deletes that copy, and parses the JSON into OllamaRegistryManifest and OllamaRegistryLayer
 * objects. GetManifestAsync builds the URL from the static base URL, downloads the body, and
 * either writes it under ollamaModelsPath/modelversions/<model>/<tag> or removes that file. In
 * both cases it then hands the same string to ParseManifestResponse. Every failure is logged and
 * rethrown to the caller.
 */
#nullable disable
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelraNo.Utils;
using VelraNo.Helpers;

namespace VelraNo.Models
{
    public class OllamaRegistryClient
    {
        /// <summary>
        /// Each client instance owns its own HttpClient, and its default headers are fixed once in
        /// the constructor.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly JsonSerializerOptions jsonOptions;
        /// <summary>
        /// Read once, when the type is first used, so later changes to
        /// OllamaModelVersionModel.ollamaRegistryBaseUrl do not reach this field.
        /// </summary>
        private static string registryBaseUrl = OllamaModelVersionModel.ollamaRegistryBaseUrl;
        
        public OllamaRegistryClient()
        {
            httpClient = new HttpClient();
            // 这是用户代理字符串，代表 VelraNo 应用程序对该 ollama 镜像库的访问
            httpClient.DefaultRequestHeaders.Add("User-Agent", "VelraNo OllamaRegistryClient/1.0");
            // Building SystemInfo or reading its properties can throw; the catch still adds the
            // custom header so that every request carries it.
            try
            {
                var systemInfo = new SystemInfo();
                string serbayUa = $"VelraNo/{systemInfo.AppVersion}({systemInfo.AppBuildVersion}) ({systemInfo.OsVersion}; {systemInfo.CpuArchitecture}) (OllamaModelDownloader)";
                httpClient.DefaultRequestHeaders.Add("X-Velrano-User-Agent", serbayUa);                
            }
            catch (Exception ex) 
            {
                DebugLog.Log("HttpClient inits error: " + ex.Message);
                httpClient.DefaultRequestHeaders.Add("X-Velrano-User-Agent", "VelraNo/Unknown");       
            } 

            jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                AllowTrailingCommas = true,
                ReadCommentHandling = JsonCommentHandling.Skip
            };
        }
        
        /// <summary>
        /// 获取指定模型和版本的镜像信息
        /// </summary>
        public async Task<OllamaRegistryManifest> GetManifestAsync(string modelName, string modelParameter, bool removeManifestFile = false)
        {
            // For example, modelName "llama3" and modelParameter "8b" give
            // "<base>/llama3/manifests/8b".
            string url = $"{registryBaseUrl}/{modelName}/manifests/{modelParameter}";
            DebugLog.Log($"Registry: GetManifestAsync, modelName: {modelName}, modelVersion: {modelParameter}");            

            try
            {
                var response = await httpClient.GetAsync(url);
                // A non-2xx status throws HttpRequestException here, so no file is written or
                // deleted for failed responses.
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                string jsonManifestResponse = responseBody;

                DebugLog.Log($"Registry: response: {jsonManifestResponse}");  

                // 保存响应到 modelversions/name/version
                string targetDir = Path.Combine(OllamaModelVersionModel.ollamaModelsPath, "modelversions", modelName);
                PathConvertor.CreatePath(targetDir);
                // The tag becomes the file name itself, for example
                // ollamaModelsPath/modelversions/llama3/8b.
                string targetFileName = Path.Combine(targetDir, modelParameter);
                
                DebugLog.Log($"Registry: Save to file: {targetFileName}");
                // removeManifestFile selects between keeping a fresh copy of the manifest and
                // deleting any stored one; the manifest is parsed and returned either way.
                if (!removeManifestFile)
                {
                    if (!Directory.Exists(targetDir)) 
                    {
                        Directory.CreateDirectory(targetDir);
                    }
                    // FileMode.Create truncates an existing file. UTF8Encoding(false) writes the
                    // JSON without a byte-order mark.
                    using (FileStream fs = new FileStream(targetFileName, FileMode.Create, FileAccess.Write))
                    {
                        using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                        {
                            await sw.WriteAsync(jsonManifestResponse);
                        }
                    }

                    DebugLog.Log($"Registry: Save to file done.");
                }
                else
                {
                    // When no file exists, nothing happens. A failed delete is only logged, so the
                    // method still goes on to parse and return the manifest.
                    bool removeFile = File.Exists(targetFileName);
                    if (removeFile) 
                    {
                        try
                        {
                            DebugLog.Log($"Registry: Locale version is same with remote version, remove manifest of {modelName} {modelParameter} ");
                            File.Delete(targetFileName);
                        }
                        catch (Exception ex) 
                        {
                            DebugLog.Log($"Registry: Locale version is same with remote version, remove manifest file of {modelName} error: {ex.Message}");
                        }
                    }
                }

                // Parsing runs after the file step, so malformed JSON can already be saved on disk
                // when the parse throws.
                return ParseManifestResponse(jsonManifestResponse);
            }
            catch (HttpRequestException ex)
            {
                DebugLog.Log($"HTTP request error: {ex.Message}");
                throw;
            }
            catch (JsonException ex)
            {
                DebugLog.Log($"JSON parsing error: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Unknow error: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// 解析 Manifest 响应
        /// </summary>
        private OllamaRegistryManifest ParseManifestResponse(string jsonResponse)
        {
            DebugLog.Log($"Registry: Parse manifest Reponse: {jsonResponse}");  
            // Parsing walks a JsonDocument by hand instead of deserializing, so property names
            // must match exactly in case, including "schemaVersion", "mediaType", "config",
            // "layers", "digest" and "size".
            try
            {
                // 反序列化JSON响应
                using JsonDocument document = JsonDocument.Parse(jsonResponse);
                JsonElement root = document.RootElement;
                
                // 获取schemaVersion
                JsonElement schemaVersionElement = root.GetProperty("schemaVersion");
                
                // 获取mediaType
                JsonElement mediaTypeElement = root.GetProperty("mediaType");
                
                // 获取config
                DebugLog.Log($"Registry: Parse manifest Reponse, get \"config\""); 
                // config is required. If it or any of its three fields is absent, GetProperty
                // throws and the parse fails.
                JsonElement configElement = root.GetProperty("config");
                OllamaRegistryLayer config = new OllamaRegistryLayer(
                    configElement.GetProperty("mediaType").GetString(),
                    configElement.GetProperty("digest").GetString(),
                    configElement.GetProperty("size").GetInt64());
                
                // 获取layers数组
                List<OllamaRegistryLayer> layers = new List<OllamaRegistryLayer>();
                JsonElement layersElement = root.GetProperty("layers");
                DebugLog.Log($"Registry: Parse manifest Reponse, get \"layers\""); 
                
                // Layers keep their order from the JSON array, and an empty array yields an empty
                // list. EnumerateArray throws if "layers" is not an array.
                foreach (JsonElement layerElement in layersElement.EnumerateArray())
                {
                    DebugLog.Log($"Registry: Parse manifest Reponse, LayerElement: " + layerElement.ToString());  
                    // size is read as Int64 so that blobs larger than 2 GB fit, and GetInt64
                    // throws if the value is not an integer.
                    OllamaRegistryLayer layer = new OllamaRegistryLayer(
                        layerElement.GetProperty("mediaType").GetString(),
                        layerElement.GetProperty("digest").GetString(),
                        layerElement.GetProperty("size").GetInt64());
                    
                    layers.Add(layer);
                }

                DebugLog.Log($"Registry: Parse manifest Reponse, Parsing Done!");  
                
                // 创建并返回Manifest对象
                return new OllamaRegistryManifest(
                    schemaVersionElement.GetInt32(),
                    mediaTypeElement.GetString(),
                    config,
                    layers);
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Registry: parse manifest Reponse, error: {ex.Message}");  
                // The error is reported to the user through GlobalMessageService with a translated
                // format string, then rethrown so the caller still sees the failure.
                GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("Failed to parse JSON: {0}"), ex.Message));   
                throw;
            }
        }
    }

    /// <summary>
    /// Ollama镜像Layer模型
    /// </summary>
    public class OllamaRegistryLayer
    {
        /// <summary>
        /// One blob descriptor from a manifest: its media type, its content digest and its size in
        /// bytes. The fields are public and mutable.
        /// </summary>
        public string mediaType;
        public string digest;
        public long size;
        
        public OllamaRegistryLayer(string _mediaType, string _digest, long _size)
        {
            mediaType = _mediaType;
            digest = _digest;
            size = _size;
        }
        
        public override string ToString()
        {
            return $"mediaType: {mediaType}, digest: {digest}, size: {size}";
        }
    }
 
    /// <summary>
    /// Ollama镜像Manifest模型
    /// </summary>
    public class OllamaRegistryManifest
    {
        /// <summary>
        /// schemaVersion is read with GetInt32, so a non-integer value fails the whole parse.
        /// </summary>
        public int schemaVersion;
        public string mediaType;
        public OllamaRegistryLayer config;
        /// <summary>
        /// This holds the list built during parsing, in registry order, and it is not copied.
        /// </summary>
        public List<OllamaRegistryLayer> layers;
        
        public OllamaRegistryManifest(int _schemaVersion, string _mediaType, OllamaRegistryLayer _config, List<OllamaRegistryLayer> _layers)
        {
            schemaVersion = _schemaVersion;
            mediaType = _mediaType;
            config = _config;
            layers = _layers;
        }
    }
}
