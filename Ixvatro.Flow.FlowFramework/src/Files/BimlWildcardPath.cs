namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// One path or wildcard pattern of a project file's "Sources", "Includes" or "Templates" items.
    /// </summary>
    public class BimlWildcardPath
    {
        public XmlIRDocumentType EmitType { get; private set; }

        public string WildcardPath { get; private set; }

        /// <summary>
        /// The item type names the document type: "Includes" gives Include, "Templates" gives
        /// Template and anything else Source.
        /// </summary>
        public BimlWildcardPath(string itemType, string wildcardPath)
        {
            switch (itemType)
            {
                case "Includes":
                    EmitType = XmlIRDocumentType.Include;
                    break;
                case "Templates":
                    EmitType = XmlIRDocumentType.Template;
                    break;
                default:
                    EmitType = XmlIRDocumentType.Source;
                    break;
            }

            WildcardPath = wildcardPath;
        }
    }
}
