/*
 * Five authentication choices numbered zero to four in declaration order, so BasicAuthentication
 * is the default.
 */
using System;

namespace Ixvatro.Languages.Biml
{
    public enum ODataAuthentication
    {
        BasicAuthentication,
        MicrosoftDynamicsAxOnline,
        MicrosoftDynamicsCrmOnline,
        MicrosoftOnlineService,
        WindowsAuthentication
    }
}
