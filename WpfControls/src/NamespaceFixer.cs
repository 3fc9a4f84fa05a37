// Namespaces that files of this part name in using directives but that hold no types (yet).
namespace Ixvatro.Windows.Controls.Commands { internal class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.Messages { internal class NamespaceFixer { } }
namespace Ixvatro.Windows.Controls.Enumerations { internal class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Model.Directives { internal class NamespaceFixer { } }
