// Stand-in for Unity's Post Processing package. TitleHandler.cs imports the namespace and names none
// of its types; the volume component is here so the namespace exists. Nothing is rendered headless.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour { }
}
