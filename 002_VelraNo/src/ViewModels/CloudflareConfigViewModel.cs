/*
 * Drives a settings screen for a Cloudflare tunnel. It loads a CloudflaredConfigModel from a
 * stored JSON setting and marks it authorized when a cert.pem exists in the user's .cloudflared
 * folder. It also fills a domain picker from the stored websites and rebuilds it whenever a
 * WebsiteChangedMessage arrives. Commands edit the subdomain list, copy or open a subdomain joined
 * to PrimaryDomain, and run "cloudflared tunnel login" on a worker thread. Saving gets or creates
 * the tunnel, registers DNS, stores the model as JSON, generates a config and runs a route
 * process, while reset reloads the stored JSON.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.ConfigHelper;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ReferenceMessages;
using VelraNo.Services;
using VelraNo.Services.Bridge;
using VelraNo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelraNo.ViewModels;

public partial class CloudflareConfigViewModel : ViewModelBase
{
	/// <summary>
	/// Settings key whose JSON is read in the constructor and on reset, and overwritten on save.
	/// </summary>
	public static readonly string CONFIG_KEY = "SETTINGS.CLOUDFLARE.TUNNEL";
	/// <summary>
	/// Passed as the tunnel name to both GetOrCreateTunnel and RegisterDomainsForDNS, so both calls
	/// target the same tunnel.
	/// </summary>
	public static readonly string CLOUDFLARED_TUNNEL_NAME = "SETTINGS.CLOUDFLARE.TUNNEL.NAME";

	/// <summary>
	/// Replaced as a whole on load and reset, so bindings receive a new model instance rather than
	/// edited fields.
	/// </summary>
	[ObservableProperty]
	private CloudflaredConfigModel _configModel;

	[ObservableProperty]
	private bool _isPasswordVisible;

	/// <summary>
	/// Picker options; each entry uses a website's Domains string as both its label and its value.
	/// </summary>
	[ObservableProperty]
	private ObservableCollection<ComboItemModel<string>> _localDomainList = [];

	/// <summary>
	/// Empty or missing JSON and a null deserialize result both fall back to a default model. The
	/// cert.pem check only sets IsAuthorized to true and otherwise keeps whatever the stored JSON
	/// held.
	/// </summary>
	public CloudflareConfigViewModel()
	{
		var jsonStr = DatabaseHelper.GetSettingByKeyName(CONFIG_KEY);

		if (!string.IsNullOrEmpty(jsonStr))
		{
			ConfigModel = JsonSerializer.Deserialize<CloudflaredConfigModel>(jsonStr) ?? new();
		}
		else
		{
			ConfigModel = new();
		}

		var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cloudflared");
		var cloudflardConfigPath = Path.Combine(folderPath, "cert.pem");
		if (File.Exists(cloudflardConfigPath))
		{
			ConfigModel.IsAuthorized = true;
		}

		initData();

		// The weak messenger does not keep this view model alive through the subscription.
		WeakReferenceMessenger.Default.Register<WebsiteChangedMessage>(this, InitDomainList);
	}

	public void InitDomainList(object obj, WebsiteChangedMessage message)
	{
		initData();
	}
	/// <summary>
	/// Reads all websites synchronously from the database on the calling thread and rebuilds the
	/// picker from them.
	/// </summary>
	public void initData()
	{
		LocalDomainList.Clear();

		var websites = new ObservableCollection<WebsiteNavItemModel>(DatabaseHelper.GetAllWebsites());

		LocalDomainList.Clear();

		foreach (var item in websites)
		{
			LocalDomainList.Add(new ComboItemModel<string>(item.Domains, item.Domains));
		}
	}

	[RelayCommand]
	private void AddDomainInfo()
	{
		// Caps the list at three entries, so a fourth add is ignored.
		if (ConfigModel.CloudflaredTunnelDomainList.Count < 3)
		{
			ConfigModel.CloudflaredTunnelDomainList.Add(new());
		}
	}

	[RelayCommand]
	private void DeleteDomainInfo(CloudflaredTunnelDomainInfo info)
	{
		// Keeps at least one entry: with a single entry the delete is ignored.
		if (ConfigModel.CloudflaredTunnelDomainList.Count > 1)
		{
			ConfigModel.CloudflaredTunnelDomainList.Remove(info);
		}
	}

	[RelayCommand]
	public void SwitchPasswordVisible(string parameter)
	{
		IsPasswordVisible = !IsPasswordVisible;
	}

	[RelayCommand]
	public async Task CopyText(object param)
	{
		var clipboardService = ServiceLocator.GetService<ClipboardService>();

		// With SubDomain "blog" and PrimaryDomain "example.com" this copies "blog.example.com";
		// other parameter types do nothing. The "%s" placeholder in the translated notice is
		// removed.
		if (param is CloudflaredTunnelDomainInfo info)
		{
			await clipboardService.SetText(info.SubDomain + "." + ConfigModel.PrimaryDomain);
			await GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("COMMON.COPIED")!.Replace("%s", ""));
		}
	}

	[RelayCommand]
	private void OpenUrl(object param)
	{
		if (param is CloudflaredTunnelDomainInfo info)
		{
			var fullHost = "https://" + info.SubDomain + "." + ConfigModel.PrimaryDomain;
			if (string.IsNullOrEmpty(fullHost))
			{
				return;
			}

			ProcessManager.OpenUrlInBrowser(fullHost);
		}
	}

	private void UnAuthorized()
	{
		ConfigModel.IsAuthorized = false;
	}

	[RelayCommand]
	public async Task GetAuthorizationFromCloudflared()
	{
		// Runs the blocking login on the thread pool so the UI stays responsive while cloudflared
		// waits for the browser flow; the task completes when the process exits.
		await Task.Run(_GetAuthorizationFromCloudflared);
	}

	private void _GetAuthorizationFromCloudflared()
	{
		try
		{
			// 检测文件是否存在用户文件夹内，存在的话删除
			var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cloudflared");
			var cloudflardConfigPath = Path.Combine(folderPath, "cert.pem");
			DebugLog.Log("Cloudflared cert.pem path: " + cloudflardConfigPath, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");

			// An existing cert is deleted first, and the flag is cleared through the dispatcher
			// because this code runs on a worker thread.
			if (File.Exists(cloudflardConfigPath))
			{
				File.Delete(cloudflardConfigPath);

				Dispatcher.UIThread.Post(UnAuthorized);

				DebugLog.Log("Removed cert.pem: " + cloudflardConfigPath, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
			}
			else
			{
				DebugLog.Log("File not found, not need to remove: " + cloudflardConfigPath, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
			}

			// 获取 Cloudflared 安装目录
			var cloudflaredPath = PathConvertor.GetFullPath("system", "Cloudflared");

			// 构建命令行参数字符串
			var arguments = $"tunnel login";

			var startInfo = new ProcessStartInfo
			{
				FileName = cloudflaredPath,
				Arguments = arguments, // 添加命令行参数
				RedirectStandardOutput = true, // 重定向输出流
				RedirectStandardError = true,  // 重定向错误流
				UseShellExecute = false,
				CreateNoWindow = true
			};

			// The StreamWriter below opens this file without append, so each login replaces the
			// previous log.
			var logPath = PathConvertor.CreateAndGetFullFilePath("logs", "cloudflared.log");
			// 执行 cloudflared 命令
			using (var process = new Process { StartInfo = startInfo })
			using (var writer = new StreamWriter(logPath))
			{
				// Handlers are attached before Start and before the async reads begin, and both
				// streams write through the same writer.
				process.OutputDataReceived += (sender, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						writer.WriteLine(e.Data);
						DebugLog.Log(e.Data, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
					}
				};

				// 监听错误流
				process.ErrorDataReceived += (sender, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						writer.WriteLine(e.Data ?? "");
						DebugLog.Log(e.Data, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
					}
				};

				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// WaitForExit has no timeout, so this worker blocks until cloudflared exits; the
				// flush makes the file complete before it is read back.
				process.WaitForExit();
				writer.Flush();

				DebugLog.Log("cloudflared tunnel login done", "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
				DebugLog.Log("Tunnel Login Output: " + logPath, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");

				if (File.Exists(logPath))
				{
					// 检测是否出现Trying to open your browser to访问url，并确认 cert.pem 已生成
					string txt;
					// FileShare.ReadWrite lets this reader open the file while the writer above
					// still holds it open.
					using (var reader = new StreamReader(new FileStream(logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						txt = reader.ReadToEnd();
					}
					// Success needs both the browser prompt in the output and a cert.pem on disk;
					// otherwise this step leaves the flag unchanged.
					if (txt.Contains($"Trying to open your browser to") && File.Exists(cloudflardConfigPath))
					{
						Dispatcher.UIThread.Post(Authorized);

						GlobalMessageService.ShowAsync("[Cloudflare Tunnel]: Authorized Successful.");
					}
				}

				// Written after the file was read, so the exit code lands in the log but not in
				// the checked text.
				writer.WriteLine($"Tunnel Login trigger Exit Code: {process.ExitCode}");
			}
		}
		catch (Exception ex)
		{
			// Any exception, such as a missing executable, is only logged, and the flag keeps its
			// last value.
			DebugLog.Log("trigger tunnel Exception: " + ex.Message, "CloudflareConfigViewModel", "_GetAuthorizationFromCloudflared");
		}
	}

	private void Authorized()
	{
		ConfigModel.IsAuthorized = true;
	}

	public async Task<string> RegisterDomainsForDNS(string tunnelName, CloudflaredTunnelDomainInfo[] websites)
	{
		return await BridgeCloudflaredTunnelService.RegisterDomainsForDNSAsync(tunnelName, websites);
	}

	public string GetOrCreateTunnel(string tunnelName)
	{
		return BridgeCloudflaredTunnelService.GetOrCreateTunnel(tunnelName);
	}

	/// <summary>
	/// Returns at once; the save runs on the thread pool unawaited, so callers cannot tell when it
	/// ends.
	/// </summary>
	public void ConfigSaved()
	{
		GlobalMessageService.ShowAsync(LanguageManager.GetTranslatedText("SETTINGS.CLOUDFLARE.TUNNEL.SAVING"));

		Task.Run(_ConfigSaved);
	}


	/// <summary>
	/// TunnelId and PrimaryDomain are set before serializing, so the stored JSON and the generated
	/// config carry them. InvokeAsync is awaited so the serializer sees the new PrimaryDomain.
	/// </summary>
	private async Task _ConfigSaved()
	{
		try
		{
			ConfigModel.TunnelId = GetOrCreateTunnel(CLOUDFLARED_TUNNEL_NAME);

			var primaryDomain = await RegisterDomainsForDNS(CLOUDFLARED_TUNNEL_NAME, [.. ConfigModel.CloudflaredTunnelDomainList]);

			await Dispatcher.UIThread.InvokeAsync(() => { ConfigModel.PrimaryDomain = primaryDomain; });

			DatabaseHelper.UpsertSetting(CONFIG_KEY, JsonSerializer.Serialize(ConfigModel));

			ConfHelper.CloudflareConfGenerate("cloudflared", "cloudflared", ConfigModel);

			GlobalMessageService.ShowAsync("Cloudflare Tunnel Confguration been Refreshed.");

			// 获取 Cloudflared 安装目录
			var cloudflaredPath = PathConvertor.CreateAndGetFullFilePath("bin", "cloudflared", OperatingSystem.IsWindows() ? "cloudflared.exe" : "cloudflared");
			var configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cloudflared", "cert.pem");

			// The route process runs only when the binary exists at the bin path; otherwise only a
			// log line is written.
			if (File.Exists(cloudflaredPath))
			{
				DebugLog.Log($"Cloudflared cert path: {cloudflaredPath}", "CloudflareConfigViewModel", "_ConfigSaved");

				// 构建命令行参数字符串
				var arguments = $"""
                                 config_path="{configPath}"
                                 exec {cloudflaredPath} tunnel route dns 
                                 """;

				var startInfo = new ProcessStartInfo
				{
					FileName = PathConvertor.GetFullPath("system", "Cloudflared"),
					Arguments = arguments, // 添加命令行参数
					RedirectStandardOutput = true, // 重定向输出流
					RedirectStandardError = true,  // 重定向错误流
					UseShellExecute = false,
					CreateNoWindow = true
				};

				using var process = new Process { StartInfo = startInfo };

				process.Start();

				DebugLog.Log($"Cloudflared exec route fns done", "CloudflareConfigViewModel", "_ConfigSaved");

				GlobalMessageService.ShowAsync(string.Format(LanguageManager.GetTranslatedText("SETTINGS.CLOUDFLARE.TUNNEL.ROUTE_UPDATED") ?? "[{0}]: Cloudflared Route FNS has been updated.", "cloudflared"));

				var logPath = PathConvertor.CreateAndGetFullFilePath("logs", "cloudflared.log");

				// Each handler opens the log in append mode per line, so route output accumulates
				// after the login output.
				process.OutputDataReceived += (sender, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						using var writer = new StreamWriter(logPath, true);
						writer.WriteLine(e.Data ?? "");
					}
				};

				// 监听错误流
				process.ErrorDataReceived += (sender, e) =>
				{
					if (!string.IsNullOrEmpty(e.Data))
					{
						using var writer = new StreamWriter(logPath, true);
						writer.WriteLine(e.Data ?? "");
					}
				};

				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// Blocks this background task until the route process exits, then appends a
				// timestamped exit-code line.
				process.WaitForExit();


				using var writer2 = new StreamWriter(logPath, true);
				writer2.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm}] Cloudflared Route DNS Exit Code:{process.ExitCode}");
			}
			else
			{
				DebugLog.Log("Cloudflared not found: " + cloudflaredPath, "CloudflareConfigViewModel", "_ConfigSaved");
			}
		}
		catch (Exception ex)
		{
			// Exceptions at any step are only logged; earlier steps, such as the stored setting,
			// stay in effect.
			DebugLog.Log("Cloudflared exec route fns Exception:" + ex.Message, "CloudflareConfigViewModel", "_ConfigSaved");
		}
	}

	/// <summary>
	/// Discards unsaved edits by reloading the stored JSON with the constructor's fallbacks.
	/// IsAuthorized comes from the JSON alone because cert.pem is not checked again here.
	/// </summary>
	public void ConfigReseted()
	{
		var jsonStr = DatabaseHelper.GetSettingByKeyName(CONFIG_KEY);

		if (!string.IsNullOrEmpty(jsonStr))
		{
			ConfigModel = JsonSerializer.Deserialize<CloudflaredConfigModel>(jsonStr) ?? new();
		}
		else
		{
			ConfigModel = new();
		}

		GlobalMessageService.ShowAsync("Cloudflare Tunnel Confguration been Reseted.");
	}
}
