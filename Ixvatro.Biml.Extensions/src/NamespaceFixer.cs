// Namespaces that files of this part name in using directives but take nothing from. Each empty
// internal class gives its namespace one type, so those using directives compile (the
// NamespaceFixer pattern of Hadron/Extensions/Biml.Flex.cs).
namespace Biml { class NamespaceFixer { } }
namespace Biml.Constants { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Events.Specification { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Events.Specification.Model { class NamespaceFixer { } }
namespace Ixvatro.Flow.FlowFramework.Extensions { class NamespaceFixer { } }
