/*
 * Shows one champion in the balance list: face, name, category and patched stats. The popup sets
 * it up through Init and is called back through Select. Update highlights the slot whenever the
 * popup's Selected matches this champion.
 */
using UnityEngine;
using UnityEngine.UI;

public class BalanceChampSlot : MonoBehaviour
{
    public Config Config;
    public I18nLabel Category;
    public I18nLabel Name;
    public Image Face;
    
    BalanceChampPopup Popup;
    public string ChampName;

    public void Select()
    {
        Popup.SelectChamp(ChampName);
    }
    public void Init(BalanceChampPopup popup, ChampionInfo info, PatchData patch)
    {
        Popup = popup;
        ChampName = info.Name;
        Face.sprite = Config.GetEntityViewInfo(info.Name).Face;
        Face.SetNativeSize();
        // "Ogre" sits at y 4; every other face sits at y -8.
        if (info.Name == "Ogre")
        {
            Face.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 4);
        }
        else
        {
            Face.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -8);
        }

        Name.text = info.NameKey;
        Category.text = info.Category.ToKey();
        // The ViewChampStat on this same object shows the patched stats.
        GetComponent<ViewChampStat>().Init(info, patch);
    }

    void Update()
    {
        // Checked every frame, so the highlight follows selection changes made anywhere in the
        // popup.
        GetComponent<UIHover>().Focused = Popup.Selected == this.ChampName;
    }
}
