using System;

namespace VelraNo.Models;

public partial class OllamaModelVersionModel
{
    /// <summary>
    /// Ollama 镜像库（library 命名空间）地址：{base}/{model}/manifests/{tag}、{base}/{model}/blobs/{digest}。
    /// 环境变量 OLLAMA_REGISTRY_URL 可改指向别的镜像库。
    /// </summary>
    public static string ollamaRegistryBaseUrl =>
        Environment.GetEnvironmentVariable("OLLAMA_REGISTRY_URL") is { Length: > 0 } url
            ? url.TrimEnd('/')
            : "https://registry.ollama.ai/v2/library";

    //  安装状态改变时，安装/卸载按钮随之切换。
    partial void OnInstalledChanged(bool value)
    {
        OnPropertyChanged(nameof(IsInstallButtonVisible));
        OnPropertyChanged(nameof(IsUninstallButtonVisible));
    }
}
