/*
 * Holds a validity flag and its error list; ErrorMessage joins the errors, so Fail("a", "b") reads
 * "a, b", and Success yields empty.
 */
namespace VelraNo.Configuration.Models;

public class ValidationResult
{
    public bool IsValid { get; set; }
    public List<string> Errors { get; set; } = new();
    public string ErrorMessage => string.Join(", ", Errors);

    public static ValidationResult Success() => new() { IsValid = true };
    public static ValidationResult Fail(params string[] errors) => new() { IsValid = false, Errors = errors.ToList() };
}
