using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using VelraNo.Migration.Core;
using VelraNo.Migration.Models;

namespace VelraNo.Migration.Steps;

/// <summary>
/// HTTP callback migration step - sends HTTP requests and handles status codes
/// </summary>
public class HttpCallbackMigrationStep : MigrationStepBase
{
    private readonly string _name = "HTTP Callback";
    
    /// <summary>
    /// Reusable HttpClient instance (shared for better performance and connection pooling)
    /// </summary>
    private static readonly HttpClient HttpClient = CreateHttpClient(true);
    
    /// <summary>
    /// Shared client for steps with ValidateSslCertificate turned off (hosts with a self-signed certificate)
    /// </summary>
    private static readonly HttpClient NoValidationHttpClient = CreateHttpClient(false);
    
    private static HttpClient CreateHttpClient(bool validateSslCertificate)
    {
        var client = validateSslCertificate
            ? new HttpClient()
            : new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator });
        
        // Set User-Agent for migration requests
        try
        {
            var systemInfo = new Utils.SystemInfo();
            var userAgent = $"VelraNo/{systemInfo.AppVersion}+{systemInfo.AppBuildVersion} (OS/{systemInfo.OsVersion}; {systemInfo.CpuArchitecture})";
            client.DefaultRequestHeaders.Add("User-Agent", userAgent);
        }
        catch (Exception)
        {
            // Fallback to basic User-Agent if we can't get system info
            client.DefaultRequestHeaders.Add("User-Agent", "VelraNo/Migration");
        }
        
        return client;
    }
    
    /// <summary>
    /// Step name
    /// </summary>
    public override string Name => _name;
    
    /// <summary>
    /// Step type
    /// </summary>
    public override MigrationStepType Type => MigrationStepType.Network;
    
    /// <summary>
    /// Target URL
    /// </summary>
    public string Url { get; set; } = string.Empty;
    
    /// <summary>
    /// HTTP method. Default: POST
    /// </summary>
    public HttpMethod Method { get; set; } = HttpMethod.Post;
    
    /// <summary>
    /// Request headers
    /// </summary>
    public Dictionary<string, string> Headers { get; set; } = new();
    
    /// <summary>
    /// Request body (object will be JSON serialized)
    /// </summary>
    public object? RequestBody { get; set; }
    
    /// <summary>
    /// Timeout in milliseconds. Default: 30000 (30 seconds)
    /// </summary>
    public int TimeoutMs { get; set; } = 30000;
    
    /// <summary>
    /// Expected status codes. If null or empty, any 2xx status code is considered success
    /// </summary>
    public int[]? ExpectedStatusCodes { get; set; }
    
    /// <summary>
    /// Whether to validate SSL certificates. Default: true
    /// </summary>
    public bool ValidateSslCertificate { get; set; } = true;
    
    /// <summary>
    /// Executes the HTTP callback
    /// </summary>
    public override async Task<MigrationStepResult> ExecuteAsync(IMigrationContext context)
    {
        if (string.IsNullOrWhiteSpace(Url))
        {
            return MigrationStepResult.Failure("HTTP callback URL is required");
        }
        
        try
        {
            ReportProgress(0, $"Calling {Url}");
            
            context.Logger.LogInformation($"Making HTTP {Method} request to {Url}");
            
            // Create request message
            using var request = new HttpRequestMessage(Method, Url);
            
            // Add headers
            foreach (var header in Headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            
            // Add request body
            if (RequestBody != null)
            {
                if (Method == HttpMethod.Post || Method == HttpMethod.Put || Method == HttpMethod.Patch)
                {
                    var json = JsonSerializer.Serialize(RequestBody);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                }
            }
            
            ReportProgress(30, "Sending request...");
            
            // Set timeout for this specific request
            using var cts = new CancellationTokenSource(TimeoutMs);
            
            HttpResponseMessage response;
            try
            {
                response = await (ValidateSslCertificate ? HttpClient : NoValidationHttpClient).SendAsync(request, cts.Token);
            }
            catch (OperationCanceledException)
            {
                return MigrationStepResult.Failure($"Request timeout after {TimeoutMs}ms");
            }
            
            ReportProgress(70, $"Received response: {response.StatusCode}");
            
            // Read response once (can only read once)
            var statusCode = (int)response.StatusCode;
            var responseContent = await response.Content.ReadAsStringAsync();
            
            context.Logger.LogDebug($"Response status: {statusCode}");
            context.Logger.LogDebug("Response content: " + responseContent);
            
            // Check if status code is expected
            if (ExpectedStatusCodes != null && ExpectedStatusCodes.Length > 0)
            {
                var isExpectedStatus = false;
                foreach (var expectedCode in ExpectedStatusCodes)
                {
                    if (statusCode == expectedCode)
                    {
                        isExpectedStatus = true;
                        break;
                    }
                }
                
                if (!isExpectedStatus)
                {
                    return MigrationStepResult.Failure(
                        $"HTTP request failed with status {statusCode}. Expected: {string.Join(", ", ExpectedStatusCodes)}");
                }
            }
            else
            {
                // Check if response is successful (2xx)
                if (!response.IsSuccessStatusCode)
                {
                    return MigrationStepResult.Failure(
                        $"HTTP request failed with status {statusCode}: {response.ReasonPhrase}");
                }
            }
            
            ReportProgress(100, "Request completed");
            
            context.Logger.LogInformation($"HTTP request successful with status {statusCode}");
            
            return MigrationStepResult.Success($"HTTP callback returned {statusCode}");
        }
        catch (HttpRequestException ex)
        {
            context.Logger.LogError(ex, "HTTP request failed");
            return MigrationStepResult.Failure($"HTTP request failed: {ex.Message}", ex);
        }
        catch (Exception ex)
        {
            context.Logger.LogError(ex, "Error making HTTP request");
            return MigrationStepResult.Failure($"Error making HTTP request: {ex.Message}", ex);
        }
    }
    
    /// <summary>
    /// Rolls back (cannot rollback HTTP calls)
    /// </summary>
    public override Task<MigrationStepResult> RollbackAsync(IMigrationContext context)
    {
        context.Logger.LogWarning("HTTP callbacks cannot be rolled back");
        return Task.FromResult(MigrationStepResult.Failure("HTTP callbacks cannot be automatically rolled back"));
    }
}
