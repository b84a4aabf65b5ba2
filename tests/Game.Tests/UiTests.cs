using System.Collections.Generic;
using Samoyed.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class UiTests
{
    // A window bound as the game's popups bind their buttons: only while its group is on top.
    class Window : MonoBehaviour
    {
        public readonly List<ButtonType> Got = new List<ButtonType>();

        public void Bind(InputHandler input) => input.BindButton(ButtonType.B, h => FocusStack.Top == GetComponent<CanvasGroup>(), OnB);
        void OnB() => Got.Add(ButtonType.B);
    }

    public UiTests()
    {
        EngineLoop.Reset();
        Application.SetPersistentDataPath(System.IO.Directory.CreateTempSubdirectory("ui").FullName);
    }

    static InputHandler MakeInput()
    {
        var go = new GameObject("Input") { tag = "InputHandler" };
        go.AddComponent<PlayerInput>();
        return go.AddComponent<InputHandler>();
    }

    static T MakeGroup<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<UIElement>();
        new GameObject(name + "Button").transform.SetParent(go.transform);
        go.transform.GetChild(0).gameObject.AddComponent<Button>();
        return go.AddComponent<T>();
    }

    static void Press(InputHandler input, string button)
    {
        input.GetComponent<PlayerInput>().SendAction(button, true);
        input.GetComponent<PlayerInput>().SendAction(button, false);
    }

    [Fact]
    public void FocusStackAndInputRouteAButtonToTheTopOnly()
    {
        var input = MakeInput();
        var main = MakeGroup<Window>("Main");
        var popup = MakeGroup<Window>("Popup");
        popup.gameObject.SetActive(false);
        main.Bind(input);
        popup.Bind(input);
        FocusStack.Push(main.GetComponent<CanvasGroup>());
        Assert.Null(FocusStack.Context);

        FocusStack.Push(popup.GetComponent<CanvasGroup>(), true);
        Assert.Same(popup.GetComponent<CanvasGroup>(), FocusStack.Context);
        Assert.False(main.GetComponent<CanvasGroup>().interactable);
        Press(input, "B");
        Assert.Equal(new[] { ButtonType.B }, popup.Got);
        Assert.Empty(main.Got);

        FocusStack.Pop();
        Assert.False(popup.gameObject.activeSelf);
        Assert.True(main.GetComponent<CanvasGroup>().interactable);
        Press(input, "B");
        Press(input, "X");
        Assert.Single(popup.Got);
        Assert.Equal(new[] { ButtonType.B }, main.Got);

        // A group of an unloaded scene drops out: the one below takes the top again.
        FocusStack.Push(popup.GetComponent<CanvasGroup>(), true);
        Object.DestroyImmediate(popup.gameObject);
        Assert.Same(main.GetComponent<CanvasGroup>(), FocusStack.Top);
    }

    [Fact]
    public void PopupOpensAndClosesGivingTheFocusBack()
    {
        var input = MakeInput();
        new Gamepad().MakeCurrent();
        input.GetComponent<PlayerInput>().SwitchCurrentControlScheme("Gamepad");
        var main = MakeGroup<Window>("Main");
        var popup = MakeGroup<Ver2.PopupWindow>("Popup");
        popup.gameObject.SetActive(false);
        FocusStack.Push(main.GetComponent<CanvasGroup>());
        var button = main.transform.GetChild(0).gameObject;
        InputHandler.Focused = button;

        popup.Open();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Same(popup.GetComponent<CanvasGroup>(), FocusStack.Top);
        Assert.Same(popup.transform.GetChild(0).gameObject, InputHandler.Focused);
        Assert.False(button.GetComponent<Button>().IsInteractable());

        popup.Close();
        Assert.False(popup.gameObject.activeSelf);
        Assert.Same(main.GetComponent<CanvasGroup>(), FocusStack.Top);
        Assert.Same(button, InputHandler.Focused);
        Assert.True(button.GetComponent<Button>().IsInteractable());
    }
}
