// Namespaces the validators name in using directives but take nothing from (see 006 src/NamespaceFixer.cs).
namespace Ixvatro.Flow.FlowFramework.Schema { class NamespaceFixer { } }
namespace Ixvatro.Modeling { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.AstExtensions { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Validators { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Principal { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Cube.Action { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Cube.Calculation { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.Cube.Partition { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.MeasureGroup { class NamespaceFixer { } }
namespace Ixvatro.Languages.Biml.LogProvider { class NamespaceFixer { } }
