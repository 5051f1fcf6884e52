using UnityEngine;

// A quest list to copy into the scenes' quest arrays, so they all hold the same quests in the same order.
[CreateAssetMenu(menuName = "Quest Array")]
public class SOForCopyQuestArray : ScriptableObject
{
    public QuestInfo[] quests;
}
