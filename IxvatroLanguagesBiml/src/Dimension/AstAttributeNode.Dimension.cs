using System.Collections.Generic;
using System.Linq;
using Ixvatro.Languages.Biml.Cube;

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

        /// <summary>
        /// True for the dimension's key attribute and for every attribute its relationships
        /// reach from the key, parent to child; false for an attribute outside a dimension.
        /// </summary>
        public bool IsAttributeRelatedToKey()
        {
            var dimension = Dimension;
            if (dimension == null)
            {
                return false;
            }

            var reached = new HashSet<AstAttributeNode>(dimension.Attributes.Where(a => a.AttributeUsage == SsasAttributeUsage.Key));
            var pending = new Queue<AstAttributeNode>(reached);
            while (pending.Count > 0)
            {
                AstAttributeNode current = pending.Dequeue();
                foreach (AstAttributeRelationshipNode relationship in dimension.Relationships.Where(r => r.ParentAttribute == current && r.ChildAttribute != null))
                {
                    if (reached.Add(relationship.ChildAttribute))
                    {
                        pending.Enqueue(relationship.ChildAttribute);
                    }
                }
            }

            return reached.Contains(this);
        }
    }
}
