// Stand-in for the Syvovan.UI namespace that BanPickSlot.cs imports. The file names none of its types
// from it, so only the namespace is declared.
namespace Syvovan.UI
{
    internal static class Namespace { }
}
