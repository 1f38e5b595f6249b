/*
 * Reports the user's id, login state, email and membership. Only the login detail is flagged as a
 * warning, when the user is logged out, yet the overall level stays Ok. Members get a translated
 * text followed by their plan between two literal pieces.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelraNo.Helpers;
using VelraNo.Models.Diagnostics;

namespace VelraNo.Services.Diagnostics.Checks;

public sealed class UserInfoCheck : IDiagnosticCheck
{
    private readonly IUserDataSource userData;

    public string Name
    {
        get
        {
            return daa.eqy.aXw();
        }
    }

    public UserInfoCheck(IUserDataSource user)
    {
        userData = user;
    }

    public Task<DiagnosticResult> RunAsync(CancellationToken ct)
    {
        List<DiagnosticDetail> details = new List<DiagnosticDetail>
        {
            new DiagnosticDetail(daa.eqy.BPR(), userData.Uid),
            new DiagnosticDetail(daa.eqy.bRd(), userData.IsLoggedIn ? LanguageManager.GetTranslatedText(daa.eqy.CSV()) : LanguageManager.GetTranslatedText(daa.eqy.cdn()), !userData.IsLoggedIn),
            new DiagnosticDetail(daa.eqy.Da(), userData.Email),
            new DiagnosticDetail(daa.eqy.CtA(), userData.IsVip ? (LanguageManager.GetTranslatedText(daa.eqy.cdo()) + daa.eqy.aee() + userData.Plan + daa.eqy.aeF()) : LanguageManager.GetTranslatedText(daa.eqy.cdO()))
        };
        return Task.FromResult(new DiagnosticResult(Name, details, DiagnosticLevel.Ok));
    }
}
