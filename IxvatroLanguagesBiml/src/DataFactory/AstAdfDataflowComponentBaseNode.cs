/*
 * Acts as the abstract base for dataflow components, each owning a single output stream child. The
 * constructor creates that stream and names it "Output", so every subclass starts with one. The
 * stream is stored through SetChild and appears in the defined-node list. DuplicateInto copies it
 * with DuplicateChild and MergeFrom combines it with MergeChild, each time after the base class
 * has handled its own members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Dataflow;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Layout;
using Ixvatro.Languages.Biml.LogProvider;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Principal;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.DataFactory
{
    public abstract partial class AstAdfDataflowComponentBaseNode : AstNamedNode
    {
        /// <summary>
        /// Written only through the OutputStream setter, which hands SetChild the property name and
        /// this counter.
        /// </summary>
        private AstAdfDataflowOutputStreamNode _outputStream;
        private int _outputStreamSetCount;

        protected AstAdfDataflowComponentBaseNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            // Assigned through the property rather than the field, so even the initial stream is
            // stored via SetChild; it can be replaced later through the same setter.
            OutputStream = new AstAdfDataflowOutputStreamNode(this) { Name = "Output" };
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstAdfDataflowComponentBaseNode"; }
        }

        /// <summary>
        /// The stream a sink's InputStreamName names; the emitter writes the component that owns
        /// it as the sink's input.
        /// </summary>
        public AstAdfDataflowOutputStreamNode OutputStream
        {
            get { return _outputStream; }
            set { SetChild(ref _outputStream, value, "OutputStream", ref _outputStreamSetCount); }
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            // Adds the stream only when one is set; with the stream from the constructor in place
            // the list gains exactly one item.
            if (_outputStream != null)
            {
                list.Add(_outputStream);
            }
            return list;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void DuplicateInto(IFrameworkItem targetItem, Dictionary<IFrameworkItem, IFrameworkItem> duplicateMapping)
        {
            base.DuplicateInto(targetItem, duplicateMapping);
            var result = targetItem as AstAdfDataflowComponentBaseNode;
            if (result == null)
            {
                throw new ArgumentException("Provided target node is not of the correct type.");
            }

            // The copy made by DuplicateChild replaces whatever stream the target already held,
            // including the one its own constructor created.
            result.OutputStream = DuplicateChild(OutputStream, duplicateMapping);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void MergeFrom(IFrameworkItem frameworkItem, UnboundReferences unboundReferences, bool mergeBoundXObjects)
        {
            base.MergeFrom(frameworkItem, unboundReferences, mergeBoundXObjects);
            var node = (AstAdfDataflowComponentBaseNode)frameworkItem;
            // Hard cast throws on a node of another type; MergeChild receives both streams and its
            // result becomes this node's stream.
            OutputStream = MergeChild(OutputStream, node.OutputStream, unboundReferences, mergeBoundXObjects);
        }
    }
}
