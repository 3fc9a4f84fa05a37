/*
 * Extends an XmlIR with what a later stage needs for an abstract syntax tree: a root item, root
 * and base node types, a fresh table of unbound references, and a BulkTransformer built from the
 * root node type and the compiler settings copied from the source IR.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Ixvatro.Flow.FlowFramework.Model;

#endregion

namespace Ixvatro.Flow.FlowFramework.Engine.IR
{
    public class AstIR : XmlIR
    {
        #region Public Properties

        public override string Name
        {
            get
            {
                return "ASTIR";
            }
        }

        public IRootItem RootItem { get; set; }
        public Type RootNodeType { get; set; }
        public Type BaseNodeType { get; set; }
        public BulkTransformer BulkTransformer { get; private set; }

        public Binding.UnboundReferences UnboundReferences { get; set; }

        #endregion

        #region Constructors

        public AstIR(XmlIR xmlIR, Type baseNodeType, Type rootNodeType, Engine.Kernel.RunnableContext runnableContext,
                     IEnumerable<string> standardAssemblyReferences, IEnumerable<string> standardImports)
            : base(xmlIR)
        {
            UnboundReferences = new Binding.UnboundReferences();
            CompilerSettings = xmlIR.CompilerSettings;
            BaseNodeType = baseNodeType;
            // RootNodeType has to be set before the next line runs, because the BulkTransformer
            // constructor receives it along with the CompilerSettings assigned just above.
            RootNodeType = rootNodeType;
            BulkTransformer = new BulkTransformer(RootNodeType, runnableContext, CompilerSettings, standardAssemblyReferences, standardImports);
        }

        #endregion
    }
}
