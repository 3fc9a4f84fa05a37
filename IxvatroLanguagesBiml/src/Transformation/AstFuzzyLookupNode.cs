using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using Ixvatro.Flow.FlowFramework.Engine;
using Ixvatro.Flow.FlowFramework.Engine.Binding;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Validation;
using Ixvatro.Utility.Collections;
using Ixvatro.Utility.Common;
using Ixvatro.Languages.Biml;
using Ixvatro.Languages.Biml.AstExtensions;
using Ixvatro.Languages.Biml.Connection;
using Ixvatro.Languages.Biml.Cube;
using Ixvatro.Languages.Biml.DataFactory;
using Ixvatro.Languages.Biml.Dimension;
using Ixvatro.Languages.Biml.Fact;
using Ixvatro.Languages.Biml.FileFormat;
using Ixvatro.Languages.Biml.Metadata;
using Ixvatro.Languages.Biml.Platform;
using Ixvatro.Languages.Biml.Project;
using Ixvatro.Languages.Biml.Script;
using Ixvatro.Languages.Biml.Table;
using Ixvatro.Languages.Biml.Tabular;
using Ixvatro.Languages.Biml.Task;
using Ixvatro.Languages.Biml.Transformation.Destination;

namespace Ixvatro.Languages.Biml.Transformation
{
    public partial class AstFuzzyLookupNode : AstSingleInTransformationNode
    {
        private AstDataflowOutputPathNode _outputPath;
        private int _outputPathSetCount;
        private bool _autoPassThroughInputColumns;
        private int _autoPassThroughInputColumnsSetCount;
        private AstConnectionBaseNode _connection;
        private int _connectionSetCount;
        private bool _copyReferenceTable;
        private int _copyReferenceTableSetCount;
        private bool _dropExistingIndex;
        private int _dropExistingIndexSetCount;
        private string _exhaustive;
        private int _exhaustiveSetCount;
        private string _matchIndexName;
        private int _matchIndexNameSetCount;
        private FuzzyLookupTransformMatchIndexOption _matchIndexOptions;
        private int _matchIndexOptionsSetCount;
        private string _maxMemoryUsage;
        private int _maxMemoryUsageSetCount;
        private string _minSimilarity;
        private int _minSimilaritySetCount;
        private AstTableNode _referenceTable;
        private int _referenceTableSetCount;
        private bool _warmCaches;
        private int _warmCachesSetCount;

        public AstFuzzyLookupNode(IFrameworkItem parentItem)
            : base(parentItem)
        {
            OutputPath = new AstDataflowOutputPathNode(this) { Name = "Output" };
        }

        [AstXNameBinding("OutputPath", PropertyRole.Definition, SchemaType.Child, false)]
        public AstDataflowOutputPathNode OutputPath
        {
            get { return _outputPath; }
            set { SetChild(ref _outputPath, value, "OutputPath", ref _outputPathSetCount); }
        }

        [AstXNameBinding("AutoPassThroughInputColumns", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool AutoPassThroughInputColumns
        {
            get { return _autoPassThroughInputColumns; }
            set { SetValue(ref _autoPassThroughInputColumns, value, "AutoPassThroughInputColumns", ref _autoPassThroughInputColumnsSetCount); }
        }

        [AstXNameBinding("ConnectionName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstConnectionBaseNode Connection
        {
            get { return _connection; }
            set
            {
                SetReference(ref _connection, value, "Connection", ref _connectionSetCount);
                OnConnectionChanged();
            }
        }

        partial void OnConnectionChanged();

        [AstXNameBinding("CopyReferenceTable", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool CopyReferenceTable
        {
            get { return _copyReferenceTable; }
            set { SetValue(ref _copyReferenceTable, value, "CopyReferenceTable", ref _copyReferenceTableSetCount); }
        }

        [AstXNameBinding("DropExistingIndex", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool DropExistingIndex
        {
            get { return _dropExistingIndex; }
            set { SetValue(ref _dropExistingIndex, value, "DropExistingIndex", ref _dropExistingIndexSetCount); }
        }

        [AstXNameBinding("Exhaustive", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string Exhaustive
        {
            get { return _exhaustive; }
            set { SetValue(ref _exhaustive, value, "Exhaustive", ref _exhaustiveSetCount); }
        }

        [AstXNameBinding("MatchIndexName", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MatchIndexName
        {
            get { return _matchIndexName; }
            set { SetValue(ref _matchIndexName, value, "MatchIndexName", ref _matchIndexNameSetCount); }
        }

        [AstXNameBinding("MatchIndexOptions", PropertyRole.Definition, SchemaType.Attribute, false)]
        public FuzzyLookupTransformMatchIndexOption MatchIndexOptions
        {
            get { return _matchIndexOptions; }
            set { SetValue(ref _matchIndexOptions, value, "MatchIndexOptions", ref _matchIndexOptionsSetCount); }
        }

        [AstXNameBinding("MaxMemoryUsage", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MaxMemoryUsage
        {
            get { return _maxMemoryUsage; }
            set { SetValue(ref _maxMemoryUsage, value, "MaxMemoryUsage", ref _maxMemoryUsageSetCount); }
        }

        [AstXNameBinding("MinSimilarity", PropertyRole.Definition, SchemaType.Attribute, false)]
        public string MinSimilarity
        {
            get { return _minSimilarity; }
            set { SetValue(ref _minSimilarity, value, "MinSimilarity", ref _minSimilaritySetCount); }
        }

        [AstXNameBinding("ReferenceTableName", PropertyRole.Reference, SchemaType.Attribute, false)]
        public AstTableNode ReferenceTable
        {
            get { return _referenceTable; }
            set
            {
                SetReference(ref _referenceTable, value, "ReferenceTable", ref _referenceTableSetCount);
                OnReferenceTableChanged();
            }
        }

        partial void OnReferenceTableChanged();

        [AstXNameBinding("WarmCaches", PropertyRole.Definition, SchemaType.Attribute, false)]
        public bool WarmCaches
        {
            get { return _warmCaches; }
            set { SetValue(ref _warmCaches, value, "WarmCaches", ref _warmCachesSetCount); }
        }

        public static new string FriendlyTypeNameStatic
        {
            get { return "AstFuzzyLookupNode"; }
        }

        public override string GetSchemaLocalName()
        {
            return "FuzzyLookup";
        }

        protected override void ParseAttribute(XAttribute attribute, ParserContext context)
        {
            if (attribute.Name == "AutoPassThroughInputColumns")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    AutoPassThroughInputColumns = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("AutoPassThroughInputColumns");
                return;
            }

            if (attribute.Name == "ConnectionName")
            {
                AddUnboundReference("Connection", attribute, context);
                return;
            }

            if (attribute.Name == "CopyReferenceTable")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    CopyReferenceTable = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("CopyReferenceTable");
                return;
            }

            if (attribute.Name == "DropExistingIndex")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    DropExistingIndex = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("DropExistingIndex");
                return;
            }

            if (attribute.Name == "Exhaustive")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    Exhaustive = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("Exhaustive");
                return;
            }

            if (attribute.Name == "MatchIndexName")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MatchIndexName = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MatchIndexName");
                return;
            }

            if (attribute.Name == "MatchIndexOptions")
            {
                FuzzyLookupTransformMatchIndexOption value;
                if (TryParseValue(attribute, out value))
                {
                    MatchIndexOptions = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MatchIndexOptions");
                return;
            }

            if (attribute.Name == "MaxMemoryUsage")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MaxMemoryUsage = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MaxMemoryUsage");
                return;
            }

            if (attribute.Name == "MinSimilarity")
            {
                string value;
                if (TryParseValue(attribute, out value))
                {
                    MinSimilarity = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("MinSimilarity");
                return;
            }

            if (attribute.Name == "ReferenceTableName")
            {
                AddUnboundReference("ReferenceTable", attribute, context);
                return;
            }

            if (attribute.Name == "WarmCaches")
            {
                bool value;
                if (TryParseValue(attribute, out value))
                {
                    WarmCaches = value;
                }

                attribute.AddAnnotation(this);
                attribute.AddAnnotation("WarmCaches");
                return;
            }

            base.ParseAttribute(attribute, context);
        }

        public override VulcanCollection<IFrameworkItem> DefinedAstNodes()
        {
            VulcanCollection<IFrameworkItem> list = base.DefinedAstNodes();
            list.Add(OutputPath);
            return list;
        }

        protected override bool BindReference(SymbolTable symbolTable, string propertyName, bool addToHeadOfCollectionByDefault, string value, int index, bool disableXObjectRebinding)
        {
            if (propertyName == "Connection")
            {
                AstConnectionBaseNode referenceValue = LookupReference<AstConnectionBaseNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    Connection = referenceValue;
                    return true;
                }
            }

            if (propertyName == "ReferenceTable")
            {
                AstTableNode referenceValue = LookupReference<AstTableNode>(symbolTable, value);
                if (referenceValue != null)
                {
                    ReferenceTable = referenceValue;
                    return true;
                }
            }

            return base.BindReference(symbolTable, propertyName, addToHeadOfCollectionByDefault, value, index, disableXObjectRebinding);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override void ForceNull(string propertyName, int collectionIndex)
        {
            if (propertyName == "Connection")
            {
                Connection = null;
            }

            if (propertyName == "ReferenceTable")
            {
                ReferenceTable = null;
            }

            base.ForceNull(propertyName, collectionIndex);
        }

        protected override void GetBimlAttributeFragment(CulturedStringBuilder builder)
        {
            base.GetBimlAttributeFragment(builder);
            EmitAttribute(builder, "AutoPassThroughInputColumns", AutoPassThroughInputColumns, default(bool));
            EmitReferenceAttribute(builder, "ConnectionName", Connection);
            EmitAttribute(builder, "CopyReferenceTable", CopyReferenceTable, default(bool));
            EmitAttribute(builder, "DropExistingIndex", DropExistingIndex, default(bool));
            EmitAttribute(builder, "Exhaustive", Exhaustive, null);
            EmitAttribute(builder, "MatchIndexName", MatchIndexName, null);
            EmitAttribute(builder, "MatchIndexOptions", MatchIndexOptions, default(FuzzyLookupTransformMatchIndexOption));
            EmitAttribute(builder, "MaxMemoryUsage", MaxMemoryUsage, null);
            EmitAttribute(builder, "MinSimilarity", MinSimilarity, null);
            EmitReferenceAttribute(builder, "ReferenceTableName", ReferenceTable);
            EmitAttribute(builder, "WarmCaches", WarmCaches, default(bool));
        }

        public override bool StructureEquals(object value)
        {
            var node = value as AstFuzzyLookupNode;
            if (node == null || !base.StructureEquals(value))
            {
                return false;
            }

            return ChildStructureEquals(OutputPath, node.OutputPath)
                && Equals(AutoPassThroughInputColumns, node.AutoPassThroughInputColumns)
                && ReferenceStructureEquals(Connection, node.Connection)
                && Equals(CopyReferenceTable, node.CopyReferenceTable)
                && Equals(DropExistingIndex, node.DropExistingIndex)
                && Equals(Exhaustive, node.Exhaustive)
                && Equals(MatchIndexName, node.MatchIndexName)
                && Equals(MatchIndexOptions, node.MatchIndexOptions)
                && Equals(MaxMemoryUsage, node.MaxMemoryUsage)
                && Equals(MinSimilarity, node.MinSimilarity)
                && ReferenceStructureEquals(ReferenceTable, node.ReferenceTable)
                && Equals(WarmCaches, node.WarmCaches);
        }
    }
}
