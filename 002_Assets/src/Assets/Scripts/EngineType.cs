// The engine sound set of a car; SoundManager indexes its engine clips by (int)EngineType.
public enum EngineType
{
    Default
}
