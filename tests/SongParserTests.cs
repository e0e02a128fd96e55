/*
 * Checks SongParser.Parse against a chart file built on the fly. ParseChart appends two note
 * charts, a single one of two bars and a double one, to the header a test passes, writes an empty
 * music file beside it and parses the result. One test reads a full header under a comma-decimal
 * culture; the other expects a blank path and unreadable numbers to give an invalid song with zero
 * values.
 */
using System.Globalization;
using System.IO;
using Xunit;

// The engine stand-in is static state (Time, Input, PlayerPrefs): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SongParserTests
{
    private static SongParser.Metadata ParseChart(string header)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.sm");
        // The empty .ogg beside the chart gives musicPath a file that exists.
        File.WriteAllText(Path.ChangeExtension(path, ".ogg"), "");
        // The first bar has four rows with one arrow each and the second has two rows; columns
        // read left, down, up, right, so 1001 sets left and right.
        File.WriteAllText(path, header + @"
#NOTES:
     dance-single:
     :
     Easy:
     1:
     0,0,0,0,0:
1000
0100
0010
0001
,
1001
0000
;
#NOTES:
     dance-double:
     :
     Hard:
     1:
     0,0,0,0,0:
10000000
;
");
        return new SongParser().Parse(path);
    }

    [Fact]
    public void ParsesMetadataAndSingleChartsAndSkipsDoubles()
    {
        // A comma-decimal locale still reads the chart's dotted numbers.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var song = ParseChart("#TITLE:Test Song;\n#ARTIST:Someone;\n#MUSIC:test.ogg;\n#OFFSET:0.25;\n#BPMS:0.000=150.000;");
        // Put back before the asserts, so a failing one leaves the process culture as it was.
        CultureInfo.CurrentCulture = culture;

        Assert.True(song.valid);
        Assert.True(File.Exists(song.musicPath));
        Assert.Equal("Test Song", song.title);
        Assert.Equal("Someone", song.artist);
        Assert.Equal(150f, song.bpm);
        Assert.Equal(0.25f, song.offset);
        Assert.True(song.easyExists);
        Assert.Equal(new[] { 4, 2 }, song.easy.bars.ConvertAll(b => b.Count));
        var first = song.easy.bars[0];
        Assert.True(first[0].left && !first[0].down && !first[0].up && !first[0].right);
        Assert.True(first[1].down && first[2].up && first[3].right);
        Assert.True(song.easy.bars[1][0].left && song.easy.bars[1][0].right);
        // The dance-double chart is skipped, so no hard chart is found and its bar list stays
        // null.
        Assert.False(song.hardExists);
        Assert.Null(song.hard.bars);
    }

    [Fact]
    public void RejectsBlankPathAndUnreadableBpmAndOffset()
    {
        Assert.False(new SongParser().Parse(" ").valid);

        // Neither number parses, which leaves bpm and offset at 0 and the song invalid.
        var song = ParseChart("#OFFSET:soon;\n#BPMS:0.000=fast;");
        Assert.False(song.valid);
        Assert.Equal(0f, song.bpm);
        Assert.Equal(0f, song.offset);
    }
}
