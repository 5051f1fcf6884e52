using UnityEngine;

// The 14 level scenes.
public static class LevelScenes
{
    public static void Build(Session session, Levels level)
    {
    }
}
