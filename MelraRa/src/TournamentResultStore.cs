/*
 * Plain data for one tournament result: game type, theme, capacity, action count, speed and
 * correct answers, set through the full constructor or field by field.
 */
using Newtonsoft.Json;
using SQLite;

public class TournamentResultStore
{
    public string gameType;
    public string theme;
    public int capacity;
    public int actions;
    public float speed;
    public int correctAnswers;

    public TournamentResultStore() { }

    public TournamentResultStore(string gameType, string theme, int capacity, int actions, float speed, int correctAnswers)
    {
        this.gameType = gameType;
        this.theme = theme;
        this.capacity = capacity;
        this.actions = actions;
        this.speed = speed;
        this.correctAnswers = correctAnswers;
    }
}
