/*
 * Only member Unspecified, implicitly zero, so it is also the default value.
 */
using System;

namespace Ixvatro.Languages.Biml.Platform
{
    public enum HadoopAuthentication
    {
        Unspecified
    }
}
