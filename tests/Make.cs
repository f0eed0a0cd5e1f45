using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Runtime;
using Android.Widget;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LRC.Tests {
    /// <summary>
    /// Made tracks in a new folder, the app started on it, and waiting for its UI.
    /// </summary>
    static class Make {
        public static string Folder() {
            var dir = Path.Combine(Path.GetTempPath(), "lrc-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            return dir;
        }

        // MPEG-1 Layer III frames of 36 ms each (32 kbit/s, 32 kHz, mono), silent.
        public static string Mp3(string path, int frames, string lrc = null) {
            var frame = new byte[144];
            new byte[] { 0xFF, 0xFB, 0x18, 0xC4 }.CopyTo(frame, 0);
            File.WriteAllBytes(path, Enumerable.Repeat(frame, frames).SelectMany(f => f).ToArray());
            if (lrc != null) File.WriteAllText(Path.ChangeExtension(path, ".lrc"), lrc);
            return path;
        }

        public static MainActivity Launch(string dir) {
            var main = new MainActivity();
            Device.Start(main, dir);
            return main;
        }

        public static Activity Top { get { return Activity.running.Last(); } }

        public static void Until(Func<bool> done) {
            for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(50);
            Assert.True(done());
        }

        // Explorer's rows (the span between folders and files is no row).
        public static List<TableRow> Rows(Activity explorer) {
            var table = explorer.FindViewById<TableLayout>(Resource.Id.table1);
            return Enumerable.Range(0, table.ChildCount).Select(table.GetChildAt).OfType<TableRow>().ToList();
        }

        // Explorer's rows, their texts joined: ".. UP|sub DIR|a.mp3 4320 b".
        public static string Listing(Activity explorer) {
            string s = null;
            explorer.RunOnUiThread(() => s = string.Join("|", Rows(explorer)
                .Select(r => string.Join(" ", Enumerable.Range(0, r.ChildCount).Select(i => ((TextView)r.GetChildAt(i)).Text.Trim())).Trim())));
            return s;
        }

        public static void Tap(Activity a, int id) {
            a.FindViewById<Android.Views.View>(id).PerformClick();
        }

        // Opens Explorer from the main screen and picks the named file.
        public static void Open(MainActivity main, string name) {
            Tap(main, Resource.Id.buttonopen);
            Pick(main, Top, name);
        }

        // Taps the row of the named file in Explorer and waits for the main screen to open it.
        public static void Pick(MainActivity main, Activity explorer, string name) {
            Until(() => Listing(explorer).Contains(name));
            explorer.RunOnUiThread(() => Rows(explorer).First(r => ((TextView)r.GetChildAt(1)).Text == name).PerformClick());
            Until(() => Top == main && main.FindViewById<TextView>(Resource.Id.textinfo).Text.Contains(name));
        }
    }
}
