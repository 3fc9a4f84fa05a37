/*
 * Exception for a target SSIS version below a component's minimum; its message names both
 * versions.
 */
using System;
using Ixvatro.Languages.Biml.Platform;

namespace Ixvatro.Biml.SsisEmitter.Translator
{
    public class IncompatibleSsisVersionException : Exception
    {
        public IncompatibleSsisVersionException(SsisVersion version, SsisVersion minVersion) : base("The target version of SSIS is not compatible with this component: " + version.ToString() + ". This component is only available in " + minVersion.ToString() + " and higher.") { }
    }
}
