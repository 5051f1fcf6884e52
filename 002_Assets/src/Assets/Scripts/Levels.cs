// The level scenes. Each value's name is the name of its scene (loaded by ToString()).
public enum Levels
{
    City,
    Bridge,
    Farmland,
    Touge,
    Wardesert,
    Zombieland,
    Desert,
    Rally,
    Port,
    AuBeach,
    RusWinter,
    SurfSpot,
    Formula1,
    SkyRocks
}
