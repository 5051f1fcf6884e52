// Stand-in for Google Play Games (GooglePlayGames): activation is printed and recorded; sign-in and leaderboards go through UnityEngine.Social's stand-in.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        private PlayGamesPlatform()
        {
        }

        // Stand-in only: whether Activate was called this session.
        public static bool activated { get { return instance != null; } }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null) instance = new PlayGamesPlatform();
            UnityEngine.Debug.Log("Google Play Games: activated");
            return instance;
        }
    }
}
