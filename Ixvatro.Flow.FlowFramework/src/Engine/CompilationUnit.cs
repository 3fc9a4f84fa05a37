/*
 * Pairs a transformer script with the PathResolver used to locate and read it; BulkTransformer
 * creates one per registered script. The constructor sets only these two properties, and the other
 * four stay null until assigned.
 */
using System;
using Ixvatro.Flow.FlowFramework.CoreModel.Framework;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Utility.Files;

namespace Ixvatro.Flow.FlowFramework.Engine
{
    public class CompilationUnit
    {
        public PathResolver PathResolver { get; set; }
        public TransformerBimlScript TransformerBimlScript { get; set; }
        public BimlFile BimlFile { get; set; }
        public String FilePath { get; set; }
        public String ResourceAssemblyPath { get; set; }
        public String ResourceName { get; set; }

        public CompilationUnit(PathResolver pathResolver, TransformerBimlScript transformerBimlScript)
        {
            PathResolver = pathResolver;
            TransformerBimlScript = transformerBimlScript;
        }
    }
}
