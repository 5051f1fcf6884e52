using UnityEngine;

[CreateAssetMenu(menuName = "Quest")]
public class QuestInfo : ScriptableObject
{
    public enum Type { Ads, Ball, Scores, Turn360, WallTap }

    // Which cars (by car index) may get this quest
    public bool[] carRefers;
    public QuestDuration questDuration;
    public QuestText questText;
    public int targetAmount;
    public int reward;
    public Type type;
}
