/*
 * Reports the outcome of a service operation through the Ok and Fail factories. ErrorMessage
 * starts as an empty string, so it is empty on success rather than null.
 */
namespace VelraNo.Configuration.Models;

public class ServiceOperationResult
{
    private string _errorMessage = string.Empty;
    public bool Success { get; set; }
    public string ErrorMessage { get => _errorMessage; set => _errorMessage = value; }

    public static ServiceOperationResult Ok()
    {
        return new ServiceOperationResult { Success = true };
    }

    public static ServiceOperationResult Fail(string errorMessage)
    {
        return new ServiceOperationResult { Success = false, ErrorMessage = errorMessage };
    }

}
