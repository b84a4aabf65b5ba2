// Stand-in for the UIEffect package (Coffee.UIExtensions): a mesh effect component that holds its
// mode and factor; nothing is drawn.
using UnityEngine.EventSystems;

namespace Coffee.UIExtensions
{
    public enum EffectMode { None = 0, Grayscale = 1, Sepia = 2, Nega = 3, Pixel = 4 }

    public class UIEffect : UIBehaviour
    {
        public EffectMode effectMode { get; set; }
        public float effectFactor { get; set; } = 1f;
    }
}
