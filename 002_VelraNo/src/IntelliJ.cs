/*
 * Defines plain result and status types for running a command-line tool and reporting on an AI
 * client. CliResult is an immutable value holding the exit code and both output streams. It
 * compares by those three values and derives success from the exit code. AiClientStatus describes
 * a client's kind, CLI availability and integration state. AiClientActionResult reports an
 * action's outcome through its Ok and Fail factories.
 */
using System;
using System.Collections.Generic;
namespace VelraNo.Services
{
    public readonly struct CliResult : IEquatable<CliResult>
    {
        public CliResult(int ExitCode, string StdOut, string StdErr)
        {
            this.ExitCode = ExitCode;
            this.StdOut = StdOut;
            this.StdErr = StdErr;
        }
        public int ExitCode { get; init; }
        public string StdOut { get; init; }
        public string StdErr { get; init; }
        /// <summary>
        /// Only an exit code of exactly zero counts as success, so 1 or -1 both give false.
        /// </summary>
        public bool Success
        {
            get => ExitCode == 0;
        }
        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append("CliResult");
            stringBuilder.Append(" { ");
            // PrintMembers always returns true, so the text always ends with a space before the
            // brace, as in "CliResult { ExitCode = 0, StdOut = ok, StdErr = , Success = True }".
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }
        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("ExitCode = ");
            builder.Append(ExitCode.ToString());
            builder.Append(", ");
            builder.Append("StdOut = ");
            // Appending through object means a null StdOut adds nothing rather than failing.
            builder.Append((object) StdOut);
            builder.Append(", ");
            builder.Append("StdErr = ");
            builder.Append((object) StdErr);
            builder.Append(", ");
            builder.Append("Success = ");
            builder.Append(Success.ToString());
            return true;
        }
        public static bool operator!=(CliResult left, CliResult right)
        {
            return !(left == right);
        }
        public static bool operator==(CliResult left, CliResult right)
        {
            return left.Equals(right);
        }
        public override int GetHashCode()
        {
            // Only the three stored values are combined; Success is left out because it follows
            // from ExitCode, which keeps hashing consistent with Equals.
            return (EqualityComparer<int>.Default.GetHashCode(ExitCode) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(StdOut)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(StdErr);
        }
        public override bool Equals(object obj)
        {
            // A null or any non-CliResult object compares unequal.
            return obj is CliResult && Equals((CliResult) obj);
        }
        public bool Equals(CliResult other)
        {
            // Strings compare ordinally, and two null streams count as equal.
            return EqualityComparer<int>.Default.Equals(ExitCode, other.ExitCode) && EqualityComparer<string>.Default.Equals(StdOut, other.StdOut) && EqualityComparer<string>.Default.Equals(StdErr, other.StdErr);
        }
        /// <summary>
        /// Out parameters follow the constructor's order, so a deconstruction yields exit code,
        /// stdout, then stderr.
        /// </summary>
        public void Deconstruct(out int ExitCode, out string StdOut, out string StdErr)
        {
            ExitCode = this.ExitCode;
            StdOut = this.StdOut;
            StdErr = this.StdErr;
        }
    }
}
namespace VelraNo.Services
{
    public sealed class AiClientStatus
    {
        public AiClientKind Kind
        {
            get;
            init;
        }
        public bool CliAvailable
        {
            get;
            init;
        }
        public AiClientIntegrationStatus Status
        {
            get;
            init;
        }
        public bool Integrated
        {
            // Only IntegratedOurs makes this true; every other status reads as not integrated.
            get => Status == AiClientIntegrationStatus.IntegratedOurs;
        }
        public string Detail
        {
            get;
            init;
        }
    }
}
namespace VelraNo.Services
{
    public sealed class AiClientActionResult
    {
        public bool Success
        {
            get;
            init;
        }
        public bool UsedCli
        {
            get;
            init;
        }
        public string Detail
        {
            get;
            init;
        }
        public string TokenId
        {
            get;
            init;
        }
        public string WrittenModel
        {
            get;
            init;
        }
        public bool KeyCreated
        {
            get;
            init;
        }
        /// <summary>
        /// Success is fixed to true, and omitted values stay null, or false for keyCreated.
        /// </summary>
        public static AiClientActionResult Ok(bool usedCli, string detail = null, string tokenId = null, string writtenModel = null, bool keyCreated = false)
        {
            return new AiClientActionResult()
            {
                Success = true,
                UsedCli = usedCli,
                Detail = detail,
                TokenId = tokenId,
                WrittenModel = writtenModel,
                KeyCreated = keyCreated
            };
        }
        /// <summary>
        /// Only Detail is set, so UsedCli and KeyCreated read false and TokenId and WrittenModel
        /// read null.
        /// </summary>
        public static AiClientActionResult Fail(string detail)
        {
            return new AiClientActionResult()
            {
                Success = false,
                Detail = detail
            };
        }
    }
}
