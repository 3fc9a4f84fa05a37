namespace DataflowDiagramSurface.ViewModels
{
    /// <summary>
    /// Defines the direction an anchor faces.
    /// </summary>
    public enum AnchorOrientation
    {
        /// <summary>
        /// Zero is the default, so an unset anchor counts as Disconnected.
        /// </summary>
        Disconnected = 0,
        LeftFacing = 1,
        CenterFacing = 2,
        RightFacing = 3,
    }
}
