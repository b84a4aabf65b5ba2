/*
 * Sets up the title screen. It sets the save path, picks a default language and the new-game-plus
 * flag, loads the prediction models and creates the global Store. It then starts the music and
 * binds menu input. Panels open on a FocusStack, and Close unwinds it: multiplayer buttons and
 * new-game panels close through their own components, and anything else is popped. B and ESC close
 * panels only while no console input field has focus.
 */
using Cinemachine;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

using TMPro;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using Vector3 = UnityEngine.Vector3;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;
using Samoyed.UI;

public class TitleHandler : MonoBehaviour
{
    public Config Config;

    public CanvasGroup Buttons;
    public CanvasGroup MultiButtons;

    public AudioClip BGM;

    public InputHandler Input;

    public Credit Credit;
    public Ver2.PopupWindow Setting;

    public TextAsset Model2;
    public TextAsset Model3;
    public TextAsset Model4;

    private void Awake()
    {
        // Set first, so the prefs and file reads in InitLang and InitPlus use the persistent data
        // path.
        FileHandler.PersistentDataPath = Application.persistentDataPath;

        InitLang();
        InitPlus();
        Banpick.ML.PredictionModel.SetRawData(Model2.bytes, Model3.bytes, Model4.bytes);
        Store.Global = new Store(Config, "", RandomWrapper.Create());

        AudioHandler.PlayBGM(BGM);

        FocusStack.Push(Buttons);

        Input.BindButton(ButtonType.X, 0, OpenCredit);
        Input.BindButton(ButtonType.Menu, 0, OpenSetting);
        // The predicate makes B and ESC do nothing while a console field is being typed in.
        Input.BindButton(ButtonType.B, h => NoInputAct(), Close);
        Input.BindButton(ButtonType.ESC, h => NoInputAct(), Close);
    }

    public void TestConnect()
    {
        NetworkHandler.Instance.Connect(SDK.Matchmaking.Id, true);
    }

    /// <summary>
    /// Scans every root object of the active scene, inactive children included, for a focused
    /// console input field.
    /// </summary>
    private bool NoInputAct()
    {
        List<GameObject> rootObjects = new List<GameObject>();
        SceneManager.GetActiveScene().GetRootGameObjects(rootObjects);
        for (int i = 0; i < rootObjects.Count; ++i)
        {
            GameObject gameObject = rootObjects[i];
            IEnumerable<ConsoleInputField> input = gameObject.GetComponentsInChildren<ConsoleInputField>(true);
            foreach (ConsoleInputField cInput in input)
            {
                if (cInput.isFocused) return false;
            }
        }
        return true;
    }

    private void Close()
    {
        if (FocusStack.Top == MultiButtons)
        {
            MultiButtons.GetComponent<MultiplayerButtons>().Close();
            return;
        }
        // With no focus context, there is nothing to close.
        if (!FocusStack.Context) return;

        if (FocusStack.Top.GetComponent<NewGamePanel>())
            FocusStack.Top.GetComponent<NewGamePanel>().Close();
        else
            FocusStack.Pop();

        // After a panel closes, focus moves to the new top element unless an input already has
        // focus.
        if (!InputHandler.Focused)
            FocusStack.Top.GetComponent<UIElement>().TriggerFocus();
    }

    /// <summary>
    /// Sets NewGamePlus to 1 if any .tfm file exists. Once the pref is above 0, it is not checked
    /// again.
    /// </summary>
    private void InitPlus()
    {
        int plus = FileHandler.GetPrefsInt("NewGamePlus", 0);
        if (plus > 0) return;
        
        int count = FileHandler.GetFiles("*.tfm")
                               .Select(Path.GetFileName)
                               .Where(p => p.EndsWith(".tfm"))
                               .Count();

        FileHandler.SetPrefsInt("NewGamePlus", count > 0 ? 1 : 0, false);
    }

    /// <summary>
    /// Credits and settings open only from the main or multiplayer button groups, not over another
    /// panel.
    /// </summary>
    private void OpenCredit()
    {
        if (FocusStack.Top != Buttons && FocusStack.Top != MultiButtons) return;
        Credit.Open();
    }

    private void OpenSetting()
    {
        if (FocusStack.Top != Buttons && FocusStack.Top != MultiButtons) return;
        Setting.Open();
    }

    /// <summary>
    /// Runs only when no language is saved. It maps the system language to a code, and any unlisted
    /// language becomes "en".
    /// </summary>
    private void InitLang()
    {
        string savedLanguage = FileHandler.GetPrefsString("Language", "");
        if (savedLanguage != "") return;

        switch (Application.systemLanguage)
        {
            case SystemLanguage.Korean:
                FileHandler.SetPrefsString("Language", "ko");
                break;
            case SystemLanguage.ChineseSimplified:
                FileHandler.SetPrefsString("Language", "zh-Hans");
                break;
            case SystemLanguage.ChineseTraditional:
                FileHandler.SetPrefsString("Language", "zh-Hant");
                break;
            case SystemLanguage.Russian:
                FileHandler.SetPrefsString("Language", "ru");
                break;
            case SystemLanguage.Japanese:
                FileHandler.SetPrefsString("Language", "ja");
                break;
            case SystemLanguage.German:
                FileHandler.SetPrefsString("Language", "de");
                break;
            case SystemLanguage.French:
                FileHandler.SetPrefsString("Language", "fr");
                break;
            default:
                FileHandler.SetPrefsString("Language", "en");
                break;
        }
    }
}
