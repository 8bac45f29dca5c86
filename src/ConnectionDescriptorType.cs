/// <summary>
/// Kinds of connection descriptor; Combat carries the Obsolete attribute.
/// </summary>
public enum ConnectionDescriptorType
{
    Standard,
    [System.Obsolete]
    Combat,
    StageCreationTag,
    ChunkTag,
    GameplayTag,
    VisualTag
}
