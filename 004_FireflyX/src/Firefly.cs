// Namespaces that the code-generation files import; their types live in namespace Firefly.
namespace Firefly.Property
{
}

namespace Firefly.Core
{
}
