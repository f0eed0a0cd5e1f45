/*
 * Launches MainActivity on a temporary folder, opens Explorer through the open button and checks
 * its listing, its folder navigation, the pick it hands back and its answers to wrong paths.
 * Listings are compared as rows joined by "|", each row a name followed by DIR, UP or a size in
 * bytes.
 */
using System;
using System.IO;
using Android.Views;
using Android.Widget;
using Xunit;

namespace LRC.Tests {
    public class ExplorerTests {
        [Fact]
        public void ListsFoldersAndTracksAndHandsThePickBack() {
            var dir = Make.Folder();
            var sub = Path.Combine(dir, "sub");
            Directory.CreateDirectory(sub);
            Make.Mp3(Path.Combine(dir, "a.mp3"), 30);
            File.WriteAllText(Path.Combine(dir, "b.mid"), "m");
            File.WriteAllText(Path.Combine(dir, "c.mp4"), "mp4");
            File.WriteAllText(Path.Combine(dir, "d.txt"), "not listed");
            Make.Mp3(Path.Combine(sub, "e.mp3"), 10);
            var main = Make.Launch(dir);

            Make.Tap(main, Resource.Id.buttonopen);
            var explorer = (Explorer)Make.Top;
            // Folders come before files and d.txt is left out. Sizes follow the bytes written: "m"
            // gives 1 b and "mp4" gives 3 b, though neither file holds real audio.
            var list = ".. UP|sub DIR|a.mp3 4320 b|b.mid 1 b|c.mp4 3 b";
            Make.Until(() => Make.Listing(explorer) == list);
            // A folder's name lists that folder; its ".." row and the up button list the parent.
            explorer.RunOnUiThread(() => Make.Rows(explorer)[1].GetChildAt(1).PerformClick());
            Make.Until(() => Make.Listing(explorer) == ".. UP|e.mp3 1440 b");
            explorer.RunOnUiThread(() => Make.Rows(explorer)[0].PerformClick());
            Make.Until(() => Make.Listing(explorer) == list);
            Make.Tap(explorer, Resource.Id.buttonsetup);
            Make.Until(() => explorer.FindViewById<EditText>(Resource.Id.editText1).Text == Path.GetDirectoryName(dir));

            // The pick goes back with the file's Uri and its folder, where Open starts next time.
            explorer.FindViewById<EditText>(Resource.Id.editText1).Text = sub;
            Make.Tap(explorer, Resource.Id.buttondir);
            Make.Pick(main, explorer, "e.mp3");
            // MainActivity shows player.Info() in textinfo, and its first line is expected to be
            // the picked file's full path.
            Assert.StartsWith(Path.Combine(sub, "e.mp3") + "\r\n", main.FindViewById<TextView>(Resource.Id.textinfo).Text);
            Make.Tap(main, Resource.Id.buttonopen);
            // MainActivity kept the StartPath extra from the result, so Explorer opens in sub
            // again.
            Make.Until(() => Make.Listing(Make.Top) == ".. UP|e.mp3 1440 b");
        }

        [Fact]
        public void WrongPathsToastAndKeepTheListingAndBackChangesNothing() {
            var dir = Make.Folder();
            Make.Mp3(Path.Combine(dir, "a.mp3"), 30);
            var main = Make.Launch(dir);
            Make.Open(main, "a.mp3");
            var lyrics = main.FindViewById<EditText>(Resource.Id.editlyrics).Text;
            Make.Tap(main, Resource.Id.buttonopen);
            var explorer = Make.Top;
            Make.Until(() => Make.Listing(explorer) == ".. UP|a.mp3 4320 b");
            var output = new StringWriter();
            var console = Console.Out;
            // Toast.Show writes to Console.Out, so redirecting it lets the test read the toasts.
            // The old writer is put back in finally, even when an assertion fails.
            Console.SetOut(TextWriter.Synchronized(output));
            try {
                var title = explorer.FindViewById<EditText>(Resource.Id.editText1);
                title.Text = Path.Combine(dir, "nope");
                Make.Tap(explorer, Resource.Id.buttondir);
                Make.Until(() => output.ToString().Contains("Toast: Not found: " + Path.Combine(dir, "nope")));
                // An unknown folder only toasts, and the listing still shows dir.
                Assert.Equal(".. UP|a.mp3 4320 b", Make.Listing(explorer));

                title.Text = "/";
                Make.Tap(explorer, Resource.Id.buttondir);
                // This check needs a tmp folder at the root of the file system.
                Make.Until(() => Make.Listing(explorer).Contains("tmp DIR"));
                Make.Tap(explorer, Resource.Id.buttonsetup);
                // At the root there is no parent to go to, so the setup button toasts instead.
                Make.Until(() => output.ToString().Contains("Toast: It upper directory."));
            } finally {
                Console.SetOut(console);
            }
            // Back closes Explorer, and the open track stays.
            explorer.OnKeyUp(Keycode.Back, new KeyEvent(Keycode.Back));
            Assert.Same(main, Make.Top);
            Assert.Equal(lyrics, main.FindViewById<EditText>(Resource.Id.editlyrics).Text);
            Assert.Contains("a.mp3", main.FindViewById<TextView>(Resource.Id.textinfo).Text);
        }
    }
}
