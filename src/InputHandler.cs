/*
 * Receives input actions from a PlayerInput on the same object and routes them to bound handlers.
 * Handlers are grouped by button or axis, and each one is guarded by a predicate. Dispatch first
 * applies the global BlockInput switch. It then keeps only handlers owned by an active
 * MonoBehaviour whose predicate passes. Each frame, Update reacts to switches between gamepad and
 * other control schemes by toggling the cursor and focus. It also keeps the EventSystem selection
 * in line with LastFocus. The static members find the instance by the "InputHandler" tag on every
 * access.
 */
using System.Collections.Generic;
using System.Linq;

using Samoyed.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Windows;
using UnityEngine.InputSystem;

using Cursor = UnityEngine.Cursor;
using Input = UnityEngine.Input;

/// <summary>
/// Evaluated at dispatch time against the receiving handler, usually to compare its State.
/// </summary>
public delegate bool InputPred(InputHandler handler);

public class InputHandler : MonoBehaviour
{
    /// <summary>
    /// Press handlers per button, run in binding order; no unbinding exists, so repeated binds run
    /// repeatedly.
    /// </summary>
    private readonly Dictionary<ButtonType, List<InputAction<HandleButton>>> ButtonHandler = new Dictionary<ButtonType, List<InputAction<HandleButton>>>();
    private readonly Dictionary<ButtonType, List<InputAction<HandleButton>>> ReleaseHandler = new Dictionary<ButtonType, List<InputAction<HandleButton>>>();
    private readonly Dictionary<AxisType, List<InputAction<HandleAxis>>> AxisHandler = new Dictionary<AxisType, List<InputAction<HandleAxis>>>();

    /// <summary>
    /// Returns null when no tagged object or no InputHandler component is found.
    /// </summary>
    public static GameObject Focused
    {
        get
        {
            GameObject obj = GameObject.FindGameObjectWithTag("InputHandler");
            if (!obj) return null;
            InputHandler handler = obj.GetComponent<InputHandler>();
            if (!handler) return null;
            return handler.LastFocus;
        }
        set
        {
            GameObject obj = GameObject.FindGameObjectWithTag("InputHandler");
            if (!obj) return;
            InputHandler handler = obj.GetComponent<InputHandler>();
            if (!handler) return;

            handler.LastFocus = value;
            // With a non-gamepad scheme, focusing a ConsoleInputField only records LastFocus and
            // leaves the EventSystem selection unchanged.
            if(IsPad || !handler.LastFocus || !handler.LastFocus.GetComponent<ConsoleInputField>())
                EventSystem.current.SetSelectedGameObject(handler.LastFocus);
        }
    }

    /// <summary>
    /// Any entry present when Update runs postpones scheme-change handling. Because the list is
    /// cleared every Update, adding an entry defers the change by one frame.
    /// </summary>
    public static readonly List<GameObject> BlockSwap = new List<GameObject>();
    /// <summary>
    /// Compared by the int overloads; for example, BindButton(A, 2, f) runs f only while State ==
    /// 2.
    /// </summary>
    public int State = 0;
    /// <summary>
    /// Starts empty, so the first unblocked Update treats the current scheme as a change.
    /// </summary>
    private string PreScheme = "";

    public delegate void HandleButton();
    public delegate void HandleAxis(InputValue value);

    public GameObject LastFocus;

    public static bool IsPad
    {
        get
        {
            GameObject obj = GameObject.FindGameObjectWithTag("InputHandler");
            if (!obj) return false;
            InputHandler handler = obj.GetComponent<InputHandler>();
            if (!handler) return false;
            // Assumes a PlayerInput sits on the tagged object; compares the scheme name to
            // "Gamepad".
            return handler.GetComponent<PlayerInput>().currentControlScheme == "Gamepad";
        }
    }

    public void BindButton(ButtonType type, int state, HandleButton handler){
        // The lambda captures the state value given at bind time; changing State later decides
        // whether the binding fires.
        BindButton(type, (InputHandler h) => h.State == state, handler);
    }

    public void BindRelease(ButtonType type, int state, HandleButton handler)
    {
        BindRelease(type, (InputHandler h) => h.State == state, handler);
    }

    public void BindButton(ButtonType type, InputPred pred, HandleButton handler)
    {
        if (!ButtonHandler.ContainsKey(type))
            ButtonHandler.Add(type, new List<InputAction<HandleButton>>());
        ButtonHandler[type].Add(new InputAction<HandleButton>() { Func = handler, Pred = pred });
    }

    public void BindRelease(ButtonType type, InputPred pred, HandleButton handler)
    {
        if (!ReleaseHandler.ContainsKey(type))
            ReleaseHandler.Add(type, new List<InputAction<HandleButton>>());
        ReleaseHandler[type].Add(new InputAction<HandleButton>() { Func = handler, Pred = pred });
    }

    public void BindAxis(AxisType type, int state, HandleAxis handler)
    {
        BindAxis(type, (InputHandler h) => h.State == state, handler);
    }

    public void BindAxis(AxisType type, InputPred pred, HandleAxis handler)
    {
        if (!AxisHandler.ContainsKey(type))
            AxisHandler.Add(type, new List<InputAction<HandleAxis>>());
        AxisHandler[type].Add(new InputAction<HandleAxis>() { Func = handler, Pred = pred });
    }

    /// <summary>
    /// Drops any action whose delegate Target is not a live MonoBehaviour on an object active in
    /// the hierarchy, so static methods never run. The result is a copy, so handlers may bind more
    /// actions while the loop runs.
    /// </summary>
    private List<InputAction<T>> Filter<T>(List<InputAction<T>> handles) where T : System.Delegate
    {
        return handles.Where(h => h.Func.Target as MonoBehaviour &&
                                 ((MonoBehaviour)h.Func.Target).gameObject.activeInHierarchy &&
                                 h.Pred(this))
                      .ToList();
    }

    /// <summary>
    /// These methods are named after input actions so PlayerInput's message dispatch can call them.
    /// </summary>
    public void OnNavigate(InputValue input)
    {
        OnAxis(AxisType.LNav, input);
    }
        
    public void OnRightNavigate(InputValue input)
    {
        OnAxis(AxisType.RNav, input);
    }

    /// <summary>
    /// Each button action reports isPressed true on press and false on release, routing to OnButton
    /// or OnRelease.
    /// </summary>
    public void OnLB(InputValue value) { if (value.isPressed) { OnButton(ButtonType.LB); } else { OnRelease(ButtonType.LB); } }
    public void OnRB(InputValue value) { if (value.isPressed) { OnButton(ButtonType.RB); } else { OnRelease(ButtonType.RB); } }
    public void OnLT(InputValue value) { if (value.isPressed) { OnButton(ButtonType.LT); } else { OnRelease(ButtonType.LT); } }
    public void OnRT(InputValue value) { if (value.isPressed) { OnButton(ButtonType.RT); } else { OnRelease(ButtonType.RT); } }
    public void OnA(InputValue value) { if (value.isPressed) { OnButton(ButtonType.A); } else { OnRelease(ButtonType.A); } }
    public void OnB(InputValue value) { if (value.isPressed) { OnButton(ButtonType.B); } else { OnRelease(ButtonType.B); } }
    public void OnX(InputValue value) { if (value.isPressed) { OnButton(ButtonType.X); } else { OnRelease(ButtonType.X); } }
    public void OnY(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Y); } else { OnRelease(ButtonType.Y); } }
    public void OnMenu(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Menu); } else { OnRelease(ButtonType.Menu); } }
    public void OnView(InputValue value) { if (value.isPressed) { OnButton(ButtonType.View); } else { OnRelease(ButtonType.View); } }
    public void OnESC(InputValue value) { if (value.isPressed) { OnButton(ButtonType.ESC); } else { OnRelease(ButtonType.ESC); } }
    public void OnUp(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Up); } else { OnRelease(ButtonType.Up); } }
    public void OnRight(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Right); } else { OnRelease(ButtonType.Right); } }
    public void OnLeft(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Left); } else { OnRelease(ButtonType.Left); } }
    public void OnDown(InputValue value) { if (value.isPressed) { OnButton(ButtonType.Down); } else { OnRelease(ButtonType.Down); } }
    public void OnLeftMove(InputValue value) { if (value.isPressed) { OnButton(ButtonType.LeftMove); } else { OnRelease(ButtonType.LeftMove); } }
    public void OnRightMove(InputValue value) { if (value.isPressed) { OnButton(ButtonType.RightMove); } else { OnRelease(ButtonType.RightMove); } }


    private void OnButton(ButtonType type)
    {
        // Set before the checks, so the flag counts presses even when blocked or unbound;
        // LateUpdate clears it at the end of each frame.
        AnyPressed = true;
        if (!ButtonHandler.ContainsKey(type))
            return;
        // BlockInput is static, so it silences every InputHandler at once.
        if (BlockInput)
            return;
        foreach (var h in Filter(ButtonHandler[type]))
            h.Func();
    }

    private void OnRelease(ButtonType type)
    {
        if (!ReleaseHandler.ContainsKey(type))
            return;
        if (BlockInput)
            return;
        foreach (var h in Filter(ReleaseHandler[type]))
            h.Func();
    }

    private void OnAxis(AxisType type, InputValue value)
    {
        if (!AxisHandler.ContainsKey(type))
            return;
        if (BlockInput)
            return;
        foreach (var h in Filter(AxisHandler[type]))
            h.Func(value);
    }

    public static bool AnyKey
    {
        get
        {
            if (BlockInput)
                return false;
            // Reads the legacy Input manager rather than PlayerInput.
            return Input.anyKey;
        }
    }

    public static bool BlockInput { get; set; }

    void Update()
    {
        PlayerInput input = GetComponent<PlayerInput>();

        // A scheme change is acted on only when no BlockSwap entry is present.
        if (PreScheme != input.currentControlScheme && BlockSwap.Count == 0)
        {
            if (input.currentControlScheme == "Gamepad")
            {
                // Switching to gamepad restores focus on the top of FocusStack, if any, and hides
                // the cursor.
                if (FocusStack.Top)
                {
                    FocusStack.Top.GetComponent<UIElement>().TriggerFocus();
                }
                Cursor.visible = false;
            }
            else
            {
                // Leaving the gamepad scheme clears focus through the Focused setter, which also
                // clears the selection.
                Focused = null;
                Cursor.visible = true;
            }
        }

        // PreScheme stays stale while blocked, so the change is caught on the next unblocked
        // frame.
        if (BlockSwap.Count == 0)
            PreScheme = input.currentControlScheme;

        BlockSwap.Clear();

        // Keeps selection in line with LastFocus. An empty selection is restored, except onto a
        // ConsoleInputField. A new selection with a FocusHandler is adopted. Any other selection,
        // such as a clicked plain button, is reverted.
        if (EventSystem.current.currentSelectedGameObject == LastFocus)
            return;
        if (!EventSystem.current.currentSelectedGameObject)
        {
            if(!LastFocus || !LastFocus.GetComponent<ConsoleInputField>())
                EventSystem.current.SetSelectedGameObject(LastFocus);
            return;
        }
        if (EventSystem.current.currentSelectedGameObject.GetComponent<FocusHandler>())
        {
            LastFocus = EventSystem.current.currentSelectedGameObject;
            return;
        }
        EventSystem.current.SetSelectedGameObject(LastFocus);
    }

    private bool AnyPressed;
    /// <summary>
    /// Runs after every Update this frame, making AnyPressed a per-frame flag.
    /// </summary>
    private void LateUpdate()
    {
        AnyPressed = false;
    }
}

/// <summary>
/// Pairs a callback with the predicate that gates it.
/// </summary>
public class InputAction<Handler>
{
    public Handler Func;
    public InputPred Pred;
}
