namespace Ixvatro.Flow.FlowFramework.Bundles
{
    /// <summary>
    /// Defines the types of Xml that exist within an Xml flow file
    /// </summary>
    public enum BundleExtensionPointType
    {
        /// <summary>
        /// BimlScript is 0, so an unset value reads as BimlScript, not as the Text fallback. Values
        /// follow declaration order, so inserting a member shifts all later values, Text included.
        /// </summary>
        BimlScript,

        /// <summary>
        /// Xml element type with that corresponds with the root of an ExtensionLibrary.Xml file
        /// </summary>
        Transformer,

        Framework,

        BuildConfiguration,

        /// <summary>
        /// Xml element type with that corresponds with the root of a .sqlx file
        /// </summary>
        Sql,

        /// <summary>
        /// Xml element type with that corresponds with the root of a .mdxx file
        /// </summary>
        Mdx,

        /// <summary>
        /// Xml element type with that corresponds with the root of a .cs file
        /// </summary>
        CSharp,

        /// <summary>
        /// Xml element type with that corresponds with the root of a .VB file
        /// </summary>
        VisualBasic,

        /// <summary>
        /// Any text file that could not be matched up to a specific extension point BundleType.
        /// </summary>
        Text
    }
}
