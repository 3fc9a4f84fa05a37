// Namespaces that files of this part name in using directives (or XAML xmlns) but take nothing from. Each empty
// internal class gives its namespace one type, so those using directives compile (the project's NamespaceFixer pattern).
namespace DataflowDiagramSurface.Widgets { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Dataflow.Parameters.TableModel { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Global { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Logging { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Variables { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Connection { class NamespaceFixer { } }
namespace Ixvatro.Globalization { class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.Services { class NamespaceFixer { } }
