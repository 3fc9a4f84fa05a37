/*
 * Holds state for one BimlFile: the file, a tier number and two string sets that start empty, one
 * for referenced files and one for referencing files.
 */
using System.Collections.Generic;

using Ixvatro.Flow.FlowFramework;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Model;


namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class BimlFileIncrementalParserContext 
    {
        public int Tier { get; set; }
        public BimlFile BimlFile { get; private set; }
        public HashSet<string> ReferencedBimlFiles { get; private set; }
        public HashSet<string> ReferencingBimlFiles { get; private set; }

        public BimlFileIncrementalParserContext(BimlFile bimlFile)
        {
            this.BimlFile = bimlFile;
            this.ReferencedBimlFiles = new HashSet<string>();
            this.ReferencingBimlFiles = new HashSet<string>();
            // Tier starts as a copy of the file's own tier and can then change independently; this
            // line reads the property assigned above, so it must come after it.
            this.Tier = BimlFile.Tier;
        }

    }
}
