// Stand-in for Google Play Games (GooglePlayGames): activation is printed; sign-in and leaderboards go through UnityEngine.Social's stand-in.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform instance;

        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null) instance = new PlayGamesPlatform();
            UnityEngine.Debug.Log("Google Play Games: activated");
            return instance;
        }
    }
}
