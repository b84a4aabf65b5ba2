/*
 * Defines five kinds of item option, each holding one integer. GetDesc fetches a localized
 * template by its own key from the given I18nTable. It then passes Build a map whose single entry,
 * "value", holds that integer as text. Three classes set a fixed Korean label as EditorName; the
 * streaming and training options keep whatever ItemOptionConfig supplies.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemDefenceConfig : ItemOptionConfig {
    public int Defence;
    public override string EditorName { get { return "방어력"; } }
    public override string GetDesc(I18nTable table) {
        var localized = new I18nString ("item.desc.defence", table);
        // Each call builds a fresh dictionary, so the Add never meets a duplicate key.
        var parameters = new Dictionary<string, string> ();
        parameters.Add ("value", Defence.ToString ());
        return localized.Build (parameters);
    }
}

[Serializable]
public class ItemStreamingConfig : ItemOptionConfig {
    public int Streaming;
    public override string GetDesc(I18nTable table) {
        var localized = new I18nString ("item.desc.streaming", table);
        var parameters = new Dictionary<string, string> ();
        parameters.Add ("value", Streaming.ToString ());
        return localized.Build (parameters);
    }
}

[Serializable]
public class ItemTrainingConfig : ItemOptionConfig {
    public int Training;
    public override string GetDesc(I18nTable table) {
        var localized = new I18nString ("item.desc.training", table);
        var parameters = new Dictionary<string, string> ();
        parameters.Add ("value", Training.ToString ());
        return localized.Build (parameters);
    }
}

[Serializable]
public class ItemVampConfig : ItemOptionConfig {
    public int Value;
    public override string EditorName { get { return "흡혈"; } }
    public override string GetDesc(I18nTable table) {
        var localized = new I18nString ("item.desc.vamp", table);
        var parameters = new Dictionary<string, string> ();
        parameters.Add ("value", Value.ToString ());
        return localized.Build (parameters);
    }
}

[Serializable]
public class ItemSkillConfig : ItemOptionConfig {
    public int Value;
    public override string EditorName { get { return "스킬 속도"; } }
    public override string GetDesc(I18nTable table) {
        var localized = new I18nString ("item.desc.skill", table);
        var parameters = new Dictionary<string, string> ();
        parameters.Add ("value", Value.ToString ());
        return localized.Build (parameters);
    }
}
