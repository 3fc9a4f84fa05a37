/*
 * Attribute that gives a phase class or struct one display name; ToString returns that name, so
 * the attribute prints as the name itself.
 */
using System;

namespace Ixvatro.Flow.FlowFramework.Engine.Kernel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false)]
    public sealed class PhaseFriendlyNameAttribute : Attribute
    {
        public PhaseFriendlyNameAttribute(string phaseFriendlyName)
        {
            this.PhaseFriendlyName = phaseFriendlyName;
        }

        public override string ToString()
        {
            return this.PhaseFriendlyName;
        }

        public string PhaseFriendlyName { get; private set; }
    }
}
