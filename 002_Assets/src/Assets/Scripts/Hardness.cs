// Saved as PlayerPrefs "Hardness" by the main menu's difficulty buttons (button index = value).
public enum Hardness
{
    Easy = 0,
    Normal = 1,
    Hard = 2
}
