namespace GarveRa;

/// <summary>A window that ThemeManager re-colours on every theme switch.</summary>
public interface IThemeable
{
    void ApplyTheme(bool isDark);
}
