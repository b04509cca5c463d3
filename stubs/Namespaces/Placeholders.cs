// Stand-in for namespaces the game's files import but use nothing from (hyperlink text, Master Audio, utility and in-house SDK packages, UI Extensions): each only has to exist.
namespace HyperLink { internal static class NamespacePlaceholder { } }
namespace DarkTonic.MasterAudio { internal static class NamespacePlaceholder { } }
namespace EvvotiaUtility { internal static class NamespacePlaceholder { } }
namespace GoLib { internal static class NamespacePlaceholder { } }
namespace DragonU3DSDK.Network.API { internal static class NamespacePlaceholder { } }
namespace DragonU3DSDK.Network.API.ILib { internal static class NamespacePlaceholder { } }
namespace DragonU3DSDK.Storage { internal static class NamespacePlaceholder { } }
namespace Phoenix.IAP { internal static class NamespacePlaceholder { } }
namespace UnityEngine.UI.Extensions { internal static class NamespacePlaceholder { } }
