/*
 * One champion entry in the selection list: Init fills in the name, category and face from
 * ChampionInfo, Update shows each frame whether the popup's Data uses it, and Select toggles it
 * through the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UsingChampSlot : MonoBehaviour
{
    UsingChampPopup Popup;
    int ID;

    public I18nLabel Category;
    public I18nLabel Name;
    public Image Face;

    public void Init(UsingChampPopup popup, ChampionInfo info)
    {
        Popup = popup;
        ID = Store.Global.Config.Game.GetChampionIndex(info.Name);
        Face.sprite = Store.Global.Config.GetEntityViewInfo(info.Name).Face;
        Face.SetNativeSize();
        // Ogre's face sits 4 units up, and every other face sits 8 units down.
        if (info.Name == "Ogre")
        {
            Face.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 4f);
        }
        else
        {
            Face.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -8f);
        }
        Name.text = info.NameKey;
        Category.text = info.Category.ToKey();
        Update();
    }

    void Update()
    {
        GetComponent<UIHover>().Focused = Popup.Data.IsUsed(ID);
    }

    public void Select()
    {
        Popup.ToggleUse(ID);
    }
}
