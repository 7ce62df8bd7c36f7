namespace PocketCompendium.Features.Sharing;

/// <summary>What a sharing message is; Unknown for anything that is not one.</summary>
public enum MessageKind
{
    Unknown = 0,
    Hello,
    Subscribe,
    State,
}
