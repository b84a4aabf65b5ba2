// Stand-in for Cysharp's UniTask. LoadGameHostPanel.cs and LoadMultiGameUI.cs import the namespace and
// use none of its members; the task type is here so the namespace exists.
namespace Cysharp.Threading.Tasks
{
    public readonly struct UniTask { }
}
