/*
 * Reads a song chart text file into a Metadata value in one pass over its lines. Lines starting
 * with '#' fill the title, file paths, timing and tempo fields, and a NOTES tag switches the loop
 * into chart mode. In chart mode each single-pad chart's lines, from its difficulty line up to the
 * line ending in ';', are handed to ParseNotes, which turns them into bars of four-lane rows. The
 * valid flag starts true and is cleared when the music file is missing or the tempo can't be read,
 * so callers should check it, and each difficulty's Exists flag, before using the note data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using UnityEngine;

public class SongParser
{
    /// <summary>
    /// Overwritten by every Parse call and only read inside Parse.
    /// </summary>
    private string filePath;
    /// <summary>
    /// Used only when a SAMPLELENGTH tag is present but its value won't parse; a song with no such
    /// tag keeps sampleLength at 0.
    /// </summary>
    private const float sampleLengthDefault = 15;

    /// <summary>
    /// Result of Parse. Each NoteData field is filled only when its matching Exists flag is true;
    /// otherwise its bars list stays null.
    /// </summary>
    public struct Metadata
    {
        public bool valid;
        public string title;
        public string subtitle;
        public string artist;
        public string bannerPath;
        public string backgroundPath;
        public string musicPath;
        public float offset;
        public float sampleStart;
        public float sampleLength;
        public float bpm;
        public NoteData beginner;
        public bool beginnerExists;
        public NoteData easy;
        public bool easyExists;
        public NoteData medium;
        public bool mediumExists;
        public NoteData hard;
        public bool hardExists;
        public NoteData challenge;
        public bool challengeExists;
    }

    public enum Difficulty
    {
        Beginner,
        Easy,
        Medium,
        Hard,
        Challenge
    }

    public struct NoteData
    {
        /// <summary>
        /// One inner list per bar, in file order; each holds that bar's rows in order, so the row
        /// count of a bar is kept as written.
        /// </summary>
        public List<List<Notes>> bars;
    }

    /// <summary>
    /// One row of a chart. ParseNotes maps the file's four columns as left, down, up, right, which
    /// differs from the field order here.
    /// </summary>
    public struct Notes
    {
        public bool left;       // Track
        public bool right;      // Track
        public bool up;         // Track
        public bool down;       // Track
        /// <summary>
        /// Never assigned by this parser, so it keeps the default Color.
        /// </summary>
        public Color color;
    }

    /// <summary>
    /// Parses music from a song file.
    /// </summary>
    public Metadata Parse(string newFilePath)
    {
        this.filePath = newFilePath;

        // Check valid
        if (IsNullOrWhiteSpace(filePath))
        {
            // Returned before the disk is touched; every other field keeps its default.
            return new Metadata() { valid = false };
        }

        // Notes
        bool parseNotes = false;
        
        // Metadata
        Metadata song = new Metadata();
        song.valid = true;
        song.beginnerExists = false;
        song.easyExists = false;
        song.mediumExists = false;
        song.hardExists = false;
        song.challengeExists = false;

        // A missing or unreadable file throws from File.ReadAllLines rather than producing an
        // invalid result.
        List<string> lines = File.ReadAllLines(filePath).ToList();

        //get the directory of the file
        string directory = Path.GetDirectoryName(filePath);
        //make sure the directory ends in a backslash or forward slash
        if (!directory.EndsWith(@"\") && !directory.EndsWith(@"/"))
        {
            // Paths below are joined with '+', so without this separator "Songs/Foo" and
            // "song.ogg" would give "Songs/Foosong.ogg".
            directory += Path.DirectorySeparatorChar;
        }

        // Step through metadata
        for (int i = 0; i < lines.Count; i++)
        {
            // Ignore comments
            string currLine = lines[i].Trim();
            // Checked after trimming, so indented comment lines are skipped as well.
            if (currLine.StartsWith(@"//"))
            {
                continue;
            }

            // Metadata tags
            if (currLine.StartsWith("#"))
            {
                // The tag name is the text before the first ':' with '#' stripped, so
                // "#TITLE:Foo;" gives "TITLE"; ToUpper makes matching case-insensitive, and
                // unknown tags fall through the switch.
                string tag = currLine.Substring(0, currLine.IndexOf(':')).Trim(new char[] { '#' }).Trim(new char[] { ':' });
                switch (tag.ToUpper())
                {
                    case "TITLE":
                        // The value is everything from the first ':' with the leading ':' and
                        // trailing ';' trimmed, so "#TITLE:Foo;" gives "Foo"; later ':' characters
                        // inside the value are kept.
                        song.title = currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });
                        break;

                    case "SUBTITLE":
                        song.subtitle = currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });
                        break;

                    case "ARTIST":
                        song.artist = currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });
                        break;

                    case "BANNER":
                        song.bannerPath = directory + currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });
                        break;

                    case "BACKGROUND":
                        song.backgroundPath = directory + currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });
                        break;

                    case "MUSIC":
                        song.musicPath = directory + currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' });

                        // No music path or the path does not exist
                        if (IsNullOrWhiteSpace(song.musicPath) || !File.Exists(song.musicPath))
                        {
                            song.musicPath = null;
                            song.valid = false;
                        }
                        break;

                    case "OFFSET":
                        // Invariant culture makes "0.05" parse the same under any system locale; a
                        // bad value is logged and treated as 0.
                        if (!float.TryParse(currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' }), NumberStyles.Float, CultureInfo.InvariantCulture, out song.offset))
                        {
                            Debug.Log("Error : " + currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' }));
                            song.offset = 0;
                        }
                        break;

                    case "SAMPLESTART":
                        if (!float.TryParse(currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' }), NumberStyles.Float, CultureInfo.InvariantCulture, out song.sampleStart))
                        {
                            song.sampleStart = 0;
                        }
                        break;

                    case "SAMPLELENGTH":
                        if (!float.TryParse(currLine.Substring(currLine.IndexOf(':')).Trim(new char[] { ':' }).Trim(new char[] { ';' }), NumberStyles.Float, CultureInfo.InvariantCulture, out song.sampleLength))
                        {
                            song.sampleLength = sampleLengthDefault;
                        }
                        break;

                    case "BPMS":
                        // Reads the text after the first '=', so "#BPMS:0.000=120.000;" gives 120.
                        // A list of several tempo changes such as "0=120,32=140" can't parse as
                        // one float and marks the song invalid, as does a zero or negative tempo.
                        if (!float.TryParse(currLine.Substring(currLine.IndexOf('=')).Trim(new char[] { '=' }).Trim(new char[] { ';' }), NumberStyles.Float, CultureInfo.InvariantCulture, out song.bpm) || song.bpm <= 0)
                        {
                            song.valid = false;
                            song.bpm = 0;
                        }
                        break;

                    case "NOTES":
                        // Only turns chart mode on; the same line then falls through to the chart
                        // checks below.
                        parseNotes = true;
                        break;
                }
            }

            if (parseNotes)
            {
                // Need to skip double lines
                if (currLine.ToLower().Contains("dance-double"))
                {
                    // Skips a doubles chart by moving i to just before its first line containing
                    // ';'; after the loop's increment that line ends chart mode through the check
                    // at the bottom.
                    for (int j = i; j < lines.Count; j++)
                    {
                        // End of step list
                        if (lines[j].Contains(";"))
                        {
                            i = j - 1;
                            break;
                        }
                    }
                }

                // Any line containing one of these words starts a chart, so the first such line is
                // taken as the difficulty; a description containing "hard" would match no case
                // below, yet its chart would still be consumed and dropped.
                if (currLine.ToLower().Contains("beginner") ||
                    currLine.ToLower().Contains("easy") ||
                    currLine.ToLower().Contains("medium") ||
                    currLine.ToLower().Contains("hard") ||
                    currLine.ToLower().Contains("challenge"))
                {
                    string difficulty = currLine.Trim().Trim(new char[] { ':' });
                    List<string> bars = new List<string>();

                    // Collects from the difficulty line itself up to, but not including, the first
                    // line ending in ';'; header lines ride along and are skipped by ParseNotes.
                    // Setting i to j - 1 makes the next pass land on that ';' line so chart mode
                    // ends there.
                    for (int j = i; j < lines.Count; j++)
                    {
                        string step = lines[j].Trim();

                        if (step.EndsWith(";"))
                        {
                            i = j - 1;
                            break;
                        }

                        bars.Add(step);
                    }

                    // Create Note Data for building
                    switch (difficulty.ToLower().Trim())
                    {
                        case "beginner":
                            song.beginnerExists = true;
                            song.beginner = ParseNotes(bars);
                            break;

                        case "easy":
                            song.easyExists = true;
                            song.easy = ParseNotes(bars);
                            break;

                        case "medium":
                            song.mediumExists = true;
                            song.medium = ParseNotes(bars);
                            break;

                        case "hard":
                            song.hardExists = true;
                            song.hard = ParseNotes(bars);
                            break;

                        case "challenge":
                            song.challengeExists = true;
                            song.challenge = ParseNotes(bars);
                            break;
                    }
                }

                // Chart mode stays off until the next NOTES tag.
                if (currLine.EndsWith(";"))
                {
                    parseNotes = false;
                }
            }
        }

        return song;
    }

    /// <summary>
    /// Parses a list of notes into usable chart.
    /// </summary>
    private NoteData ParseNotes(List<string> notes)
    {
        // Rows gather in bar, which is added to data.bars at each ',' line and after the last
        // line.
        NoteData data = new NoteData();
        data.bars = new List<List<Notes>>();
        List<Notes> bar = new List<Notes>();

        for (int i = 0; i < notes.Count; i++)
        {
            string currLine = notes[i].Trim();

            // Parse already stops before the ';' line, so this only matters for lists that still
            // contain it.
            if (currLine.StartsWith(";"))
            {
                break;
            }

            if (currLine.StartsWith(","))
            {
                // A ',' with no rows before it adds an empty bar, which keeps later bar positions
                // in step with the file.
                data.bars.Add(bar);

                // cleanup
                bar = new List<Notes>();
                continue;
            }

            // Skip tag
            if (currLine.Contains(":"))
            {
                // Drops the difficulty, meter and other header lines that Parse passes in, since
                // those carry ':'.
                continue;
            }

            // input
            if (currLine.Length >= 4)
            {
                Notes notesData = new Notes();
                notesData.left = false;
                notesData.down = false;
                notesData.up = false;
                notesData.right = false;

                if (currLine[0] != '0')
                {
                    notesData.left = true;
                }

                if (currLine[1] != '0')
                {
                    notesData.down = true;
                }

                if (currLine[2] != '0')
                {
                    notesData.up = true;
                }

                if (currLine[3] != '0')
                {
                    notesData.right = true;
                }

                bar.Add(notesData);
            }

            // last item in the list, add to the list of lists.
            if (i == notes.Count - 1)
            {
                if (bar.Count > 0)
                {
                    data.bars.Add(bar);

                    // cleanup
                    bar = new List<Notes>();
                    break;
                }
            }
        }

        return data;
    }

    /// <summary>
    /// Check if a string is white space.
    /// </summary>
    public static bool IsNullOrWhiteSpace(string value)
    {
        // Null, "" and all-whitespace strings give true; the first non-whitespace character
        // returns false at once.
        if (value != null)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsWhiteSpace(value[i]))
                {
                    return false;
                }
            }
        }

        return true;
    }
}
