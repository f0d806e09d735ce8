// Stand-in for Sonigon (the game's sound library): the plugin only imports its namespaces.
namespace Sonigon { internal static class Namespace { } }
namespace Sonigon.Internal { internal static class Namespace { } }
