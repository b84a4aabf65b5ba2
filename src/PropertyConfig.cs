/*
 * Keeps a table of properties, each with a name, a type and a chance. GetRandom picks one row;
 * CreateProperty rolls for one property an athlete lacks; CreateProperties rolls a fresh set of at
 * most three. Outside type "X", neither roll gives an athlete two properties of one type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class PropertyProb {
    public string Name;
    public string Type;
    public float Prob;
}


[CreateAssetMenu (fileName = "PropertyConfig", menuName = "DataConfig/propertyConfig")]
public class PropertyConfig : ScriptableObject {
    public List<PropertyProb> Properties;

    public AthleteProperty GetRandom(IRandomInterface rand) {
        return AthleteProperty.Create (Properties.RandomSelect (rand).Name);
    }

    public AthleteProperty CreateProperty(IRandomInterface rand, List<AthleteProperty> has) {
        var props = new List<PropertyProb>();
        // Maps the held properties back to their table rows so that their Types can be checked.
        // One that is no table row, such as the "null" no-traits property, maps to none.
        foreach(var h in has) {
            props.AddRange(Properties.FindAll(p=>p.Name == h.Name));
        }
		foreach (var p in Properties) {
			// Rows already held are skipped, and every other row gets its own roll. The first row
			// in table order that passes and has no type clash is returned.
			if(props.Find(s=>s.Name == p.Name) == null && rand.Range(0f, 1f) <= p.Prob) {
                var any = props.Find(pre=>pre.Type == p.Type);
                if(p.Type == "X" || any == null) {
                    return AthleteProperty.Create (p.Name);
                }
			}
		}
        return null;
    }
    
    public List<AthleteProperty> CreateProperties(IRandomInterface rand) {
        var list = new List<AthleteProperty>();
        var props = new List<PropertyProb>();

		foreach (var p in Properties) {
			if (rand.Range(0f, 1f) <= p.Prob) {
                var any = props.Find(pre=>pre.Type == p.Type);
                if(p.Type != "X" && any != null) {
                    // A later row of a type already taken replaces the earlier one on a coin flip,
                    // so each non-X type keeps one row.
                    if (rand.Range (0f, 1f) <= 0.5f) {
                        props.Remove (any);
                        props.Add (p);
                    }
                } else {
                    props.Add(p);
                }
			}
		}

        rand.Shuffle(props);

        list = props.Take(3).Select(p=>AthleteProperty.Create(p.Name)).ToList();

        if(list.Count == 0) {
            // An athlete with no rolled property gets the single "null" property, so the list is
            // never empty.
            list.Add(AthleteProperty.Create("null"));
        }

        return list;
    }
}
