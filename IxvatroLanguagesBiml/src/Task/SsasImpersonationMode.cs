using System;

namespace Ixvatro.Languages.Biml.Task
{
    /// <summary>
    /// Impersonation modes for SSAS; Default is zero and the rest name whose account is used.
    /// </summary>
    public enum SsasImpersonationMode
    {
        Default,
        ImpersonateAccount,
        ImpersonateCurrentUser,
        ImpersonateServiceAccount,
        ImpersonateUnattendedAccount
    }
}
