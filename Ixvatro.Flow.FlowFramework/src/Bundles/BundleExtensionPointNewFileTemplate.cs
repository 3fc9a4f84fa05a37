namespace Ixvatro.Flow.FlowFramework.Bundles
{
    using Ixvatro.Flow.FlowFramework.Model;

    /// <summary>
    /// The new file template of an extension point as an item of the bundle model. The extension
    /// point itself keeps the template text in its NewFileTemplate property.
    /// </summary>
    public class BundleExtensionPointNewFileTemplate : BundleItem
    {
        public BundleExtensionPointNewFileTemplate(IFrameworkItem parentItem) :
                base(parentItem)
        {
        }
    }
}
