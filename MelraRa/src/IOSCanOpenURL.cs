// The iOS plugin that asks the system whether a URL scheme can be opened. Without it no
// installed app answers, so the caller opens the store page.
public static class IOSCanOpenURL
{
    public static bool CheckUrl(string url)
    {
        return false;
    }
}
