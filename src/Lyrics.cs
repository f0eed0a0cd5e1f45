/*
 * Turns lyric text into timed Syllables plus display text, where each syllable holds its start in
 * milliseconds, its end as the next start, and the text offset just after it. Plain text and tag
 * lyrics get only a placeholder syllable; LRC files are parsed line by line, each "[m:ss.f]" stamp
 * starting a syllable. After sorting by time, GetTextFromSyllables builds the text and fills
 * textpos, number and ticknext, reading the track length from AudioPlayer.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debug = System.Diagnostics.Debug;

namespace LRC {
    public class Syllable {
        public int tick;
        /// <summary>
        /// The next syllable's start; the last one ends at the track duration.
        /// </summary>
        public int ticknext;
        /// <summary>
        /// Length of Text up to and including this syllable; AudioPlayer hands it to handlers.
        /// </summary>
        public int textpos;
        public string text;
        /// <summary>
        /// Index in song, set by GetTextFromSyllables for every entry after the first.
        /// </summary>
        public int number;
        public Syllable(int Tick = 0) {
            tick = Tick;
        }
        public Syllable(int Tick, string Text, int TextPos) {
            tick = Tick;
            text = Text;
            textpos = TextPos;
        }
    }
    public class Lyrics {
        public string Text { get { return text; } }
        public List<Syllable> song = new List<Syllable>();
        string text = "";

        public Lyrics(string filename, bool fromtxt) {
            if (fromtxt) {
                if (File.Exists(filename))
                    text = File.ReadAllText(filename, MainActivity.Instance.GetEncoding());
                else text = "Create TXT file with lyrics\r\nfor open in these parts\r\n";
            } else {
                text = filename;
            }
            song.Add(new Syllable(0));
        }

        public Lyrics(string filename) {
            List<Syllable> songapp = new List<Syllable>();
            bool formatted = false;
            string[] alltext = File.ReadAllLines(filename, MainActivity.Instance.GetEncoding());
            // A stamp makes a syllable with that time, and the rest of the line is parsed
            // recursively into songapp before this syllable takes the remaining text.
            // "[0:01.5][0:10.0]la" puts 1500 "la" in song and 10000 "la" plus an int.MaxValue "la"
            // in songapp; lines with no ']' get int.MaxValue, and unparseable stamps drop the
            // line.
            void ParseLine(List<Syllable> songlist, ref string textline) {
                try {
                    int p = textline.IndexOf(']');
                    Syllable s;
                    if (p < 0) {
                        s = new Syllable(int.MaxValue);
                    } else {
                        s = new Syllable((int)(TimeSpan.ParseExact(textline.Substring(1, p - 1), new string[] { "m\\:ss\\.f", "mm\\:ss\\.f", "mm\\:ss\\.ff", "m\\:ss\\.ff", "mm\\:ss\\.fff", "mm\\:ss", "m\\:ss" }, System.Globalization.CultureInfo.InvariantCulture).Ticks / TimeSpan.TicksPerMillisecond));
                        p++;
                        textline = textline.Substring(p);
                        ParseLine(songapp, ref textline);
                    }
                    s.text = textline;
                    // Any empty text marks the file as already having line breaks, so no blank
                    // syllables are added below.
                    if (!formatted && textline == "") formatted = true;
                    songlist.Add(s);
                } catch { }
            }
            for (int i = 0; i < alltext.Length; i++) ParseLine(song, ref alltext[i]);
            song = song.OrderBy(s => s.tick).ToList();
            // Each songapp entry goes in before the first later syllable; entries at or past every
            // start, including int.MaxValue ones, are dropped.
            foreach (var s in songapp)
                for (int j = 0; j < song.Count; j++)
                    if (s.tick < song[j].tick) {
                        song.Insert(j, s);
                        break;
                    }
            if (!formatted) {
                // Adds an empty syllable 10 ms after each one so each line ends with a break; 1000
                // and 3000 become 1000, 1010, 3000, 3010.
                for (int i = 0; i < song.Count; i++) song.Insert(++i, new Syllable((int)Math.Min(song[i - 1].tick + 10L, int.MaxValue), "", 0));
            }
            var first = new Syllable(0);
            song.Insert(0, first);
            if (song.Count > 2)
                first.ticknext = song[0].tick;
            else
                first.ticknext = AudioPlayer.Instance.GetTotalPlayTimeTicks();
            GetTextFromSyllables();
        }

        /// <summary>
        /// Index 0 is skipped; empty text adds a line break, other text gets a trailing space if it
        /// lacks one. "la" then "di" give textpos 3 and 6.
        /// </summary>
        public string GetTextFromSyllables() {
            text = "";
            for (int i = 1; i < song.Count; i++) {
                var s = song[i];
                if (string.IsNullOrEmpty(s.text)) {
                    text += "\r\n";
                } else if (!s.text.EndsWith(' ')) {
                    text += s.text + " ";
                } else {
                    text += s.text;
                }

                s.textpos = text.Length;
                song[i].number = i;

                // A syllable starting at the same time as the previous one moves 10 ms later so
                // the previous gets a nonzero span.
                if (song[i - 1].tick == song[i].tick && song[i].tick != int.MaxValue) song[i].tick += 10;
                song[i - 1].ticknext = song[i].tick;
            }
            song[song.Count - 1].ticknext = AudioPlayer.Instance.GetTotalPlayTimeTicks();
            return text;
        }
    }
}
