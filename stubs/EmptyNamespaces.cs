// Stand-in for the namespaces that src/ imports but uses nothing from (DOTween, Prime31, Full Inspector
// and others of the maker's libraries). A namespace with no type does not reach another assembly, so
// each holds one internal marker class that nothing uses.
namespace DG.Tweening { internal static class NamespaceMarker { } }
namespace Prime31 { internal static class NamespaceMarker { } }
namespace FullInspector { internal static class NamespaceMarker { } }
namespace GameChoice { internal static class NamespaceMarker { } }
namespace PelroLin.Tools { internal static class NamespaceMarker { } }
namespace Puzzle { internal static class NamespaceMarker { } }
namespace VelteRenSdk { internal static class NamespaceMarker { } }
namespace JalvotoWar { internal static class NamespaceMarker { } }
namespace DataCenter { internal static class NamespaceMarker { } }
namespace DataCenter.Serialize { internal static class NamespaceMarker { } }
