/*
 * Ranks notable monsters as elite, boss or fabled; common monsters have none.
 */
namespace PocketCompendium.Core.Game;

public enum Tier
{
  Elite,
  Boss,
  Fabled,
}
