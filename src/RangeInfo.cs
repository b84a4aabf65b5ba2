/// <summary>
/// Inspector-set integer bounds that are passed to a random source and drawn as floats or ints.
/// </summary>
[System.Serializable]
public class RangeInfo {
    public int Min;
    public int Max;

    public float RandomFloat(IRandomInterface rand) {
        return rand.Range((float)Min, (float)Max);
    }

    public int RandomInt(IRandomInterface rand) {
        return rand.Range(Min, Max);
    }
}
