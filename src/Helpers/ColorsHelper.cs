namespace PelraNor.Helpers;

/// <summary>
/// Alternating list-row backgrounds from the current theme.
/// </summary>
public static class ColorsHelper
{
    public static Color ListGrayBackColor => ThemeColor("ListItemGrayBackground");
    public static Color ListWhiteBackColor => ThemeColor("ListItemWhiteBackground");

    static Color ThemeColor(string key) =>
        Application.Current.Resources.TryGetValue(key, out var color) ? (Color)color : Colors.Transparent;
}
