// Namespaces that files of this part name in using directives but take nothing from. Each empty internal class gives
// its namespace one type, so those using directives compile (the project's NamespaceFixer pattern).
namespace Ixvatro.BimlStudio.Visualization { class NamespaceFixer { } }
namespace Ixvatro.BimlStudio.Visualization.Styling { class NamespaceFixer { } }
namespace Ixvatro.BimlStudio.Visualization.Schema { class NamespaceFixer { } }
namespace Ixvatro.BimlStudio.Visualization.Styling.Rules { class NamespaceFixer { } }
namespace Ixvatro.BimlStudio.Engine { class NamespaceFixer { } }
namespace Ixvatro.BimlStudio.ViewModels.DataflowView { class NamespaceFixer { } }
namespace Ixvatro.Windows.KeyBinding { class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.Common { class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.Editors { class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.AutoFilter { class NamespaceFixer { } }
