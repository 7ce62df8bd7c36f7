namespace PocketCompendium.Core.Tracking;

/// <summary>
/// One host-side reading of a monster. Fields rather than properties, because the tracker fills them
/// as out arguments.
/// </summary>
public struct HostReading
{
  public bool Present;
  public bool Started;
  public bool Alive;
  public bool Engaged;
  public int GuardsAlive;
  public int GuardsTotal;
  public double Deadline;
  public bool SummonReady;
  public bool LastRollFailed;
  public double? KilledAt;
}

/// <summary>What a client sees of a monster on one pass.</summary>
public struct ClientReading
{
  public bool Spawned;
  public bool Alive;
  public bool Engaged;
}
