/// <summary>
/// A day of a season. A season is 48 days: twelve months of four weeks, one day a week. Run is 1
/// while today's matches are being played.
/// </summary>
[System.Serializable]
public class SeasonTime
{
    public int Season;
    public int Day;
    public int Run;

    public SeasonTime(int season, int day)
    {
        this.Season = season;
        this.Day = day;
    }

    public int Month => (this.Day - 1) / 4 + 1;
    public int Week => (this.Day - 1) % 4 + 1;
}
