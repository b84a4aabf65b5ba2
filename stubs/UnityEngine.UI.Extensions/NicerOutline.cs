// Stand-in for Unity UI Extensions' NicerOutline: an outline effect that holds its distance; nothing
// is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    public class NicerOutline : UIBehaviour
    {
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
