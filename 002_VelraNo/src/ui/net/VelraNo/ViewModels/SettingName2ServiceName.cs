/*
 * Holds one setting name paired with one service name, both set by the constructor and publicly
 * writable.
 */
namespace VelraNo.ViewModels;

public class SettingName2ServiceName
{
    public string SettingName;
    public string ServiceName;
    public SettingName2ServiceName(string settingName, string serviceName)
    {
        SettingName = settingName;
        ServiceName = serviceName;
    }
}
