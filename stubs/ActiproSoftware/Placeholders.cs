// Namespaces of the editor controls library that 011 files name but whose types are not written yet.
namespace ActiproSoftware.Windows.Controls.SyntaxEditor.Addons.DotNet.Implementation { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Outlining { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Outlining.Implementation { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Scopes { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Scopes.Implementation { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.LLParser { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Parsing.LLParser.Implementation { internal class NamespaceFixer { } }
namespace ActiproSoftware.Windows.Controls { internal class NamespaceFixer { } }
namespace ActiproSoftware.Text.Reflection.Implementation { internal class NamespaceFixer { } }
