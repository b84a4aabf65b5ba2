// Stand-in for Unity's Input System package: PlayerInput with its "Send Messages" behaviour,
// InputValue, Gamepad and ButtonControl. There are no devices: the host delivers actions with
// PlayerInput.SendAction, switches schemes with SwitchCurrentControlScheme, and makes a pad with
// new Gamepad().MakeCurrent() and presses its buttons with ButtonControl.Press().
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        readonly object m_Value;
        internal InputValue(object value) { m_Value = value; }
        public TValue Get<TValue>() where TValue : struct => m_Value is TValue v ? v : default;
        public bool isPressed => m_Value switch { bool b => b, float f => f >= 0.5f, Vector2 v => v.magnitude >= 0.5f, _ => false };
    }

    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; private set; } = "Keyboard&Mouse";

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            currentControlScheme = controlScheme;
            return true;
        }

        // Host-facing: delivers an action as Unity's Send Messages behaviour does: "On" + action name,
        // called on every component of this object, while this PlayerInput is enabled and active.
        public void SendAction(string actionName, bool pressed) => Send(actionName, pressed);
        public void SendAction(string actionName, Vector2 value) => Send(actionName, value);

        void Send(string actionName, object value)
        {
            if (isActiveAndEnabled) gameObject.SendMessage("On" + actionName, new InputValue(value), SendMessageOptions.DontRequireReceiver);
        }
    }

    public class InputDevice { }

    public class Gamepad : InputDevice
    {
        internal static Gamepad s_Current;
        public static Gamepad current => s_Current;
        public ButtonControl aButton { get; } = new ButtonControl();
        public void MakeCurrent() => s_Current = this;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        int m_Frame = -1;
        // Host-facing: the button is pressed during the next frame.
        public void Press() => m_Frame = EngineLoop.FrameCount + 1;
        public bool wasPressedThisFrame => m_Frame == EngineLoop.FrameCount;
    }
}
