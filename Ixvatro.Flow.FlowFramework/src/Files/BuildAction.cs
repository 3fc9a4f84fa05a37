namespace Ixvatro.Flow.FlowFramework.Files
{
    /// <summary>
    /// How the project build treats a file.
    /// </summary>
    public enum BuildAction
    {
        /// <summary>
        /// The file takes part in the build as a Biml source.
        /// </summary>
        None,

        /// <summary>
        /// The file is compiled into the build's code.
        /// </summary>
        Build,

        /// <summary>
        /// The file is expanded live while it is edited.
        /// </summary>
        Live,

        /// <summary>
        /// The file runs before the others as a preprocessing step.
        /// </summary>
        Preprocess,

        /// <summary>
        /// The file is only referenced by other files.
        /// </summary>
        Reference,

        /// <summary>
        /// The file is a template whose text is used as it is.
        /// </summary>
        StaticText
    }
}
