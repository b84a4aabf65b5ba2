// Stand-in for TextMesh Pro's TMPro namespace. TitleHandler.cs imports it and names none of its types;
// the text component is here so the namespace exists. Nothing is drawn headless.
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : MaskableGraphic { }
}
