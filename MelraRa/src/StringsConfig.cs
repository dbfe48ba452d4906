/*
 * SQLite row mapping a unique string key to a string value.
 */
using SQLite;

[Table("StringsConfig")]
class StringsConfig {
    public StringsConfig() { }
    public StringsConfig(string key, string value) {
        this.key = key;
        this.value = value;
    }

    [PrimaryKey]
    public string key { get; set; }
    public string value { get; set; }

}
