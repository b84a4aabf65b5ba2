// Stand-in for Unity's UnityEngine.Windows namespace. InputHandler.cs imports it; its Input class is
// why that file aliases Input to UnityEngine.Input. Nothing in it is called.
namespace UnityEngine.Windows
{
    public static class Input { }
}
