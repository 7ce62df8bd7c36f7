/*
 * Drives a tracker the tests create themselves, on a world built per test: one zone with an ogre
 * boss, frames advanced by hand and Update called after each. Host tests read the game's own
 * respawn data. Client tests set a joined address and a clock offset, then rely on what the
 * tracker observes, on kill notices and renewal messages, and on a memory file kept per server.
 * Setting the tracker to null makes the next Pass start a fresh one.
 */
using System.Text;
using Il2Cpp;
using MelonLoader;
using PocketCompendium.Core.Tracking;
using UnityEngine;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>The tracker on the stand-in world, updated each frame as the start does while a feature uses it.</summary>
public class TrackerTests : ModRun
{
    private readonly GameObject _mill;
    private readonly Monster _ogre;
    /// <summary>
    /// Created by the first Pass, so a test can set up monsters first, and reset by assigning null.
    /// </summary>
    private Tracker _tracker;

    public TrackerTests() : base(mod: false)
    {
        _mill = Zone("The Old Mill");
        _ogre = Boss("Ogre", _mill, new Vector2(10f, 20f));
    }

    private double Now => _tracker.Now;

    // Frames of the given length; a refresh comes at most every half second.
    private void Pass(float seconds = 0.5f, int frames = 1)
    {
        _tracker ??= new Tracker();
        for (var i = 0; i < frames; i++)
        {
            Loader.Frame(seconds);
            _tracker.Update(true);
        }
    }

    private TrackedState State(string key) => _tracker.Find(key).State;

    private void Client(double offset = 5.0)
    {
        Join("127.0.0.1:7777");
        ((NetworkManagerMMO)Il2CppMirror.NetworkManager.singleton).offsetNetworkTime = offset;
    }

    /// <summary>
    /// The name goes base64-encoded into the entity tag, which is where the tracker reads it from a
    /// kill notice.
    /// </summary>
    private static string Slain(string name) =>
        $"Someone has slain [[entity:{Convert.ToBase64String(Encoding.UTF8.GetBytes(name))}]].";

    [Fact]
    public void OnTheHostAPlacedBossIsUpFightsAndCountsDownOnceKilled()
    {
        Pass();
        Assert.Equal(SpawnState.Up, State("Ogre").State);
        _ogre.aggroList.Add(Player.localPlayer);
        Pass();
        Assert.Equal(SpawnState.InCombat, State("Ogre").State);
        Kill(_ogre, Now);
        Pass();
        Assert.Equal(SpawnState.Respawns, State("Ogre").State);
        // The deadline is the game's respawnTimeEnd, and ObservedAt is the time of the frame that
        // saw the kill, checked to one decimal place.
        Assert.Equal(_ogre.respawnTimeEnd, State("Ogre").At);
        Assert.Equal(Now, State("Ogre").ObservedAt!.Value, 1);
    }

    [Fact]
    public void OnTheHostARollThatFailsShowsAsFailed()
    {
        _ogre.probabilityRespawn = 0.25f;
        Pass();
        Kill(_ogre, Now);
        Pass();
        Assert.Equal(SpawnState.Chance, State("Ogre").State);
        Assert.False(State("Ogre").LastRollFailed);
        // The roll at the deadline fails: the game keeps it dead and sets the next deadline.
        Pass(660f);
        _ogre.respawnTimeEnd = Now + 600;
        Pass();
        Assert.Equal(SpawnState.Chance, State("Ogre").State);
        // LastRollFailed turns true only after the deadline has passed and a new one has been set.
        Assert.True(State("Ogre").LastRollFailed);
    }

    [Fact]
    public void OnTheHostAltarPlaceholderAndWindowMonstersReadAsSuch()
    {
        // Monsters that are not placed stand in the game's list as prefabs, out of the world.
        var avatar = Boss("Avatar", _mill, Vector2.zero);
        avatar.respawn = false;
        avatar.gameObject.SetActive(false);
        var altar = new GameObject("Altar").AddComponent<EventAltar>();
        altar.transform.SetParent(_mill.transform);
        altar.defaultEvent = new AltarEvent();
        altar.defaultEvent.listWavesMonsters.Add(new WaveMonsterSpawnEvent());
        altar.defaultEvent.listWavesMonsters[0].waveMonsters.Add(new WaveMonster { monster = avatar });

        var phantom = Boss("Phantom", _mill, Vector2.zero);
        phantom.respawn = false;
        phantom.gameObject.SetActive(false);
        // With the phantom as the ogre's placeholder at a 0.1 chance, the phantom reads as held by
        // guards, with one left.
        _ogre.monsterPH = phantom;
        _ogre.probSpawnPH = 0.1f;

        var owl = Boss("Owl", _mill, Vector2.zero);
        // By night only: from 20:00 until 06:00. Noon is 12 game hours of 150 s into a day.
        owl.startSpawnTime = 20;
        owl.endSpawnTime = 6;
        Pass();
        // A game day is 3600 s, so this steps to the next day's start and then 12 hours of 150 s,
        // to noon, which is outside the owl's window.
        Pass((float)(3600 - Now % 3600 + 12 * 150));

        Assert.Equal(SpawnState.Altar, State("Avatar").State);
        Assert.Equal(SpawnState.Guards, State("Phantom").State);
        Assert.Equal(1, State("Phantom").GuardsLeft);
        Assert.Equal(SpawnState.Window, State("Owl").State);
        // Outside its window, the owl counts toward the next opening.
        Assert.Equal(GameClock.FirstOpen(Now, 20, 6), State("Owl").At);
    }

    [Fact]
    public void AClientRemembersASightingADeathItSawAndACorpseItFound()
    {
        var wolf = Boss("Wolf", _mill, Vector2.zero);
        // Killed at time 0, before the client joins, so the client can only find its corpse.
        Kill(wolf, 0);
        Client();
        Pass();
        Assert.Equal(SpawnState.Up, State("Ogre").State);
        Assert.Equal(SpawnState.Estimated, State("Wolf").State);
        Assert.Equal(StateSource.SeenCorpse, State("Wolf").Source);
        // A corpse found now is dated 60 s back and is due 660 s after that.
        Assert.Equal(Now - 60 + 660, State("Wolf").At!.Value, 1);

        Kill(_ogre, Now);
        Pass();
        Assert.Equal(StateSource.SeenDeath, State("Ogre").Source);
        // A death seen as it happens is dated now, so it is due 660 s later with nothing taken
        // off.
        Assert.Equal(Now + 660, State("Ogre").At!.Value, 1);

        // Out of sight, a monster last seen up stays seen.
        var cat = Boss("Cat", _mill, Vector2.zero);
        // The fresh tracker sees the cat up first, and hiding it afterwards must keep that
        // sighting.
        _tracker = null;
        Pass();
        cat.gameObject.SetActive(false);
        Pass();
        Assert.Equal(SpawnState.Seen, State("Cat").State);
    }

    [Fact]
    public void AClientTakesKillNoticesAndRenewalsForTrackedMonstersOnly()
    {
        Client();
        _ogre.gameObject.SetActive(false);
        Pass();
        var chat = Player.localPlayer.GetComponent<PlayerChat>();
        // Neither a notice for an untracked name nor an unreadable entity tag changes the ogre.
        chat.TargetShowInfoMessage(Slain("Nobody"));
        chat.TargetShowInfoMessage("Someone has slain [[entity:not base64!]].");
        Pass();
        Assert.Equal(SpawnState.NotSeen, State("Ogre").State);

        chat.TargetShowInfoMessage(Slain("Ogre"));
        Pass();
        Assert.Equal(StateSource.KillNotice, State("Ogre").Source);
        // The notice still reaches the chat after the tracker has read it.
        Assert.Equal(Slain("Ogre"), chat.infoMessages[^1]);

        Pass(100f);
        // The renewal names the zone, not the monster, and still sets the ogre Due.
        Player.localPlayer.TargetRpcImportantMessage("The Old Mill has been renewed!");
        Pass();
        Assert.Equal(StateSource.Renewal, State("Ogre").Source);
        Assert.Equal(SpawnState.Due, State("Ogre").State);
        Assert.Equal("The Old Mill has been renewed!", Player.localPlayer.importantMessages[^1]);
    }

    [Fact]
    public void AClientWaitsForTheClockOffsetUpToItsGraceTime()
    {
        Client(offset: 0);
        // With offset 0 the client has no server clock yet, so four frames are not enough.
        Pass(frames: 4);
        Assert.False(_tracker.Ready);
        ((NetworkManagerMMO)Il2CppMirror.NetworkManager.singleton).offsetNetworkTime = 3;
        Pass();
        Assert.True(_tracker.Ready);

        _tracker = null;
        ((NetworkManagerMMO)Il2CppMirror.NetworkManager.singleton).offsetNetworkTime = 0;
        // At half a second per frame, 19 frames (9.5 s) are within the grace time and 21 (10.5 s)
        // are past it, so the grace ends near 10 s.
        Pass(frames: 19);
        Assert.False(_tracker.Ready);
        Pass(frames: 2);
        Assert.True(_tracker.Ready);
    }

    [Fact]
    public void AClientsMemoryIsKeptPerServerAndTheHostKeepsNone()
    {
        Pass();
        _tracker.EndSession();
        // The host writes no memory, so the folder is never created.
        Assert.False(Directory.Exists(Path.Combine("UserData", "PocketCompendium")));

        Client();
        Kill(_ogre, 0);
        Pass();
        var remembered = State("Ogre").At;
        _tracker.EndSession();
        // The file name carries the joined address and port, so each server gets its own file.
        var file = Path.Combine("UserData", "PocketCompendium", "Worlds", "server_127.0.0.1_7777.tsv");
        Assert.Contains("Ogre\t", File.ReadAllText(file));

        Join("127.0.0.2:7777");
        _ogre.gameObject.SetActive(false);
        Pass();
        // A different address starts with empty memory.
        Assert.Equal(SpawnState.NotSeen, State("Ogre").State);

        Join("127.0.0.1:7777");
        Pass();
        Assert.Equal(remembered, State("Ogre").At);
    }
}
