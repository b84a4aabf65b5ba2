/*
 * Adapts InputField to two input modes chosen by InputHandler.IsPad. Outside pad mode it edits as
 * a normal InputField and switches between the Normal and Focused sprite states. In pad mode the
 * base selection and pointer handlers are skipped, and LateUpdate grants focus by writing
 * InputField's private fields through reflection. Text then comes from Steam's gamepad text
 * overlay, which Update opens while the field is focused and polls until a new entry can be copied
 * into text.
 */
using Steamworks;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ConsoleInputField : InputField
{
    SpriteState Normal;
    SpriteState Focused;
    Sprite Base;

    private string previousEntered = "";
    bool tryKeyboard = false;

    BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;

    protected override void Start()
    {
        base.Start();
        Base = GetComponent<Image>().sprite;
        Normal = this.spriteState;
        // Same as Normal, except that the selected sprite is Normal's disabled sprite.
        Focused = new SpriteState()
        {
            disabledSprite = Normal.disabledSprite,
            highlightedSprite = Normal.highlightedSprite,
            pressedSprite = Normal.pressedSprite,
            selectedSprite = Normal.disabledSprite
        };
    }

    public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        // In pad mode, selecting the field does not start editing.
        if (!InputHandler.IsPad)
        {
            base.OnSelect(eventData);
        }
    }

    public override void OnUpdateSelected(UnityEngine.EventSystems.BaseEventData eventData)
    {
        if (!InputHandler.IsPad)
        {
            base.OnUpdateSelected(eventData);
        }
    }

    public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!InputHandler.IsPad)
        {
            base.OnPointerClick(eventData);
        }
    }

    public override void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (!InputHandler.IsPad)
        {
            base.OnPointerDown(eventData);
        }
    }

    void ShowKeyboard()
    {
        if (InputHandler.IsPad)
        {
            // Prefills the overlay with the current text; the length cap is a
            // TextInputLengthLimiter's Limit if one is present, and 100 otherwise.
            if (SteamUtils.ShowGamepadTextInput(
                    GamepadTextInputMode.Normal,
                    GamepadTextInputLineMode.SingleLine,
                    "Input",
                    GetComponent<TextInputLengthLimiter>() ?
                    GetComponent<TextInputLengthLimiter>().Limit : 100, text))
            {
                // Records the overlay text at opening, so Update can tell when a different entry
                // arrives.
                DeactivateInputField();
                previousEntered = SteamUtils.GetEnteredGamepadText();
                tryKeyboard = true;
            }
        }
    }

    private void Update()
    {
        var gamepad = Gamepad.current;
        if (isFocused)
        {
            ShowKeyboard();
        }

        if (tryKeyboard)
        {
            string entered = SteamUtils.GetEnteredGamepadText();

            // An entry equal to the recorded text is not taken, and polling continues.
            if (entered != previousEntered)
            {
                text = entered;
                tryKeyboard = false;
            }
        }

        if (Application.isPlaying)
        {
            if (isFocused)
                InputHandler.BlockSwap.Add(gameObject);

            // Pad mode shows Normal's selected sprite while InputHandler.Focused is this object,
            // and the saved base sprite otherwise.
            if (InputHandler.IsPad)
            {
                if (InputHandler.Focused == gameObject)
                {
                    GetComponent<Image>().sprite = Normal.selectedSprite;
                }
                else
                {
                    GetComponent<Image>().sprite = Base;
                }
            }
            else if (isFocused)
            {
                spriteState = Focused;
            }
            else
            {
                spriteState = Normal;
            }
        }

        if (!InputHandler.IsPad) return;

        if (gamepad.aButton.wasPressedThisFrame)
        {
            DeactivateInputField();
        }
    }

    public void InitKeyboard()
    {

    }

    void SetField<T>(string name, T value)
    {
        // Reads a non-public instance field from the direct base type, which is InputField for
        // instances of this exact class.
        var field = GetType().BaseType.GetField(name, flags);
        field.SetValue(this, value);
    }

    T GetField<T>(string name)
    {
        var field = GetType().BaseType.GetField(name, flags);
        return (T)field.GetValue(this);
    }

    protected override void LateUpdate()
    {
        if (InputHandler.IsPad)
        {
            // In pad mode this replaces base LateUpdate: a pending activation is consumed, and if
            // the field is not focused, m_AllowInput is set directly so that it counts as focused.
            if (GetField<bool>("m_ShouldActivateNextUpdate"))
            {
                if (!isFocused)
                {
                    SetField<bool>("m_AllowInput", true);
                    SetField<bool>("m_ShouldActivateNextUpdate", false);
                }
                else
                {
                    SetField<bool>("m_ShouldActivateNextUpdate", false);
                }
            }
        }
        else
        {
            base.LateUpdate();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
}
