/*
 * Attached properties for FrameworkElement and UIElement instances. They hold a cached cursor, a
 * data template, several strings, objects for button content, command and parameter, and zoom
 * settings. None registers a change callback, so each value is only stored and reported through
 * normal WPF change notification. Some properties are registered with
 * FrameworkElementAttachedProperties as owner but take UIElement in their accessors, so they can
 * be set on any UIElement.
 */
namespace Ixvatro.Windows.Controls.AttachedProperties
{
    using System.Windows;
    using System.Windows.Input;

    public static class FrameworkElementAttachedProperties
    {
        #region CachedOverrideCursor attached DependencyProperty

        /// <summary>
        /// Holds a Cursor object with a default of null. Nothing here reads or sets the global
        /// Mouse override cursor; this is only a storage slot.
        /// </summary>
        public static readonly DependencyProperty CachedOverrideCursorProperty = DependencyProperty.RegisterAttached("CachedOverrideCursor", typeof(Cursor), typeof(FrameworkElementAttachedProperties));

        public static void SetCachedOverrideCursor(FrameworkElement frameworkElement, Cursor value)
        {
            frameworkElement.SetValue(CachedOverrideCursorProperty, value);
        }

        public static Cursor GetCachedOverrideCursor(FrameworkElement frameworkElement)
        {
            return (Cursor)frameworkElement.GetValue(CachedOverrideCursorProperty);
        }

        #endregion

        #region DataTemplate attached DependencyProperty

        public static readonly DependencyProperty DataTemplateProperty = DependencyProperty.RegisterAttached("DataTemplate", typeof(DataTemplate), typeof(FrameworkElementAttachedProperties));

        /// <summary>
        /// The accessors accept any UIElement, not just FrameworkElement, and the default is null.
        /// </summary>
        public static void SetDataTemplate(UIElement uiElement, DataTemplate dataTemplate)
        {
            uiElement.SetValue(DataTemplateProperty, dataTemplate);
        }

        public static DataTemplate GetDataTemplate(UIElement uiElement)
        {
            return (DataTemplate)uiElement.GetValue(DataTemplateProperty);
        }

        #endregion

		#region MissingItemType attached DependencyProperty

        /// <summary>
        /// Plain string storage with a default of null, as are CustomString and UnselectedAssetType
        /// below.
        /// </summary>
        public static readonly DependencyProperty MissingItemTypeProperty = DependencyProperty.RegisterAttached("MissingItemType", typeof(string), typeof(FrameworkElementAttachedProperties));

        public static void SetMissingItemType(UIElement uiElement, string itemType)
        {
            uiElement.SetValue(MissingItemTypeProperty, itemType);
        }

        public static string GetMissingItemType(UIElement uiElement)
        {
            return (string)uiElement.GetValue(MissingItemTypeProperty);
        }

        #endregion
		
		#region CustomString attached DependencyProperty

        public static readonly DependencyProperty CustomStringProperty = DependencyProperty.RegisterAttached("CustomString", typeof(string), typeof(FrameworkElementAttachedProperties));

        public static void SetCustomString(UIElement uiElement, string customValue)
        {
            uiElement.SetValue(CustomStringProperty, customValue);
        }

        public static string GetCustomString(UIElement uiElement)
        {
            return (string)uiElement.GetValue(CustomStringProperty);
        }

        #endregion	

		#region UnselectedAssetType attached DependencyProperty

        public static readonly DependencyProperty UnselectedAssetTypeProperty = DependencyProperty.RegisterAttached("UnselectedAssetType", typeof(string), typeof(FrameworkElementAttachedProperties));

        public static void SetUnselectedAssetType(UIElement uiElement, string unselectedAssetTypeProperty)
        {
            uiElement.SetValue(UnselectedAssetTypeProperty, unselectedAssetTypeProperty);
        }

        public static string GetUnselectedAssetType(UIElement uiElement)
        {
            return (string)uiElement.GetValue(UnselectedAssetTypeProperty);
        }

		#endregion	

		#region Asset attached DependencyProperty

        /// <summary>
        /// Typed as object, so any value is accepted without a type check. The same applies to
        /// ButtonContent, ButtonCommand and ButtonCommandParameter.
        /// </summary>
        public static readonly DependencyProperty AssetProperty = DependencyProperty.RegisterAttached(
            "Asset",
            typeof(object),
            typeof(FrameworkElementAttachedProperties));

        public static void SetAsset(UIElement itemsControl, object asset)
        {
            itemsControl.SetValue(AssetProperty, asset);
        }

        public static object GetAsset(UIElement itemsControl)
        {
            return itemsControl.GetValue(AssetProperty);
        }

        #endregion	

		#region ButtonContent attached DependencyProperty

        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.RegisterAttached(
            "ButtonContent",
            typeof(object),
            typeof(FrameworkElementAttachedProperties));

        public static void SetButtonContent(UIElement itemsControl, object itemType)
        {
            itemsControl.SetValue(ButtonContentProperty, itemType);
        }

        public static object GetButtonContent(UIElement itemsControl)
        {
            return itemsControl.GetValue(ButtonContentProperty);
        }

        #endregion	
		
		#region ButtonCommand attached DependencyProperty

        /// <summary>
        /// Typed as object rather than ICommand, so WPF does not check that the stored value is a
        /// command. Code that reads it has to cast it.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.RegisterAttached(
            "ButtonCommand",
            typeof(object),
            typeof(FrameworkElementAttachedProperties));

        public static void SetButtonCommand(UIElement itemsControl, object itemType)
        {
            itemsControl.SetValue(ButtonCommandProperty, itemType);
        }

        public static object GetButtonCommand(UIElement itemsControl)
        {
            return itemsControl.GetValue(ButtonCommandProperty);
        }

        #endregion

		#region ButtonCommandParameter attached DependencyProperty

        public static readonly DependencyProperty ButtonCommandParameterProperty = DependencyProperty.RegisterAttached(
            "ButtonCommandParameter",
            typeof(object),
            typeof(FrameworkElementAttachedProperties));

        public static void SetButtonCommandParameter(UIElement itemsControl, object itemType)
        {
            itemsControl.SetValue(ButtonCommandParameterProperty, itemType);
        }

        public static object GetButtonCommandParameter(UIElement itemsControl)
        {
            return itemsControl.GetValue(ButtonCommandParameterProperty);
        }

        #endregion

		#region ZoomLevel attached DependencyProperty

        /// <summary>
        /// The default is written as 1d because PropertyMetadata's default must exactly match the
        /// registered double type. An int 1 would make the registration throw when the class is
        /// first initialised. An element with no value set therefore reports 1.0.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.RegisterAttached(
            "ZoomLevel",
            typeof(double),
            typeof(FrameworkElementAttachedProperties),
            new PropertyMetadata(1d));

        public static void SetZoomLevel(FrameworkElement itemsControl, double zoomLevel)
        {
            itemsControl.SetValue(ZoomLevelProperty, zoomLevel);
        }

        public static double GetZoomLevel(FrameworkElement itemsControl)
        {
            return (double)itemsControl.GetValue(ZoomLevelProperty);
        }

		#endregion

		#region ScaleWithZoomLevel attached DependencyProperty

        /// <summary>
        /// Defaults to true, so every element reports that it scales with the zoom level until one
        /// explicitly sets false.
        /// </summary>
        public static readonly DependencyProperty ScaleWithZoomLevelProperty = DependencyProperty.RegisterAttached(
            "ScaleWithZoomLevel",
            typeof(bool),
            typeof(FrameworkElementAttachedProperties),
            new PropertyMetadata(true));

        public static void SetScaleWithZoomLevel(FrameworkElement itemsControl, bool zoomLevel)
        {
            itemsControl.SetValue(ScaleWithZoomLevelProperty, zoomLevel);
        }

        public static bool GetScaleWithZoomLevel(FrameworkElement itemsControl)
        {
            return (bool)itemsControl.GetValue(ScaleWithZoomLevelProperty);
        }

        #endregion
    }
}
