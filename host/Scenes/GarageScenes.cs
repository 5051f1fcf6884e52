using UnityEngine;

// Cars, Roulette and RouletteNewCar.
public static class GarageScenes
{
    public static void Cars(Session session)
    {
    }

    public static void Roulette(Session session)
    {
    }

    public static void RouletteNewCar(Session session)
    {
    }
}
