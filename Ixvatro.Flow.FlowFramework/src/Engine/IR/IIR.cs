using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Validation;

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    /// <summary>
    /// Clonable, and CompilerSettings keeps the settings that were in effect when this IR was
    /// produced.
    /// </summary>
    public interface IIR : ICloneable
    {
        /// <summary>
        /// The name of this stage
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// The compiler settings that this IR was produced with.
        /// </summary>
        IDictionary<string, object> CompilerSettings { get; }
    }
}
