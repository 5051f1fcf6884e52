// Sum: progress adds up over races. Single: the target must be reached in one race.
public enum QuestDuration
{
    Sum,
    Single
}
