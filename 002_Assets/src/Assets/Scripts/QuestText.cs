// Read with '_' as a space and AAA as the quest's target amount.
public enum QuestText
{
    Get_AAA_scores,
    Hit_AAA_balls,
    Make_AAA_three_sixty_turns,
    Make_AAA_walltaps,
    Watch_AAA_Ads,
    Watch_an_ad
}
