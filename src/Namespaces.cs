// Namespaces the files import but use nothing from, and the two classes imported with `using static` (ContainerPanel).
namespace Drasavel { }
namespace Util { }
namespace MathLib { }
namespace Shards { }
namespace SymetiaFramework.Event { }
namespace SymetiaFramework.Extension { }
namespace SymetiaFramework.Utility { }
namespace Assets.Scripts.Modeling { }
namespace Assets.Scripts.WindowEvents { }
namespace ShardsMessage { }

public static class ClientUtil
{
}

public static class ShardsInputDevice
{
}
