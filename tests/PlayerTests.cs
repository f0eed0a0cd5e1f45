/*
 * Tests AudioPlayer on tracks built in a fresh temporary folder: where lyrics come from, how LRC
 * stamps become timed syllables, playback events, pause and seek, and the info text. Each test
 * gets its own instance, so the dir field and the MainActivity launched on it are new for every
 * test. Short MP3s are built from silent 36 ms frames. Tick values are milliseconds, as the
 * position checks show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Midi;
using Xunit;

namespace LRC.Tests {
    public class PlayerTests {
        /// <summary>
        /// xUnit constructs the class once per test, so no test sees another test's files.
        /// </summary>
        readonly string dir = Make.Folder();

        public PlayerTests() {
            // Lyrics reads files with the encoding of the running MainActivity, as in the app.
            Make.Launch(dir);
        }

        /// <summary>
        /// Returns the start tick of each syllable, in song order.
        /// </summary>
        static int[] Ticks(AudioPlayer player) {
            return player.lyrics.song.Select(s => s.tick).ToArray();
        }

        [Fact]
        public void LyricsComeFromTagsThenLrcThenTxt() {
            // 30 frames of 36 ms each give 1080 ms of silence, with an .lrc file of the same name
            // beside it.
            var tagged = Make.Mp3(Path.Combine(dir, "t.mp3"), 30, "[00:01.00]lrc");
            using (var f = TagLib.File.Create(tagged)) {
                f.Tag.Lyrics = "from tag";
                f.Save();
            }
            // x.txt shares its base name with x.mp3 below, so only that track picks it up.
            File.WriteAllText(Path.Combine(dir, "x.txt"), "plain\r\ntext");
            // The tag lyrics win over the .lrc beside the file, and fromtag reports that.
            using (var p = new AudioPlayer(tagged)) Assert.Equal(("from tag", true), (p.lyrics.Text, p.fromtag));
            // An .lrc alone yields a leading syllable at 0, the line at 1000 and its gap 10 ms
            // later.
            using (var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "l.mp3"), 30, "[00:01.00]lrc"))) Assert.Equal(new[] { 0, 1000, 1010 }, Ticks(p));
            using (var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "x.mp3"), 30))) Assert.Equal("plain\r\ntext", p.lyrics.Text);
            // With no tag, .lrc or .txt, the text is a prompt rather than lyrics.
            using (var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "n.mp3"), 30))) Assert.StartsWith("Create TXT file", p.lyrics.Text);
        }

        [Fact]
        public void LrcLinesAreTimedAsLyricsBuildsThem() {
            // A second stamp stands before a later line; with no empty line a gap follows each line.
            using (var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "a.mp3"), 30, "[00:01.00][00:03.00]one\n[00:02.00]two\n[00:04.00]three\n"))) {
                // The [00:03.00] stamp repeats "one" before "three", and each line ends with a
                // space and CRLF.
                Assert.Equal("one \r\ntwo \r\none \r\nthree \r\n", p.lyrics.Text);
                Assert.Equal(new[] { 0, 1000, 1010, 2000, 2010, 3000, 3010, 4000, 4010 }, Ticks(p));
                // Positions step by piece length: "one " is 4 characters and "\r\n" is 2, giving
                // 0, 4, 6, 10 and so on.
                Assert.Equal(new[] { 0, 4, 6, 10, 12, 16, 18, 24, 26 }, p.lyrics.song.Select(s => s.textpos));
                // The last syllable runs to the end of the track.
                Assert.Equal(p.GetTotalPlayTimeTicks(), p.lyrics.song.Last().ticknext);
            }
            // An empty line goes after every timed line and adds no gaps, and a repeated start time
            // moves 10 ms.
            using (var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "b.mp3"), 30, "[00:01.00]a\n\n[00:01.00]b\n"))) {
                // The empty line keeps "a" and "b" on one text line.
                Assert.Equal("a b \r\n", p.lyrics.Text);
                Assert.Equal(new[] { 0, 1000, 1010, int.MaxValue }, Ticks(p));
            }
        }

        [Fact]
        public void PlayingRaisesEachSyllableInTimeThenCompletes() {
            var events = new List<int>();
            var done = new ManualResetEventSlim();
            // 42 frames give 42 × 36 = 1512 ms, which is the final position checked below.
            using var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "p.mp3"), 42, "[00:00.20]a\n[00:00.50]b\n[00:00.80]c\n"));
            p.AudioEventReceived += t => { lock (events) events.Add(t); };
            p.PlaybackCompletedToEnd += done.Set;
            p.PlayAsync();
            Assert.Equal(PlayerState.Playing, p.State);
            Assert.True(done.Wait(5000));
            lock (events) {
                // Only non-negative values are compared in order; -1 may arrive between them.
                Assert.Equal(new[] { 2, 4, 6, 8, 10, 12 }, events.Where(t => t >= 0));
                Assert.Contains(-1, events);
            }
            // Reaching the end leaves the player paused at the full length, not stopped.
            Assert.Equal(PlayerState.Paused, p.State);
            Assert.Equal(TimeSpan.FromMilliseconds(1512), p.PositionInTime);
        }

        [Fact]
        public void PauseStopsEventsAndLyricsFollowSeeksAndTextPlaces() {
            var events = new List<int>();
            using var p = new AudioPlayer(Make.Mp3(Path.Combine(dir, "s.mp3"), 42, "[00:00.20]a\n[00:00.50]b\n[00:00.80]c\n"));
            p.AudioEventReceived += t => { lock (events) events.Add(t); };
            p.PlayAsync();
            Thread.Sleep(300);
            p.PauseAsync();
            // The wait lets the pause take effect before the count and position are taken.
            Thread.Sleep(250);
            var at = p.PositionInTime;
            int count;
            lock (events) count = events.Count;
            Thread.Sleep(300);
            lock (events) Assert.Equal(count, events.Count);
            Assert.Equal(at, p.PositionInTime);

            p.SeekAsync(700);
            // At 700 ms, the current syllable ends at 800, where line "c" starts.
            Assert.Equal(8, p.SetLastMessageTick(p.PlayDeltaTime));
            Assert.Equal(800, p.LastSyllable.ticknext);
            p.SetLastMessageNum(p.FindSyllableByTextPos(5));
            // Text position 5 maps to the syllable from 210 to 500, the gap after "a".
            Assert.Equal((210, 500), (p.LastSyllable.tick, p.LastSyllable.ticknext));
            Assert.Equal(TimeSpan.FromMilliseconds(500), p.PositionInTimeForTick(p.LastSyllable.ticknext));
        }

        [Fact]
        public void InfoGivesTagsFormatAndTheLengthReadFromTheFile() {
            // The frame header is 32 kbit/s and 32 kHz, and 42 frames last 1512 ms, as the
            // expected info shows.
            var mp3 = Make.Mp3(Path.Combine(dir, "i.mp3"), 42);
            using (var f = TagLib.File.Create(mp3)) {
                f.Tag.Title = "Song";
                f.Tag.AlbumArtists = new[] { "Artist" };
                f.Save();
            }
            using (var p = new AudioPlayer(mp3))
                Assert.Equal(mp3 + "\r\nArtist\r\nSong\r\nBitRate: 32\r\nSampleRate: 32000\r\nMPEG Version 1 Audio, Layer 3\r\n"
                    + "FORMAT: MPEG Version 1 Audio, Layer 3\r\nDURATION: 00:00:01.5120000\r\nTRACKS: 1", p.Info());

            // 480 ticks at the first 500000 µs, then 480 at 1000000 µs a quarter note: 1.5 s.
            var midi = new MidiEventCollection(1, 480);
            midi.AddTrack();
            midi.AddEvent(new NoteOnEvent(0, 1, 60, 100, 960), 0);
            // The tempo change at tick 480 makes the second half twice as slow.
            midi.AddEvent(new TempoEvent(1000000, 480), 0);
            midi.AddEvent(new MetaEvent(MetaEventType.EndTrack, 0, 960), 0);
            MidiFile.Export(Path.Combine(dir, "m.mid"), midi);
            // The MIDI duration is worked out from the tempo map.
            using (var p = new AudioPlayer(Path.Combine(dir, "m.mid")))
                Assert.EndsWith("DURATION: 00:00:01.5000000\r\nTRACKS: 1", p.Info());
        }
    }
}
