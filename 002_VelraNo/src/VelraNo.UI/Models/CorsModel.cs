/*
 * Holds CORS header settings as observable properties, each with a default value. GetJsonString
 * serializes the object with System.Text.Json and writes the public properties that the generator
 * creates.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;

namespace VelraNo.Models;

public partial class CorsModel : ObservableObject
{
    [ObservableProperty]
    private string _corsAllowOrigin = daa.eqy.nV();

    [ObservableProperty]
    private string _corsAllowMethods = daa.eqy.bQw();

    [ObservableProperty]
    private bool _corsAllowCredentials = true;

    [ObservableProperty]
    private string _corsAllowHeaders = daa.eqy.bQX();

    /// <summary>
    /// The default of 86400 seconds is 24 hours, the time a browser may cache the preflight
    /// response.
    /// </summary>
    [ObservableProperty]
    private int _corsMaxAge = 86400;

    [ObservableProperty]
    private string _corsExposedHeaders = daa.eqy.bQx();

    [ObservableProperty]
    private string _corsRequestHeaders = daa.eqy.bQY();

    [ObservableProperty]
    private string _corsRequestMethods = daa.eqy.bQy();

    public string GetJsonString()
    {
        return JsonSerializer.Serialize(this);
    }

    public CorsModel() { }
    /// <summary>
    /// Only the four given values are set here, and every other property keeps its default.
    /// </summary>
    public CorsModel(string corsAllowOrigin, string corsAllowMethods, bool corsAllowCredentials, string corsAllowHeaders)
    {
        CorsAllowOrigin = corsAllowOrigin;
        CorsAllowMethods = corsAllowMethods;
        CorsAllowCredentials = corsAllowCredentials;
        CorsAllowHeaders = corsAllowHeaders;
    }
}
