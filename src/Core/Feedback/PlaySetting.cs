namespace PocketCompendium.Core.Feedback;

/// <summary>How the player is playing; 0 is NotInWorld, the default of a new SetupFacts.</summary>
public enum PlaySetting
{
	NotInWorld = 0,
	Alone,
	Hosting,
	Joined,
}
