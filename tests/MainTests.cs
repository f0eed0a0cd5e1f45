/*
 * Launches MainActivity on a generated MP3 and checks three things: the controls wait for a track,
 * playback moves the cursor through the lyrics and seeks on a tap, and the tag editor saves the
 * title while keeping the year.
 */
using System.IO;
using System.Threading;
using Android.Widget;
using Xunit;

namespace LRC.Tests {
    public class MainTests {
        [Fact]
        public void OpensAPickedTrackPlaysItAndJumpsToATappedLyric() {
            var dir = Make.Folder();
            // Three timed lyric lines: a at 0.2 s, b at 0.5 s and c at 2.0 s.
            Make.Mp3(Path.Combine(dir, "song.mp3"), 84, "[00:00.20]a\n[00:00.50]b\n[00:02.00]c\n");
            var main = Make.Launch(dir);
            var lyrics = main.FindViewById<EditText>(Resource.Id.editlyrics);
            var time = main.FindViewById<TextView>(Resource.Id.texttime);
            // With no track, Play, Tags and a tap on the lyrics do nothing.
            Make.Tap(main, Resource.Id.buttonplay);
            Make.Tap(main, Resource.Id.buttontags);
            lyrics.PerformClick();
            // Only the layout's own child is there, because Tags returned early and added no Info.
            Assert.Equal(1, main.FindViewById<RelativeLayout>(Resource.Id.layoutinfo).ChildCount);

            Make.Open(main, "song.mp3");
            Assert.Equal("a \r\nb \r\nc \r\n", lyrics.Text);
            Assert.EndsWith("DURATION: 00:00:03.0240000\r\nTRACKS: 1", main.FindViewById<TextView>(Resource.Id.textinfo).Text);
            Make.Tap(main, Resource.Id.buttonplay);
            // Each shown line is the syllable, a space and \r\n, which makes 4 characters, so c
            // starts at offset 8. A cursor at 8 means playback reached the 2.0 s line.
            Make.Until(() => lyrics.SelectionStart == 8 && time.Text.StartsWith("0:0") && time.Text.EndsWith(" / 0:03.0"));
            lyrics.SetSelection(9);
            // Offset 9 falls inside c's line (offsets 8 to 11), so the tap seeks to c and the
            // clock should read 0:02.
            lyrics.PerformClick();
            Thread.Sleep(400);
            Assert.True(lyrics.SelectionStart >= 10 && time.Text.StartsWith("0:02."), time.Text);
            // At the end the lyrics go back to the start, so playing again follows them from there.
            Thread.Sleep(1500);
            Make.Tap(main, Resource.Id.buttonplay);
            Make.Until(() => lyrics.SelectionStart < 10);
        }

        [Fact]
        public void TagsEditsAndSavesTheTrackKeepingAYearThatIsNoNumber() {
            var dir = Make.Folder();
            var mp3 = Make.Mp3(Path.Combine(dir, "song.mp3"), 30);
            using (var f = TagLib.File.Create(mp3)) {
                f.Tag.Year = 1999;
                f.Save();
            }
            var main = Make.Launch(dir);
            Make.Open(main, "song.mp3");
            var layout = main.FindViewById<RelativeLayout>(Resource.Id.layoutinfo);
            Make.Tap(main, Resource.Id.buttontags);
            // Info is added after the layout's one existing child, so it is child 1.
            var info = (Info)layout.GetChildAt(1);
            Assert.Equal("1999", ((EditText)info.view.GetChildAt(13)).Text);
            ((EditText)info.view.GetChildAt(3)).Text = "New title";
            ((EditText)info.view.GetChildAt(13)).Text = "soon";
            Make.Tap(main, Resource.Id.buttontags);
            Assert.Equal(1, layout.ChildCount);
            using (var f = TagLib.File.Create(mp3)) Assert.Equal(("New title", 1999u), (f.Tag.Title, f.Tag.Year));
            // A new Info reads the saved file again.
            Make.Tap(main, Resource.Id.buttontags);
            Assert.Equal("New title", ((EditText)((Info)layout.GetChildAt(1)).view.GetChildAt(3)).Text);
        }
    }
}
