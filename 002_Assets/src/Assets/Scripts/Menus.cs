// The menu scenes. Each value's name is the name of its scene (loaded by ToString()).
public enum Menus
{
    MainMenu,
    Cars,
    Roulette,
    Settings,
    RouletteNewCar
}
