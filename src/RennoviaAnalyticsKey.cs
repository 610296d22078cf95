// A key name shared by analytics events, remote settings and local prefs: "rennovia.<category>.<name>",
// followed by ".<store>" of the running platform after SetStore().
public class RennoviaAnalyticsKey
{
    readonly string category;
    readonly string name;
    string store;

    public RennoviaAnalyticsKey(string category, string name)
    {
        this.category = category;
        this.name = name;
    }

    public RennoviaAnalyticsKey SetStore()
    {
        store = PrjSettings.instance.activePlatformSettings.appStore.ConvertToString();
        return this;
    }

    public override string ToString()
    {
        string key = "rennovia." + category + "." + name;
        return string.IsNullOrEmpty(store) ? key : key + "." + store;
    }
}
