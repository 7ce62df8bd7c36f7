/*
 * Runs sharing from the joining player's side. One test starts the example host as a separate
 * dotnet process and connects to it. The others feed host messages straight into the chat RPC
 * handler, or restart the mod so that its call registration clashes. States from the host are
 * marked Shared and replace the client's estimates, and closing the link returns them to the
 * client's own readings.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Example;
using Il2Cpp;
using Il2CppMirror;
using Il2CppMirror.RemoteCalls;
using MelonLoader;
using PocketCompendium.Core.Tracking;
using PocketCompendium.Features.Sharing;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

/// <summary>Sharing, with this test as the player who joins.</summary>
public class SharingTests : ModRun
{
    /// <summary>
    /// The handler is looked up by the stable hash of the RPC's method signature, cut to its low 16
    /// bits, the same key FromHost passes to Mirror's registry.
    /// </summary>
    private static readonly ushort RpcHash =
        (ushort)("System.Void PlayerChat::PocketCompendiumRpc(System.String)".GetStableHashCode() & 0xFFFF);

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back and released for the host
        // process to take.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Frames of half a second, with the time the host's process needs between them, for 30 s at most.
    private static void Wait(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        // Wait returns quietly after 30 s, so the assertions that follow report a timeout as a
        // failure.
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            Loader.Frame(0.5f);
            Thread.Sleep(20);
        }
    }

    private static TrackedState State(string key) => Tracker.Current.Find(key)?.State ?? default;

    [Fact]
    public void TheHostsTimesReplaceTheJoinedPlayersEstimatesUntilItLeaves()
    {
        var port = FreePort();
        var example = typeof(Host).Assembly.Location;
        using var host = Process.Start(new ProcessStartInfo("dotnet", $"\"{example}\" host {port}")
        {
            RedirectStandardOutput = true,
            WorkingDirectory = Folder,
        })!;
        var output = new StringBuilder();
        // Output lines arrive on another thread, so the builder is locked both here and where it
        // is read.
        host.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
        host.BeginOutputReadLine();
        Join("127.0.0.1:" + port);
        Mill();
        Lich();
        // The host process may not be listening yet, so connecting is retried every 200 ms, up to
        // 100 times, while it refuses.
        for (var tries = 0; !NetworkClient.isConnected && tries < 100; tries++)
        {
            try { Link.Connect(port); }
            catch (SocketException) { Thread.Sleep(200); }
        }

        Wait(() => State("Wolf").Source == StateSource.Shared);
        Assert.Equal((StateSource.Shared, false, SpawnState.Respawns), (State("Wolf").Source, State("Wolf").Estimate, State("Wolf").State));
        Assert.Equal(StateSource.Shared, State("Lich").Source);
        // Estimated times are shown with a leading '~', so none may be left once the host's times
        // arrive.
        Assert.DoesNotContain(Shown(), text => text.StartsWith('~'));

        Link.Close();
        Wait(() => State("Wolf").Source != StateSource.Shared);
        // After the link closes, the wolf falls back to the corpse this client found, again as an
        // estimate.
        Assert.Equal((StateSource.SeenCorpse, true), (State("Wolf").Source, State("Wolf").Estimate));
        Assert.True(host.WaitForExit(30000));
        // The untimed wait also waits for the last of the output.
        host.WaitForExit();
        lock (output)
        {
            Assert.Contains("[network] Player 1 joined", output.ToString());
            Assert.Contains("[network] Player 1 left", output.ToString());
        }
    }

    // A message as the host's RPC would bring it.
    private static void FromHost(string message)
    {
        var writer = new NetworkWriter();
        writer.WriteString(message);
        // The registered delegate runs the client-side handler on the local player's chat
        // component, with the message as its only argument.
        RemoteProcedureCalls.GetDelegate(RpcHash).Invoke(Player.localPlayer.chat, new NetworkReader(writer.ToArray()), null);
    }

    [Fact]
    public void AClientWithSharingOffOrAnotherVersionKeepsItsOwnTimes()
    {
        Join("127.0.0.1:1");
        Mill();
        ((NetworkManagerMMO)NetworkManager.singleton).offsetNetworkTime = 5;
        // Nothing is served on this port, so every host message in this test comes through
        // FromHost.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Link.Connect(((IPEndPoint)listener.LocalEndpoint).Port);
        Frames(40);
        var state = $"state\t1\nWolf\t{(int)SpawnState.Due}\t\t\t-1\t0\t0";

        FromHost("hello\t2");
        // The same unsupported hello arrives twice but is logged once, as the single matching log
        // line checks.
        FromHost("hello\t2");
        FromHost(state.Replace("state\t1", "state\t2"));
        Frames(40);
        Assert.Equal(StateSource.SeenCorpse, State("Wolf").Source);
        Assert.Single(File.ReadAllLines(Path.Combine("MelonLoader", "Latest.log")), line => line.Contains("protocol version 2"));

        // With the Sharing page's header switch clicked, sharing is off, so even a version 1 hello
        // and state leave the wolf with its own time.
        Press(Key.F8);
        Click("Sharing");
        ClickHeaderSwitch();
        Press(Key.F8);
        FromHost("hello\t1");
        FromHost(state);
        Frames(40);
        Assert.Equal(StateSource.SeenCorpse, State("Wolf").Source);
        Link.Close();
        listener.Stop();
    }

    [Fact]
    public void ARegistrationWhoseHashIsTakenStopsTheFeatureWithItsError()
    {
        // The calls were registered as this process's first game started. A new process registers
        // afresh, and here finds their hashes taken.
        var registered = typeof(SharingFeature).GetField("_registered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!;
        // The hash must already be taken by this process's first registration, or there would be
        // nothing to collide with.
        Assert.NotNull(RemoteProcedureCalls.GetDelegate(RpcHash));
        registered.SetValue(null, false);
        try
        {
            Restart();
            Press(Key.F8);
            Click("Sharing");
            Assert.Contains(Shown(), text => text.StartsWith("Stopped after an error."));
            Assert.Contains(File.ReadAllLines(Path.Combine("MelonLoader", "Latest.log")),
                line => line.Contains("Sharing stopped after an error: System.InvalidOperationException: Its calls collide"));
        }
        finally
        {
            // Restoring the flag keeps later tests in this process from registering the calls
            // again.
            registered.SetValue(null, true);
        }
    }
}
