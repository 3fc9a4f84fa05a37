// Namespaces that files of this part name in using directives but take nothing from. Each empty
// internal class gives its namespace one type, so those using directives compile (the
// NamespaceFixer pattern of the project's Hadron extensions).
namespace Ixvatro.Biml.Extensions.Linq { class NamespaceFixer { } }
namespace Ixvatro.Biml.Extensions.Model.ControlFlow { class NamespaceFixer { } }
