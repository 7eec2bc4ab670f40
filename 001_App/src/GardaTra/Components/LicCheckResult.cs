/*
 * Lists licence check outcomes, from valid licence or trial through expiry, mismatches and
 * connection failures.
 */
namespace GardaTra.Components
{
    /// <summary>
    /// Members are numbered implicitly from 0, so default(LicCheckResult) equals ValidLicence.
    /// </summary>
    public enum LicCheckResult
    {
        ValidLicence, ValidTrial, FirstRun, TrialExpired, NotFound, Expired, WrongDomain, WrongVersion, NoFreeNetworkLicence, NoFreeSingleLicence, HardwareChanged, NoInternet, ConnectionFailed, Unknown
    }
}
