/*
 * Holds the stored fields of one device row plus scan counters marked Ignore, which SQLite does
 * not persist. The SetData overloads copy the user id from a student, and the IP and nameplate
 * from a server status message.
 */
using MelraRa;
using SQLite;
using WebSocketHelper = MelraRa.WebSocketHelper;

/// <summary>
/// Row of a paired abacus device in the Torlelixs table.
/// </summary>
[Table("Torlelixs")]
public class TorleLixStore
{
    public TorleLixStore() { }

    [PrimaryKey, AutoIncrement] public int id { get; set; }
    public string mac { get; set; }
    public int user_id { get; set; }
    public string number { get; set; }
    public string ip { get; set; }
    public string nameplate { get; set; }
    public string sticker { get; set; }
    public string localSticker { get; set; }
    public string bluetooth_name { get; set; }
    public string bluetooth_address { get; set; }
    public float last_seen { get; set; }

    public void SetData(TeacherPro.Student student)
    {
        user_id = student.UserId;
    }

    /// <summary>
    /// Returns the first non-empty of localSticker, sticker and number, else mac, so a locally
    /// edited label overrides the rest; e.g. an empty localSticker and sticker "A1" give "A1".
    /// </summary>
    internal string GetSticker()
    {
        if (!string.IsNullOrEmpty(localSticker))
            return localSticker;


        if (!string.IsNullOrEmpty(sticker))
            return sticker;


        if (!string.IsNullOrEmpty(number))
            return number;

        return mac;
    }

    /// <summary>
    /// A device counts as Bluetooth only when both name and address are non-empty.
    /// </summary>
    internal bool IsBluetooth()
    {
        return (!string.IsNullOrEmpty(bluetooth_name) && !string.IsNullOrEmpty(bluetooth_address));
    }

    [Ignore]
    internal int OfflineScanStartCount { get; set; }
    [Ignore]
    internal int OfflineScanEndCount { get; set; }
    [Ignore]
    internal int OfflineScanFoundCount { get; set; }
    [Ignore]
    internal int OnlineScanStartCount { get; set; }
    [Ignore]
    internal int OnlineScanEndCount { get; set; }
    [Ignore]
    internal int OnlineScanFoundCount { get; set; }

    internal void SetData(WebSocketHelper.ServerStatusCommand status)
    {
        ip = status.lIP;
        nameplate = status.nameplate;
    }
}
