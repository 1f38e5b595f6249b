/*
 * Holds one shared, lazily created user profile. SetData copies another instance's fields into it,
 * then loads the avatar image on a background task; if the load returns an image, it stores the
 * image and sends a message carrying the login flag so listeners can refresh. Only Name and Avatar
 * raise property-change notifications; the other setters assign without notifying.
 */
using System;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using VelraNo.Helpers;
using VelraNo.Utils;

namespace VelraNo.Models;

public class UserDetailsModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, Api.IDecodableData
{
    public static UserDetailsModel Instance => instance.Value;

    /// <summary>
    /// Lazy's default mode is thread-safe, so the first access from any thread builds the single
    /// instance and later reads get that same object.
    /// </summary>
    private static readonly Lazy<UserDetailsModel> instance = new(() => new UserDetailsModel());

    private string name = string.Empty;
    /// <summary>
    /// Starts with the value from SystemHelper.GetTemporaryEmail and keeps it until a setter or
    /// SetData replaces it.
    /// </summary>
    private string email = SystemHelper.GetTemporaryEmail();
    private string? avatar;
    private Bitmap? avatarImageBitmap;
    private DateTime? createdAt;
    private DateTime? lastLoginAt;
    private bool isUserLogin = false;

    [JsonConstructor]
    private UserDetailsModel() { }

    [JsonPropertyName("name")]
    public string Name
    {
        get => name;
        set
        {
            // Notifies only on a real change, so assigning the same name again does not trigger
            // bindings.
            if (name != value)
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
    }

    [JsonPropertyName("email")]
    public string Email
    {
        get => email;
        set => email = value;
    }

    [JsonPropertyName("avatar")]
    public string? Avatar
    {
        get => avatar;
        set
        {
            if (avatar != value)
            {
                avatar = value;
                OnPropertyChanged(nameof(Avatar));
            }
        }
    }

    /// <summary>
    /// Never serialized; in the code here it is set only by the background load in SetData.
    /// </summary>
    [JsonIgnore]
    public Bitmap? AvatarImageBitmap
    {
        get => avatarImageBitmap;
        set => avatarImageBitmap = value;
    }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt
    {
        get => createdAt;
        set => createdAt = value;
    }

    [JsonPropertyName("last_login_at")]
    public DateTime? LastLoginAt
    {
        get => lastLoginAt;
        set => lastLoginAt = value;
    }

    public bool IsUserLogin
    {
        get => isUserLogin;
        set => isUserLogin = value;
    }

    public override string ToString()
    {
        // Missing dates print as the text "null" rather than an empty slot.
        return $"Name: {Name}, Email: {Email}, Avatar: {Avatar}, CreatedAt: {CreatedAt?.ToString("yyyy-MM-dd HH:mm:ss") ?? "null"}, LastLoginAt: {LastLoginAt?.ToString("yyyy-MM-dd HH:mm:ss") ?? "null"}";
    }

    /// <summary>
    /// Uses the property setters, so only a changed Name or Avatar notifies; Email, the dates and
    /// the login flag change silently.
    /// </summary>
    public void SetData(UserDetailsModel data)
    {
        this.Name = data.Name;
        this.Email = data.Email;
        this.Avatar = data.Avatar;
        this.CreatedAt = data.CreatedAt;
        this.LastLoginAt = data.LastLoginAt;
        this.IsUserLogin = data.IsUserLogin;

        // 启动异步加载头像图像
        Task.Run(async () =>
        {
            // The task is not awaited, so SetData returns before the image arrives, and failures
            // are only logged.
            try
            {
                var bitmap = await ImageHelper.LoadFromWeb(Avatar);
                if (bitmap != null)
                {
                    // A null result leaves any earlier bitmap in place and sends no message.
                    AvatarImageBitmap = bitmap;

                    CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(
                        new Messages.UserDetailsModelAvatarUpdatedMessage
                        {
                            IsUserLogin = IsUserLogin,
                        });
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log($"Failed to load avatar image for user {Name}: {ex.Message}", LogLevel.Error, areaName: nameof(UserDetailsModel));
            }
        });
    }
}
