/*
 * Checks the mod's About page by driving it with the host's simulated keys and clicks, then
 * reading back what is shown, the copy buffer and the last address handed to Application. One test
 * serves a newer version from a local HttpListener, points the update preference at it and
 * restarts the mod so that the update check finds it before the page opens.
 */
using System.Net;
using PocketCompendium.Core.Feedback;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Example.Host;

namespace PocketCompendium.Tests;

public class AboutPageTests : ModRun
{
    private void OpenAbout()
    {
        Press(Key.F8);
        Click("About");
    }

    [Fact]
    public void ItShowsTheVersionAndBuildAndItsLinksOpen()
    {
        OpenAbout();
        Assert.Matches("^Version 1.0.0, build [0-9a-f]{7}, by VelneTix$", Shown().Single(t => t.StartsWith("Version")));
        Click("Source");
        Assert.Equal("https://github.com/valdaza/ancient-kingdoms-mods/tree/main/mods/PocketCompendium", Application.LastOpenedUrl);
        Click("Suggest an idea");
        Assert.EndsWith("?template=pocket-compendium-idea.yml", Application.LastOpenedUrl);
        // The address of the release could not be reached, so no notice shows.
        Assert.DoesNotContain("A new version is out.", Shown());
    }

    [Fact]
    public void AReportCopiesTheSetupAndOpensTheFormThenTheLogFolder()
    {
        OpenAbout();
        Assert.DoesNotContain("Open the log folder", Shown());
        Click("Report a problem");

        Assert.StartsWith("Pocket Compendium: 1.0.0 (build ", GUIUtility.systemCopyBuffer);
        Assert.Contains("Playing: alone", GUIUtility.systemCopyBuffer);
        Assert.Equal(ProblemReport.Link(SetupReader.Read("1.0.0", Build(), [])), Application.LastOpenedUrl);
        Assert.Contains("&details=Pocket%20Compendium%3A%201.0.0", Application.LastOpenedUrl);

        Click("Open the log folder");
        Assert.Equal(new Uri(Path.Combine(Folder, "MelonLoader")).AbsoluteUri, Application.LastOpenedUrl);
    }

    [Fact]
    public void ANewerReleaseShowsTheNoticeAndDownload()
    {
        using var site = new HttpListener();
        // The port depends on the process id and stays between 40000 and 59999: process 12345
        // gives 40000 + 12345 = 52345.
        var port = 40000 + Environment.ProcessId % 20000;
        site.Prefixes.Add($"http://127.0.0.1:{port}/");
        site.Start();
        // Answers a single request with the version text, then the task ends.
        _ = Task.Run(async () =>
        {
            var context = await site.GetContextAsync();
            await context.Response.OutputStream.WriteAsync("1.2.0\n"u8.ToArray());
            context.Response.Close();
        });
        Directory.CreateDirectory("UserData");
        // The preference is written before Restart so that the restarted mod reads the local
        // address.
        File.AppendAllText(Path.Combine("UserData", "MelonPreferences.cfg"),
            $"[PocketCompendium_Updates]\nLatestVersionAddress = \"http://127.0.0.1:{port}/latest.txt\"\n");
        Restart();
        // SpinUntil gives up silently after ten seconds; a check that never finished then shows up
        // as the missing notice below.
        SpinWait.SpinUntil(() => UpdateCheck.NewerVersionOut, TimeSpan.FromSeconds(10));

        OpenAbout();
        Assert.Contains("A new version is out.", Shown());
        Click("Download");
        Assert.Equal("https://guide-site.example/mods", Application.LastOpenedUrl);
    }

    /// <summary>
    /// Takes the seven characters after "build " in the version line, so "build 1a2b3c4, by" yields
    /// "1a2b3c4".
    /// </summary>
    private static string Build() => Shown().Single(t => t.StartsWith("Version")).Split("build ")[1][..7];
}
