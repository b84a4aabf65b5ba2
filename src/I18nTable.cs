using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

/// <summary>
/// The texts of one language by key ("a.b", "a[0]" for list entries), and the pool of athlete
/// names that name tokens ("`12") stand for. A text may hold {param} slots: a slot takes the
/// parameter's value (itself translated when it is a key or a name token), or the text of the
/// key it names.
/// </summary>
public partial class I18nTable
{
    readonly Dictionary<string, string> texts;
    readonly Dictionary<string, Token> parsed = new Dictionary<string, Token>();
    public readonly List<string> Names;
    // The language's own names, under the career's renames.
    readonly List<string> baseNames;

    public I18nTable(Dictionary<string, string> texts, List<string> names)
    {
        this.texts = texts;
        Names = names;
        baseNames = new List<string>(names);
    }

    /// <summary>Reads a language file: nested objects and lists, and a "names" list.</summary>
    public static I18nTable FromJson(string json)
    {
        var root = JObject.Parse(json);
        var texts = new Dictionary<string, string>();
        Flatten(root, "", texts);
        var names = root["names"]?.Select(n => n.ToString()).ToList() ?? new List<string>();
        return new I18nTable(texts, names);
    }

    static void Flatten(JToken token, string path, Dictionary<string, string> texts)
    {
        if (token is JObject obj)
        {
            foreach (var property in obj.Properties())
            {
                Flatten(property.Value, path == "" ? property.Name : path + "." + property.Name, texts);
            }
        }
        else if (token is JArray array)
        {
            for (var i = 0; i < array.Count; i++)
            {
                Flatten(array[i], $"{path}[{i}]", texts);
            }
        }
        else
        {
            texts[path] = token.ToString();
        }
    }

    public bool Has(string key)
    {
        return key != null && (texts.ContainsKey(key) || NameIndex(key) >= 0);
    }

    public string Get(string key)
    {
        return Get(key, null);
    }

    /// <summary>The text of the key with its slots filled; an unknown key is returned as it is.</summary>
    public string Get(string key, Dictionary<string, string> param)
    {
        if (key == null)
        {
            return "";
        }
        var name = NameIndex(key);
        if (name >= 0)
        {
            return Names[name];
        }
        return texts.TryGetValue(key, out var raw) ? Format(raw, param) : key;
    }

    /// <summary>Fills the slots of a raw text.</summary>
    public string Format(string raw, Dictionary<string, string> param)
    {
        if (!parsed.TryGetValue(raw, out var token))
        {
            token = Parse(raw);
            parsed[raw] = token;
        }
        return token.Build(new StringBuilder(), this, param);
    }

    /// <summary>The length of the list under the key.</summary>
    public int GetSize(string key)
    {
        var size = 0;
        while (texts.Keys.Any(k => k.StartsWith($"{key}[{size}]")))
        {
            size++;
        }
        return size;
    }

    /// <summary>Gives a name token a new name, kept in the career's NameData.</summary>
    public void ChangeName(string name, string newName)
    {
        var index = NameIndex(name);
        if (index >= 0)
        {
            Names[index] = newName;
            var data = Store.Global?.Get<NameData>(0);
            if (data != null)
            {
                data.Names[name] = newName;
            }
        }
    }

    /// <summary>The language's names with a career's renames laid over them.</summary>
    public void SetRenames(Dictionary<string, string> renames)
    {
        Names.Clear();
        Names.AddRange(baseNames);
        foreach (var pair in renames)
        {
            var index = NameIndex(pair.Key);
            if (index >= 0)
            {
                Names[index] = pair.Value;
            }
        }
    }

    int NameIndex(string key)
    {
        return key.Length > 1 && key[0] == '`' && int.TryParse(key.Substring(1), out var i) && i >= 0 && i < Names.Count ? i : -1;
    }

    static Token Parse(string raw)
    {
        var tokens = new List<Token>();
        var start = 0;
        for (var open = raw.IndexOf('{'); open >= 0; open = raw.IndexOf('{', start))
        {
            var close = raw.IndexOf('}', open);
            if (close < 0)
            {
                break;
            }
            tokens.Add(new Token(raw.Substring(start, open - start)));
            tokens.Add(new SlotToken(raw.Substring(open + 1, close - open - 1)));
            start = close + 1;
        }
        tokens.Add(new Token(raw.Substring(start)));
        return new ListToken(tokens);
    }

    internal class ListToken : Token
    {
        readonly List<Token> tokens;

        public ListToken(List<Token> tokens) : base(null)
        {
            this.tokens = tokens;
        }

        public override string Build(StringBuilder builder, I18nTable table, Dictionary<string, string> param)
        {
            foreach (var token in tokens)
            {
                builder.Append(token.Build(new StringBuilder(), table, param));
            }
            return builder.ToString();
        }
    }

    internal class SlotToken : Token
    {
        public SlotToken(string name) : base(name)
        {
        }

        public override string Build(StringBuilder builder, I18nTable table, Dictionary<string, string> param)
        {
            if (param != null && param.TryGetValue(data, out var value))
            {
                return table.Has(value) ? table.Get(value, param) : value;
            }
            return table.Has(data) ? table.Get(data, param) : "{" + data + "}";
        }
    }
}
