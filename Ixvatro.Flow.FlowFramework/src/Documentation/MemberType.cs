namespace Ixvatro.Flow.FlowFramework.Documentation
{
    /// <summary>
    /// List of the various member types
    /// </summary>
    public enum MemberType
    {
        /// <summary>
        /// Values follow declaration order. Reordering changes any stored value.
        /// </summary>
        Property,
        Method,
        Event,
        ExtensionMethod,
        EnumValue,
        Annotation,
        UtilityMethod,
        Example
    }
}
