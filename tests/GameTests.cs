/*
 * Drives the whole game through Example's text commands and checks the screen text, stored
 * PlayerPrefs, written chart files and console log that result. Each test first points
 * Application.persistentDataPath at a new temporary folder through NewFolder and builds an Example
 * there. Run then feeds commands in order, requiring each to succeed, and returns Show's text. The
 * times in the asserts are running sums of the waits, traced against Butterfly's spawn and hit
 * times.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The game played through the scene that the example builds, driven with its commands.
/// Butterfly (level 1) is at 120 bpm with an offset of 0.25 s and an arrow on every other row:
/// its notes spawn 0.25 s, 1.25 s, 2.25 s... after the start, and are hit 1.9 s after their spawn.
/// </summary>
public class GameTests
{
    /// <summary>
    /// The fresh folder keeps chart files from one test out of the next, and the returned path is
    /// what each Example is built on.
    /// </summary>
    private static string NewFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Application.persistentDataPath = folder;
        return folder;
    }

    /// <summary>
    /// A null reply from Command means the command was accepted; any text is an error message and
    /// fails the test here, so the error cases call Command directly instead.
    /// </summary>
    private static string Run(Example example, params string[] commands)
    {
        foreach (var command in commands)
        {
            Assert.Null(example.Command(command));
        }
        return example.Show();
    }

    [Fact]
    public void FirstStartWritesTheChartsAndKeepsOneAlreadyThere()
    {
        var folder = NewFolder();
        // A chart already in the folder must survive the first start, unlike the missing ones that
        // get written.
        File.WriteAllText(Path.Combine(folder, "Spaceman.sm"), "kept");

        new Example(folder);

        Assert.Contains("#BPMS:0.000=120.000;", File.ReadAllText(Path.Combine(folder, "Butterfly.sm")));
        Assert.True(File.Exists(Path.Combine(folder, "KUNG FU FIGHTING.sm")));
        Assert.True(File.Exists(Path.Combine(folder, "dragyoudown.sm")));
        Assert.Equal("kept", File.ReadAllText(Path.Combine(folder, "Spaceman.sm")));
    }

    [Fact]
    public void MenuLeadsToTheSongChoiceWithSavedScoresAndEscapeGoesBackThenQuits()
    {
        var folder = NewFolder();
        // Saved scores are keyed lvl plus the level number, so this one should appear beside level
        // 2 on the song choice.
        PlayerPrefs.SetInt("lvl2", 7);
        var example = new Example(folder);
        // Choosing a level is refused until play has brought up the song list.
        Assert.Equal("no level on screen", example.Command("level 1"));

        Assert.StartsWith("choose: level 1, Score 0, level 2, Score 7,", Run(example, "play"));
        Assert.Equal("no level 5: levels are 1 to 4", example.Command("level 5"));
        Assert.Equal("no tutorial toggle on screen", example.Command("tutorial"));

        // Escape steps back one screen, from the song choice to the menu where tutorial is ticked
        // by default; a second escape from the menu quits.
        Assert.StartsWith("menu: [x] tutorial, [ ] infinite, [ ] real, play" + Environment.NewLine + "clip: Menu", Run(example, "escape"));
        Assert.True(Application.isPlaying);
        Run(example, "escape");
        Assert.False(Application.isPlaying);
    }

    [Fact]
    public void NotesSpawnOnTheChartRowsTurnWhiteAndGoWhileTutorialTextsShowOnLevelOneOnly()
    {
        var example = new Example(NewFolder());
        // The waits sum to 0.2 s, before the first spawn at 0.25 s; at 0.3 s there is one note,
        // and at 1.3 s there are two.
        Assert.Contains("notes on their way: 0 (0 white)", Run(example, "play", "level 1", "wait 0.2"));
        Assert.Contains("notes on their way: 1 (0 white)", Run(example, "wait 0.1"));
        Assert.Contains("notes on their way: 2 (0 white)", Run(example, "wait 1"));
        // At 1.9 s the tutorial text appears; at 2.2 s, just past the first hit time of 0.25 + 1.9
        // = 2.15 s, that note is white.
        Assert.Contains("play: Get ready", Run(example, "wait 0.6"));
        Assert.Contains("notes on their way: 2 (1 white)", Run(example, "wait 0.3"));
        // The first note is past z -5 three seconds after its spawn
        Assert.Contains("notes on their way: 3 (1 white)", Run(example, "wait 1.3"));

        // Level 2 shows an empty play line after 2 s.
        Assert.StartsWith("play: " + Environment.NewLine, Run(example, "escape", "play", "level 2", "wait 2"));
    }

    [Fact]
    public void TouchesOnTimeScoreByTheRisingComboAndAMissResetsIt()
    {
        var example = new Example(NewFolder());
        // The touch at 2.1 s falls in the window of the first hit at 2.15 s and scores the combo
        // of 1.
        var screen = Run(example, "play", "level 1", "wait 2.1", "touch");
        Assert.Contains("play: win", screen);
        Assert.Contains("bar: Score: 1", screen);
        // At 3.08 s the second note, hit at 3.15 s, scores the combo of 2: 1 + 2 = 3.
        Assert.Contains("bar: Score: 3", Run(example, "wait 0.98", "touch"));

        // At 3.58 s no note is near its hit time, since the third is due at 4.15 s, so the touch
        // is a miss and the score holds.
        screen = Run(example, "wait 0.5", "touch");
        Assert.Contains("lose", screen);
        Assert.Contains("bar: Score: 3", screen);
        // At 4.06 s the third note hits with the combo back at 1: 3 + 1 = 4.
        Assert.Contains("bar: Score: 4", Run(example, "wait 0.48", "touch"));

        // Without a touch, the win or lose text has cleared by 5.66 s.
        screen = Run(example, "wait 1.6");
        Assert.DoesNotContain("win", screen);
        Assert.DoesNotContain("lose", screen);
    }

    [Fact]
    public void ABounceScoresHalfASecondAfterTheTouchWindow()
    {
        var example = new Example(NewFolder());
        // A bounce at 2.1 s, early enough for a touch, loses, while one at 2.58 s scores.
        var screen = Run(example, "play", "level 1", "wait 2.1", "bounce");
        Assert.Contains("play: lose", screen);

        screen = Run(example, "wait 0.48", "bounce");
        Assert.Contains("play: win", screen);
        Assert.Contains("bar: Score: 1", screen);
    }

    [Fact]
    public void EachToggleStoresItsModeAndTheBallHidesAfterThirtySecondsInTutorialOnly()
    {
        var folder = NewFolder();
        var example = new Example(folder);
        // In tutorial mode the ball is still shown at 29.9 s and hidden by 30.1 s.
        Assert.Contains("ball shown", Run(example, "play", "level 1", "wait 29.9"));
        Assert.Contains("ball hidden", Run(example, "wait 0.2"));

        // A new Example on the same folder reads the stored mode back, so a toggle's choice
        // survives a restart.
        example = new Example(folder);
        Run(example, "infinite");
        // tuto holds the mode: 1 for tutorial, 2 for infinite and 3 for real.
        Assert.Equal(2, PlayerPrefs.GetInt("tuto", 0));
        example = new Example(folder);
        Assert.StartsWith("menu: [ ] tutorial, [x] infinite, [ ] real", example.Show());
        Assert.Contains("ball shown", Run(example, "play", "level 1", "wait 31"));

        Run(new Example(folder), "real");
        Assert.Equal(3, PlayerPrefs.GetInt("tuto", 0));
        Run(new Example(folder), "tutorial");
        Assert.Equal(1, PlayerPrefs.GetInt("tuto", 0));
    }

    [Fact]
    public void TheEndOfAChartAndEscapeShowTheScoreAndStoreIt()
    {
        var folder = NewFolder();
        PlayerPrefs.SetInt("lvl3", 9);
        var example = new Example(folder);
        // Butterfly's music still plays at 37.1 s; one second later the chart has ended, the score
        // screen shows and the menu music returns.
        Assert.EndsWith("clip: Butterfly", Run(example, "play", "level 1", "wait 2.1", "touch", "wait 35"));
        var screen = Run(example, "wait 1");
        Assert.Contains("score: Score: 1, play", screen);
        Assert.EndsWith("clip: Menu", screen);
        Assert.Equal(1, PlayerPrefs.GetInt("lvl1", 0));

        // Escape during level 3 also shows the score screen, and the song choice then lists 0 for
        // level 3 in place of the 9 set before.
        screen = Run(example, "play", "level 3", "wait 1", "escape");
        Assert.Contains("score: ", screen);
        Assert.EndsWith("clip: Menu", screen);
        Assert.StartsWith("choose: level 1, Score 1, level 2, Score 0, level 3, Score 0,", Run(example, "play"));
    }

    [Fact]
    public void AConnectionStateTwoLeadsToAScanAndTheLoggedAddress()
    {
        var example = new Example(NewFolder());
        // The console is captured only around the connect command and restored before the asserts,
        // so a failing assert leaves the usual console in place.
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        Run(example, "connect");
        Console.SetOut(console);

        // State 6 is the plugin's Connected value, and the address is the one GetDeviceAddress
        // returns once connected.
        Assert.Contains("ConnectionStateChange: 6", output.ToString());
        Assert.Contains("Device Address: WRLDS-STAND-IN-BALL", output.ToString());
    }
}
