namespace PelraNor.Data;

/// <summary>
/// The signed-in session's values (user, token, selected community and role), kept while the app runs.
/// </summary>
public static class PropertiesManager
{
    static readonly Dictionary<string, object> _properties = new();

    /// <summary>
    /// A missing or null value gives default(T); a stored value of another type is converted,
    /// so an int stored under "UserId" reads back as a long.
    /// </summary>
    public static T GetValue<T>(string key)
    {
        if (!_properties.TryGetValue(key, out var value) || value == null)
            return default;
        if (value is T typed)
            return typed;
        return (T)Convert.ChangeType(value, typeof(T));
    }

    public static void SetValue(string key, object value)
    {
        _properties[key] = value;
    }
}
