/*
 * Edits the MongoDB configuration for one service name and major version, stored as JSON under a
 * per-version settings key. The constructor loads that JSON, or starts from a fresh default model
 * when reset is requested, nothing is stored or parsing fails. A loaded model gets missing paths
 * filled in and saved back. ValidAndSaveConfFile renders the model through the template engine,
 * writes the config file and stores the JSON. It then checks the service in the background and, if
 * it is running, runs a service operation and shows the outcome as a global message.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using VelraNo.ConfigHelper;
using VelraNo.Configuration.Template;
using VelraNo.Helpers;
using VelraNo.Models;
using VelraNo.ServiceProcessManager;
using VelraNo.Utils;
using eqy = daa.eqy;

namespace VelraNo.ViewModels;

public partial class MongoDBConfigViewModel : ViewModelBase
{
	/// <summary>
	/// The toolkit's source generator turns these fields into ConfigModel and IsInstalled
	/// properties that raise change notifications.
	/// </summary>
	[ObservableProperty]
	private MongoDBConfigModel _configModel;

	[ObservableProperty]
	private bool _isInstalled;

	private readonly string _settingKey = eqy.CSb();

	private string _serviceName = eqy.Px();

	private string _majorVersion = eqy.Px();

	public MongoDBConfigViewModel(string serviceName, string majorVersion, bool isReset = false)
	{
		_serviceName = serviceName;
		_majorVersion = majorVersion;
		// The key is built from the lowercased service name plus the version. "MongoDB" and "6"
		// share a key with "mongodb" and "6", so each major version keeps its own stored settings.
		_settingKey = serviceName.ToLower() + eqy.pm() + _majorVersion + eqy.aeQ();
		if (isReset)
		{
			// A reset model is not written to the store here; it replaces the stored one only when
			// ValidAndSaveConfFile succeeds.
			ConfigModel = new MongoDBConfigModel(majorVersion);
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSC(), eqy.vX(), eqy.CSc());
			return;
		}
		// A null or empty stored value skips parsing and falls through to the default model at the
		// end.
		string settingByKeyName = DatabaseHelper.GetSettingByKeyName(_settingKey);
		if (!string.IsNullOrEmpty(settingByKeyName))
		{
			try
			{
				ConfigModel = JsonSerializer.Deserialize<MongoDBConfigModel>(settingByKeyName);
				DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSD(), eqy.vX(), eqy.CSc());
				ValidateAndPatchConfigModel();
				return;
			}
			catch (JsonException ex)
			{
				DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSd() + ex.Message + eqy.CSE(), eqy.vX(), eqy.CSc());
				ConfigModel = new MongoDBConfigModel(majorVersion);
				return;
			}
		}
		DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSe(), eqy.vX(), eqy.CSc());
		ConfigModel = new MongoDBConfigModel(majorVersion);
	}

	private void ValidateAndPatchConfigModel()
	{
		// Records whether any field was filled, so the store is written only when patching
		// actually changed the model.
		bool flag = false;
		if (string.IsNullOrEmpty(ConfigModel.DataDir))
		{
			ConfigModel.DataDir = PathConvertor.CreateAndGetFullPathForConfig(eqy.bhm(), _majorVersion);
			flag = true;
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSF() + ConfigModel.DataDir, eqy.CSf(), eqy.CSc());
		}
		// The socket path is filled only on non-Windows platforms; on Windows an empty socket is
		// left as is.
		if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && string.IsNullOrEmpty(ConfigModel.Socket))
		{
			ConfigModel.Socket = PathConvertor.CreateAndGetFullFilePathForConfig(eqy.Mf(), eqy.bhL() + _majorVersion + eqy.bRU());
			flag = true;
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSG() + ConfigModel.Socket, eqy.CSf(), eqy.CSc());
		}
		if (flag)
		{
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.CSg(), eqy.CSf(), eqy.CSc());
			DatabaseHelper.UpsertSettingByKeyName(_settingKey, JsonSerializer.Serialize(ConfigModel));
		}
	}

	/// <summary>
	/// Returns true once the file is written and the JSON stored, whatever the background service
	/// step later does. It returns false if rendering, writing or storing throws.
	/// </summary>
	public async Task<bool> ValidAndSaveConfFile()
	{
		DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVf(), eqy.CtG(), eqy.CSc());
		try
		{
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVG(), eqy.CtG(), eqy.CSc());
			ConfigFile configFile = await MongoDbTemplateEngine.RenderAsync(_majorVersion, ConfigModel);
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVg() + configFile.GetFullFilePath(false), eqy.CtG(), eqy.CSc());
			await ConfFileWriter.SaveConfFile(configFile, false);
			string json = JsonSerializer.Serialize(ConfigModel);
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVH() + json.Length + eqy.cVb(), eqy.CtG(), eqy.CSc());
			DatabaseHelper.UpsertSettingByKeyName(_settingKey, json);
			// Reading the value back only chooses which log line to write; it does not change the
			// result.
			if (!string.IsNullOrEmpty(DatabaseHelper.GetSettingByKeyName(_settingKey)))
			{
				DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVh(), eqy.CtG(), eqy.CSc());
			}
			else
			{
				DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVI(), eqy.CtG(), eqy.CSc());
			}
			string serviceFullName = _serviceName + eqy.pO() + _majorVersion;
			// Not awaited, so the method returns before the service check finishes, and exceptions
			// inside this task never reach the catch below.
			Task.Run(async () =>
			{
				if (ServiceManager.GetServiceStatus(serviceFullName) == ServiceStatus.Running)
				{
					DebugLog.Log(eqy.cGm() + serviceFullName + eqy.ctL(), eqy.CtG(), eqy.CSc());
					ServiceOperationResult result = await ServiceManager.ManageServiceAsync(serviceFullName, eqy.Qp(), true);
					if (result.Success)
					{
						DebugLog.Log(eqy.cGm() + serviceFullName + eqy.cQX(), eqy.CtG(), eqy.CSc());
						// When a translation is missing, the fallback text after ?? is used
						// instead.
						string serviceText = LanguageManager.GetTranslatedText(eqy.pn()) ?? eqy.ctM();
						string successText = LanguageManager.GetTranslatedText(eqy.csg()) ?? eqy.ctm();
						GlobalMessageService.ShowAsync(serviceText + eqy.pO() + serviceFullName + eqy.pO() + successText + eqy.nV());
					}
					else
					{
						DebugLog.Log(eqy.cQY() + serviceFullName + eqy.cGo() + result.ErrorMessage, eqy.CtG(), eqy.CSc());
						string serviceText = LanguageManager.GetTranslatedText(eqy.csH()) ?? eqy.ctN();
						string failedText = LanguageManager.GetTranslatedText(eqy.cGP()) ?? eqy.Ckx();
						// The failure message includes the error text and stays up for 10 seconds,
						// unlike the success message, which uses the default duration.
						GlobalMessageService.ShowAsync(serviceText + eqy.pO() + serviceFullName + eqy.CLK() + failedText + eqy.WK() + result.ErrorMessage, TimeSpan.FromSeconds(10));
					}
				}
				else
				{
					DebugLog.Log(eqy.cGm() + serviceFullName + eqy.ctn(), eqy.CtG(), eqy.CSc());
				}
			});
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVi(), eqy.CtG(), eqy.CSc());
			return true;
		}
		catch (Exception ex)
		{
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVJ() + ex.Message, eqy.CtG(), eqy.CSc());
			DebugLog.Log(eqy.aji() + _serviceName + eqy.pO() + _majorVersion + eqy.cVj() + ex.StackTrace, eqy.CtG(), eqy.CSc());
			return false;
		}
	}
}
