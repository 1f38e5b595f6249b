// The per-client status names that the connect service and the stores use: one enum, ClientEffectiveStatus;
// the names the pieces give the config snapshot (ConfigBackup) and the URL-in-file check (BaseUrlMatch).
global using ClaudeConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using CodexConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using QwenConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using KimiConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using CodeBuddyConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using OpencodeConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using CrushConnectStatus = VelraNo.Services.ClientEffectiveStatus;
global using ConfigSnapshot = VelraNo.Services.ConfigBackup;
global using ConfigSnapshots = VelraNo.Services.ConfigBackup;
global using SettingsRollbackHelper = VelraNo.Services.ConfigBackup;
global using ConfigFileBackup = VelraNo.Services.ConfigBackup;
global using TextFile = VelraNo.Services.BaseUrlMatch;
