// Stand-ins for the editor application shell, which is not in this code, written from the callers in
// Ixvatro.BimlStudio (WebComponentSyncManager, BundleSettingsEditorViewModel, WebEditor, OdataSourceEditor,
// MSBuildProjectSubsetProcessExitedEventArgs). They hold only the members those callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using Ixvatro.BimlStudio.Editors;
using Ixvatro.BimlStudio.ViewModels;
using Ixvatro.Flow.FlowFramework.Files;
using Ixvatro.Flow.FlowFramework.Markup;
using Ixvatro.Languages.Biml;
using Ixvatro.Windows.Controls.ViewModel;

namespace Ixvatro.BimlStudio.ViewModels
{
    /// <summary>
    /// The open project's compiled model (stand-in: holds the root node the host sets).
    /// </summary>
    public partial class AstEngineViewModel
    {
        private static readonly AstEngineViewModel _instance = new AstEngineViewModel();

        public static AstEngineViewModel GetInstance()
        {
            return _instance;
        }

        public AstRootNode AstRootNode { get; set; }
    }

    /// <summary>
    /// The tree view model shown for a Biml node (a node's PropertyChangeNotificationTarget).
    /// </summary>
    public class AstNodeViewModel : ViewModelBase
    {
        public AstNodeViewModel(AstNode astNode, ViewModelBase treeParent)
            : base(treeParent)
        {
            AstNode = astNode;
        }

        /// <summary>
        /// A node's own view model: it becomes the node's PropertyChangeNotificationTarget, so the CreateViewModel
        /// factories find it again instead of wrapping the node twice.
        /// </summary>
        public AstNodeViewModel(AstNode astNode, ViewModelBase logicalParent, ViewModelBase treeParent)
            : this(astNode, treeParent)
        {
            astNode.PropertyChangeNotificationTarget = this;
        }

        public AstNode AstNode { get; private set; }

        public virtual ImageSource Icon16
        {
            get { return null; }
        }

        /// <summary>
        /// The view model a loaded language extension maps to the node's type (FlowLanguageExtensionViewModelMapping on
        /// a class with a (node, logicalParent, treeParent) constructor), or null when none does.
        /// </summary>
        public static AstNodeViewModel CreateLanguageExtensionViewModel(AstNode astNode, ViewModelBase logicalParent, ViewModelBase treeParent)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic)
                {
                    continue;
                }

                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types)
                {
                    if (typeof(AstNodeViewModel).IsAssignableFrom(type) && !type.IsAbstract
                        && type.GetCustomAttributes(typeof(FlowLanguageExtensionViewModelMappingAttribute), false)
                               .Cast<FlowLanguageExtensionViewModelMappingAttribute>().Any(a => a.ModelType == astNode.GetType()))
                    {
                        return (AstNodeViewModel)Activator.CreateInstance(type, astNode, logicalParent, treeParent);
                    }
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Kinds of build process runs.
    /// </summary>
    public enum ProcessRunnerType
    {
        MSBuild
    }
}

namespace Ixvatro.BimlStudio.ViewModels.LogicalView
{
    /// <summary>
    /// The logical-view item of a bundle file.
    /// </summary>
    public partial class BundleFileViewModel : ViewModelBase
    {
        public BundleFileViewModel(BundleFile bundleFile, ViewModelBase treeParent)
            : base(treeParent)
        {
            BundleFile = bundleFile;
        }

        public BundleFile BundleFile { get; private set; }
    }
}

namespace Ixvatro.BimlStudio.Editors
{
    /// <summary>
    /// Base of the document editors; SelectedViewModels is the selection inside the editor.
    /// </summary>
    public class DesignerEditor : UserControl
    {
        public IReadOnlyCollection<AstNodeViewModel> SelectedViewModels { get; set; }
    }
}

namespace Ixvatro.BimlStudio.Editors.Package.DetailsControls.Transformations.Transformation
{
    /// <summary>
    /// Base of the details editors of data flow transformations.
    /// </summary>
    public class TransformationEditorBase : UserControl
    {
    }

    public interface IFocusDataflowColumn
    {
        void FocusDataflowColumns();
    }

    public interface IFocusDataflowParameter
    {
        void FocusDataflowParameters();
    }
}

namespace Ixvatro.BimlStudio.Editors.Package.DetailsControls.Primitives
{
    /// <summary>
    /// Expandable grid of a transformation's variable/parameter mappings.
    /// </summary>
    public class VariableParameterMappingsControl : UserControl
    {
        public Expander Expander;
        public DataGrid expressionsDataGrid;

        public VariableParameterMappingsControl()
        {
            expressionsDataGrid = new DataGrid();
            Expander = new Expander { Content = expressionsDataGrid };
            Content = Expander;
        }
    }

    /// <summary>
    /// Expandable grid of a transformation's column mappings.
    /// </summary>
    public class DataflowColumnMappingsControl : UserControl
    {
        public Expander Expander;
        public DataGrid mappingsDataGrid;

        public DataflowColumnMappingsControl()
        {
            mappingsDataGrid = new DataGrid();
            Expander = new Expander { Content = mappingsDataGrid };
            Content = Expander;
        }
    }
}

namespace Ixvatro.BimlStudio.Views
{
    /// <summary>
    /// The main window; its dock site holds the document windows.
    /// </summary>
    public class Window1 : Window
    {
        public Window1()
        {
            DockSite = new DockSite();
            Content = DockSite;
        }

        public DockSite DockSite { get; private set; }
    }
}

namespace Ixvatro.BimlStudio.AttachedProperties
{
    /// <summary>
    /// The editor a docking window shows.
    /// </summary>
    public static class DockingWindowAttachedProperties
    {
        public static readonly DependencyProperty EditorProperty = DependencyProperty.RegisterAttached("Editor", typeof(DesignerEditor), typeof(DockingWindowAttachedProperties));

        public static DesignerEditor GetEditor(DependencyObject obj)
        {
            return (DesignerEditor)obj.GetValue(EditorProperty);
        }

        public static void SetEditor(DependencyObject obj, DesignerEditor value)
        {
            obj.SetValue(EditorProperty, value);
        }
    }
}
