/*
 * Holds quest counts for today and in total, plus a date_from_utc string, all set by a full
 * constructor.
 */
using Newtonsoft.Json;

public class QuestStatistics
{
    public int today;
    public int total;
    public string date_from_utc;

    public QuestStatistics() { }

    public QuestStatistics(int today, int total, string date_from_utc)
    {
        this.today = today;
        this.total = total;
        this.date_from_utc = date_from_utc;
    }
}
