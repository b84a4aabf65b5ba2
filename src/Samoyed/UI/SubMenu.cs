using UnityEngine;

namespace Samoyed.UI
{
    /// <summary>Marks a focus group that stays shown when it is popped off the FocusStack.</summary>
    public class ActiveWhenPop : MonoBehaviour
    {
    }

    /// <summary>
    /// A menu that opens over the main screen (tagged "SubMenu"): Pop closes it, also popping the
    /// focus when it holds the top of the stack.
    /// </summary>
    public class SubMenu : MonoBehaviour
    {
        public GameObject Menu;

        public void Pop(bool deactivate)
        {
            var group = Menu.GetComponent<CanvasGroup>();
            if (group && FocusStack.Top == group)
                FocusStack.Pop(deactivate);
            else if (deactivate)
                Menu.SetActive(false);
        }
    }
}
