// Stand-in for the Android device: a console phone. It launches an activity, prints the top
// activity's screen and takes taps, typing and keys from its input, one command a line.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Android.Runtime {
    public static class Device {
        /// <summary>
        /// Gives the device its storage folder and launches the activity as the only one running.
        /// </summary>
        public static void Start(Activity main, string storage) {
            Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(storage);
            lock (View.ui) {
                Activity.running.Clear();
                Activity.Start(main);
            }
        }

        /// <summary>
        /// Runs until the last activity finishes, the input ends or it says quit; the screen is
        /// printed again after each command once the UI has had 0.3 s to settle.
        /// </summary>
        public static void Run(Activity main, string storage, TextReader input) {
            Start(main, storage);
            Print();
            string line;
            while (Activity.running.Count > 0 && (line = input.ReadLine()) != null && line != "quit") {
                try {
                    var w = line.Split(' ', 3);
                    if (w[0] == "wait") Thread.Sleep(int.Parse(w[1]));
                    else lock (View.ui) Do(w);
                } catch (Exception e) {
                    Console.WriteLine("Error: " + e.Message);
                }
                Thread.Sleep(300);
                Print();
            }
        }

        static void Do(string[] w) {
            var top = Activity.running.Last();
            var views = top.content.Tree(true).ToList();
            View v = null;
            if (w[0] == "tap" || w[0] == "type")
                v = int.TryParse(w[1], out int n) ? views[n] : views.First(x => top.ResourceName("Id", x.Id) == w[1]);
            if (w[0] == "tap") {
                if (w.Length > 2) ((EditText)v).SetSelection(int.Parse(w[2]));
                // A touch goes to the nearest view that handles clicks.
                while (v != null && !v.HasOnClickListeners) v = v.Parent;
                v?.PerformClick();
            } else if (w[0] == "type") {
                ((TextView)v).Text = w.Length > 2 ? w[2] : "";
            } else if (w[0] == "key") {
                var k = w[1] == "back" ? Keycode.Back : w[1] == "menu" ? Keycode.Menu : throw new ArgumentException("key back or key menu");
                if (!top.OnKeyUp(k, new KeyEvent(k)) && k == Keycode.Back) top.Finish();
            } else throw new ArgumentException("tap V [POS], type V TEXT, key back|menu, wait MS or quit");
        }

        static void Print() {
            lock (View.ui) {
                if (Activity.running.Count == 0) return;
                var top = Activity.running.Last();
                Console.WriteLine("== " + top.GetType().Name);
                int n = 0;
                foreach (var v in top.content.Tree(true)) {
                    var t = v as TextView;
                    var s = t?.Text ?? "";
                    if (s == "" && t?.Hint != null) s = "(" + t.Hint + ")";
                    if (v is EditText e) s = s.Insert(Math.Min(e.SelectionStart, s.Length), "|");
                    Console.WriteLine(n++ + " " + v.GetType().Name + " " + top.ResourceName("Id", v.Id) + " " + s.Replace("\r\n", "\\n").Replace("\n", "\\n"));
                }
            }
        }
    }
}
