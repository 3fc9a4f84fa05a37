using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Properties;
namespace Ixvatro.Flow.FlowFramework.Model
{
    /// <summary>
    /// Determines the settings that will be used to compile a given project
    /// </summary>
    public interface IBuildSettings
    {
        /// <summary>
        /// Gets or sets the collection of .biml files to compile.
        /// </summary>
        IEnumerable<BimlFile> BimlFiles { get; set; }
    }
}
