// Namespaces the translators name in using directives but no part declares (see 006 src/NamespaceFixer.cs).
namespace Ixvatro.Hadron { internal class NamespaceFixer { } }
namespace Ixvatro.Hadron.CLR.Custom { internal class NamespaceFixer { } }
namespace Ixvatro.Hadron.Compilation { internal class NamespaceFixer { } }
namespace Ixvatro.Hadron.CompilerServices { internal class NamespaceFixer { } }
namespace Ixvatro.Hadron.CreatorAPI { internal class NamespaceFixer { } }
namespace Ixvatro.Hadron.Extensions { internal class NamespaceFixer { } }
namespace Ixvatro.Biml.AdfEmitter.Translation { internal class NamespaceFixer { } }
namespace Ixvatro.Biml.AdfEmitter.Translator { internal class NamespaceFixer { } }
namespace Ixvatro.Biml.AdfEmitter.Extensions { internal class NamespaceFixer { } }
