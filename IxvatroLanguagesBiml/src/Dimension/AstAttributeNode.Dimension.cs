namespace Ixvatro.Languages.Biml.Dimension
{
    public partial class AstAttributeNode
    {
        /// <summary>
        /// The dimension that defines the attribute.
        /// </summary>
        public AstDimensionMetadataNode Dimension
        {
            get { return FirstParent<AstDimensionMetadataNode>(); }
        }
    }
}
