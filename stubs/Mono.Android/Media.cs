// Stand-in for the device's media player (Android.Media). It makes no sound: it reads the track's
// length and streams from the file (TagLibSharp, and NAudio.Midi for .mid) and keeps a real clock.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Midi;

namespace Android.Media {
    public enum MediaTrackType { Unknown = 0, Video = 1, Audio = 2 }

    public class MediaFormat {
        readonly string description;
        internal MediaFormat(string description) {
            this.description = description;
        }
        public override string ToString() {
            return description;
        }
    }

    public class MediaPlayer : Java.Lang.Object {
        public class TrackInfo {
            internal TrackInfo(MediaTrackType type, string description) {
                TrackType = type;
                Format = new MediaFormat(description);
            }
            public MediaTrackType TrackType { get; }
            public MediaFormat Format { get; }
        }

        string path;
        TrackInfo[] tracks;
        int duration, pos, run;
        long start;
        bool playing;
        Timer end;
        internal float left, right;
        public event EventHandler Completion;

        public void SetDataSource(string path) {
            this.path = path;
        }
        public void Prepare() {
            try {
                using (var f = TagLib.File.Create(path)) {
                    duration = (int)f.Properties.Duration.TotalMilliseconds;
                    tracks = f.Properties.Codecs.Select(c => new TrackInfo(c.MediaTypes.HasFlag(TagLib.MediaTypes.Audio) ? MediaTrackType.Audio
                        : c.MediaTypes.HasFlag(TagLib.MediaTypes.Video) ? MediaTrackType.Video : MediaTrackType.Unknown, c.Description)).ToArray();
                }
                return;
            } catch { }
            try {
                var midi = new MidiFile(path, false);
                // Each delta of ticks lasts as long as the tempo in force says (µs per quarter note).
                double us = 0, tempo = 500000;
                long last = 0;
                foreach (var e in midi.Events.SelectMany(t => t).OrderBy(e => e.AbsoluteTime)) {
                    us += (e.AbsoluteTime - last) * tempo / midi.DeltaTicksPerQuarterNote;
                    last = e.AbsoluteTime;
                    if (e is TempoEvent t) tempo = t.MicrosecondsPerQuarterNote;
                }
                duration = (int)(us / 1000);
                tracks = new[] { new TrackInfo(MediaTrackType.Audio, "MIDI format " + midi.FileFormat) };
            } catch (Exception e) {
                throw new IOException("Prepare failed: " + path, e);
            }
        }

        public int Duration { get { return duration; } }
        public bool IsPlaying { get { lock (this) return playing; } }
        public int CurrentPosition {
            get { lock (this) return playing ? (int)Math.Min(duration, pos + Environment.TickCount64 - start) : pos; }
        }

        public void Start() {
            lock (this) {
                if (playing) return;
                if (pos >= duration) pos = 0;
                playing = true;
                Run();
            }
        }
        public void Pause() {
            lock (this) {
                pos = CurrentPosition;
                playing = false;
                Run();
            }
        }
        /// <summary>
        /// Playback can start again from 0 right after Stop in this stub, whereas Android's Stop
        /// needs Prepare before Start.
        /// </summary>
        public void Stop() {
            lock (this) {
                playing = false;
                pos = 0;
                Run();
            }
        }
        public void SeekTo(int msec) {
            lock (this) {
                pos = Math.Clamp(msec, 0, duration);
                Run();
            }
        }
        /// <summary>
        /// Only stops the player. Android's Release frees the player, which can't be used after
        /// that.
        /// </summary>
        public void Release() {
            Stop();
        }
        public override void Dispose() {
            Stop();
        }

        // Restarts the clock at pos and, while playing, sets the end of the track; a timer of an
        // earlier run does nothing.
        void Run() {
            start = Environment.TickCount64;
            end?.Dispose();
            int r = ++run;
            end = playing ? new Timer(_ => Ended(r), null, duration - pos, Timeout.Infinite) : null;
        }
        void Ended(int r) {
            lock (this) {
                if (r != run) return;
                playing = false;
                pos = duration;
            }
            // Raised on a timer thread in this stub. Android raises Completion through the looper
            // of the thread that created the player.
            Completion?.Invoke(this, EventArgs.Empty);
        }

        public void SetVolume(float leftVolume, float rightVolume) {
            left = leftVolume;
            right = rightVolume;
        }
        public TrackInfo[] GetTrackInfo() {
            return tracks;
        }
        public int GetSelectedTrack(MediaTrackType trackType) {
            return Array.FindIndex(tracks, t => t.TrackType == trackType);
        }
    }
}
