using Vellatix.Json;

/// <summary>
/// One player's best score on one level ("chapter-level"), as the server lists it.
/// </summary>
public class ScoreItem : ICoding
{
    public string socialId;
    public int score;
    public string level;

    public ScoreItem(JsonHash jsonHash)
    {
        socialId = jsonHash.GetString("socialId");
        score = jsonHash.GetInt("score");
        level = jsonHash.GetString("level");
    }

    public void Encode(JsonHash jsonHash)
    {
        jsonHash.Set("socialId", socialId);
        jsonHash.Set("score", score);
        jsonHash.Set("level", level);
    }
}
