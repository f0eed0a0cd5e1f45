/*
 * Wraps an Android MediaPlayer for one audio file and keeps a cursor into the syllable list of its
 * lyrics, so callers can highlight text as playback advances. The constructor prepares the player,
 * then loads lyrics from the embedded tag, else a sibling .lrc file, else a sibling .txt file.
 * While playing, a background loop started by PlayAsync polls the position every 100 ms and raises
 * AudioEventReceived with the text position of each newly reached syllable, or -1 otherwise. After
 * a seek, callers realign the cursor through SetLastMessageTick or SetLastMessageNum. Instance is
 * assigned before lyrics load because Lyrics reads the track length through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Media;
using Exception = System.Exception;
using Cpath = System.IO.Path;
using TagLib;


namespace LRC {
    public class AudioPlayer : IDisposable {
        /// <summary>
        /// Set by the constructor to the most recently created player; Lyrics reads the duration
        /// through it while parsing.
        /// </summary>
        public static AudioPlayer Instance;
        MediaPlayer player;
        public Lyrics lyrics;

        /// <summary>
        /// Index into lyrics.song of the current syllable; the playback loop moves it forward by
        /// one per poll and the SetLastMessage methods reset it.
        /// </summary>
        public int SylPosition;

        System.Action completeAction;

        public int startrepeat;

        /// <summary>
        /// The loop compares this syllable's ticknext with the play position to decide when to
        /// advance.
        /// </summary>
        public Syllable LastSyllable { get; private set; }

        public int GetTotalTicks {
            get {
                return player.Duration;
            }
        }

        public int PlayDeltaTime {
            get {
                return player.CurrentPosition;
            }
        }
        public string file { get; private set; }

        public AudioPlayer(string filename) {
            fromtag = false;
            player = new MediaPlayer();
            Instance = this;
            file = filename;
            player.SetDataSource(file);
            // Prepare is synchronous, so Duration is already valid when the Lyrics constructors
            // read it below.
            player.Prepare();
            player.Completion += Completed;
            // Failures while reading tags or lyrics are swallowed; the player stays prepared
            // either way.
            try {
                TagLib.File tagfile = null;
                try {
                     tagfile = TagLib.File.Create(filename);
                     // Text that Info() later extends with format and duration; stays null if
                     // TagLib cannot open the file.
                     infotag = filename + "\r\n" + tagfile.Tag.FirstAlbumArtist + "\r\n" + tagfile.Tag.Title + "\r\nBitRate: " + tagfile.Properties.AudioBitrate + "\r\nSampleRate: " + tagfile.Properties.AudioSampleRate + "\r\n" + tagfile.Properties.Description + "\r\n";
                } catch { }

                // Embedded lyrics take precedence over side files and are kept as plain, untimed
                // text with one placeholder syllable.
                if (tagfile?.Tag?.Lyrics != null) {
                    lyrics = new Lyrics(tagfile.Tag.Lyrics, false);
                    fromtag = true;
                } else {
                    // For "/music/a.mp3" this gives "/music/a", so "/music/a.lrc" is tried before
                    // "/music/a.txt".
                    var lp = Cpath.Combine(Cpath.GetDirectoryName(filename) + Cpath.DirectorySeparatorChar, Cpath.GetFileNameWithoutExtension(filename));
                    if (System.IO.File.Exists(lp + ".lrc")) {
                        lyrics = new Lyrics(lp + ".lrc");
                    } else {
                        lyrics = new Lyrics(lp + ".txt", true);
                    }
                }
            } catch { }
            // Every Lyrics constructor puts a syllable at index 0, so the cursor starts on the
            // leading zero-time syllable.
            LastSyllable = lyrics.song[0];
        }
        void Completed(object sender, EventArgs e) {
            completeAction();
        }

        public void PlayAsync() {
            if (!player.IsPlaying) {
                player.Start();
                // The loop ends by itself once IsPlaying turns false, so a pause stops it and the
                // next PlayAsync starts a new one.
                SendAudioEvent();
            }
        }
        public void StartBack() {
        }
        public void PauseAsync() {
            if (player.IsPlaying)
                player.Pause();
        }

        public void Stop() {
            player.Stop();
        }
        public void SeekAsync(int ticks) {
            player.SeekTo(ticks);
        }

        async void SendAudioEvent() {
            await Task.Run(() => {
                do {
                    try {
                        // Advances at most one syllable per poll; e.g. with LastSyllable.ticknext
                        // 5000 and position 5100, SylPosition goes from 3 to 4 and handlers get
                        // syllable 4's textpos.
                        if (lyrics.song.Count > SylPosition + 1 && LastSyllable.ticknext < player.CurrentPosition) {
                            LastSyllable = lyrics.song[++SylPosition];
                            audioevent(LastSyllable.textpos);
                        } else
                            audioevent(-1);
                        Thread.Sleep(100);
                    } catch { }
                } while (player?.IsPlaying == true);
            });
        }
        AudioEventAction audioevent;
        /// <summary>
        /// Handlers are invoked from a thread-pool thread, so any view work in them has to be
        /// posted to the UI thread.
        /// </summary>
        public event AudioEventAction AudioEventReceived { add { audioevent += value; } remove { audioevent -= value; } }
        public event Action PlaybackCompletedToEnd { add { completeAction += value; } remove { completeAction -= value; } }



        /// <summary>
        /// Any state other than playing, including stopped or just prepared, reports Paused.
        /// </summary>
        public PlayerState State {
            get {
                return player.IsPlaying ? PlayerState.Playing : PlayerState.Paused;
            }
        }

        /// <summary>
        /// Picks the first syllable whose end is past tick, i.e. the one playing at that moment;
        /// e.g. syllables ending at 4000 and 4500 with tick 4200 select the second. If none ends
        /// later, falls back to index 0.
        /// </summary>
        public int SetLastMessageTick(int tick) {
            SylPosition = 0;
            foreach (var s in lyrics.song) {
                if (s.ticknext > tick) {
                    SylPosition = s.number;
                    return (LastSyllable = s).textpos;
                }
            }
            SylPosition = 0;
            return (LastSyllable = lyrics.song[SylPosition]).textpos;
        }
        /// <summary>
        /// A positive in-range number sets the cursor to n but LastSyllable to n-1, so the loop
        /// steps onto n once n-1 ends; an out-of-range number leaves the cursor at 0 and
        /// LastSyllable unchanged.
        /// </summary>
        public void SetLastMessageNum(int number) {
            SylPosition = 0;
            if (number > 0) {
                if (number < lyrics.song.Count) {
                    SylPosition = number;
                    LastSyllable = lyrics.song[SylPosition - 1];
                }
            } else {
                if (lyrics.song.Count < 1) lyrics.song.Add(new Syllable(0));
                LastSyllable = lyrics.song[0];
            }
        }



        /// <summary>
        /// Maps a character offset to a syllable number; returns Count when the offset is past
        /// every syllable.
        /// </summary>
        public int FindSyllableByTextPos(int textpos) {
            foreach (var s in lyrics.song)
                if (s.textpos >= textpos)
                    return s.number;
            return lyrics.song.Count;
        }

        /// <summary>
        /// Ticks here are milliseconds; one millisecond is 10,000 TimeSpan ticks.
        /// </summary>
        public TimeSpan PositionInTimeForTick(int tick) {
            return new TimeSpan(tick * TimeSpan.TicksPerMillisecond);
        }

        public int GetDeltaTime() {
            // Percent of the current syllable still to play: tick 1000, ticknext 2000 and position
            // 1500 give 50.
            return (int)((float)(LastSyllable.ticknext - PlayDeltaTime) / (LastSyllable.ticknext - LastSyllable.tick) * 100);
        }

        /// <summary>
        /// With the default format, 185,300 ms prints as "3:05.3".
        /// </summary>
        public string GetTotalPlayTimeMilliseconds(string format = "m\\:ss\\.f") {
            return new TimeSpan(player.Duration * TimeSpan.TicksPerMillisecond).ToString(format);
        }
        public int GetTotalPlayTimeTicks() {
            return player.Duration;
        }
        public TimeSpan PositionInTime {
            get {
                return new TimeSpan(player.CurrentPosition * TimeSpan.TicksPerMillisecond);
            }
        }

        public void SetVolume(byte volume) {
            // Maps 0..100 to 0.0..1.0 for both channels.
            float v = volume / 100.0f;
            player.SetVolume(v, v);
        }


        /// <summary>
        /// Nulling player makes a second call do nothing and ends the playback loop, whose
        /// condition reads player?.IsPlaying.
        /// </summary>
        public void Dispose() {
            if (player != null) {
                player.Stop();
                Thread.Sleep(100);
                player?.Release();
                Thread.Sleep(30);
                player?.Dispose();
                player = null;
            }
            if (lyrics != null) {
                lyrics.song = null;
                lyrics = null;
            }

        }
        string infotag;
        public bool fromtag;
        public string Info() {
            // The extension without its dot, e.g. "mp3", is the fallback format.
            var f = Cpath.GetExtension(file).Remove(0, 1);
            try {
                // Uses the selected audio track's MediaFormat when the platform reports one; any
                // failure keeps the extension.
                var fc = player.GetTrackInfo()[player.GetSelectedTrack(MediaTrackType.Audio)].Format;
                if(fc!=null)f=fc.ToString();
            } catch { }
            return infotag + "FORMAT: " + f + "\r\nDURATION: " + TimeSpan.FromMilliseconds(player.Duration) + "\r\nTRACKS: " + player.GetTrackInfo().Length;
        }
    }
}
