// Stand-in for Unity's Cinemachine package. TitleHandler.cs imports the namespace and names none of
// its types; the virtual camera is here so the namespace exists. No camera moves headless.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour { }
}
