// Namespaces of the browser host that the callers name in using directives but take nothing from.
namespace Ixvatro.WebComponentHost.Server { internal class NamespaceFixer { } }
namespace Ixvatro.WebComponentHost.Server.InterfaceModels { internal class NamespaceFixer { } }
namespace Ixvatro.WebComponentHost.Server.Wrappers.Interop { internal class NamespaceFixer { } }
namespace Ixvatro.WebComponentHost.Server.Wrappers.BrowserEvent { internal class NamespaceFixer { } }
