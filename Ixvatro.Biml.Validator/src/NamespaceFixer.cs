// Namespaces the validators name in using directives but take nothing from (see 006 src/NamespaceFixer.cs).
namespace Ixvatro.Flow.FlowFramework.Schema { class NamespaceFixer { } }
namespace Ixvatro.Modeling { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Validators { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.AstExtensions { class NamespaceFixer { } }
