using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;

namespace LRC {
    /// <summary>
    /// The launcher: opens a track through Explorer, plays it with its lyrics, shows its info and
    /// its tags. Instance is the running one, whose encoding Lyrics reads files with.
    /// </summary>
    [Activity(Label = "LRC", MainLauncher = true)]
    public class MainActivity : AppCompatActivity {
        public static MainActivity Instance;
        AudioPlayer player;
        Info info;
        EditText lyricsview;
        TextView time;
        string path;

        public Encoding GetEncoding() {
            return Encoding.UTF8;
        }

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            Instance = this;
            SetContentView(Resource.Layout.activity_main);
            lyricsview = FindViewById<EditText>(Resource.Id.editlyrics);
            time = FindViewById<TextView>(Resource.Id.texttime);
            // Explorer opens at the storage folder first, then where it was left.
            path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            FindViewById<Button>(Resource.Id.buttonopen).Click += (s, e) => {
                StartActivityForResult(new Intent(this, typeof(Explorer)).PutExtra("StartPath", path), 0);
            };
            FindViewById<Button>(Resource.Id.buttonplay).Click += (s, e) => {
                if (player?.State == PlayerState.Playing) player.PauseAsync();
                else player?.PlayAsync();
            };
            // Tags opens the tag editor over the lyrics; tapped again, it saves and closes it.
            FindViewById<Button>(Resource.Id.buttontags).Click += (s, e) => {
                if (player == null) return;
                var layout = FindViewById<RelativeLayout>(Resource.Id.layoutinfo);
                if (info == null) {
                    info = new Info(this, layout, player.file);
                } else {
                    info.Save();
                    layout.RemoveView(info);
                    info = null;
                }
            };
            // A tap on the lyrics plays from the syllable at the cursor.
            lyricsview.Click += (s, e) => {
                if (player == null) return;
                player.SetLastMessageNum(player.FindSyllableByTextPos(lyricsview.SelectionStart));
                player.SeekAsync(player.LastSyllable.ticknext);
            };
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode != Result.Ok) return;
            path = data.GetStringExtra("StartPath");
            player?.Dispose();
            player = new AudioPlayer(data.Data.Path);
            // Events come on the player's worker thread.
            player.AudioEventReceived += textpos => RunOnUiThread(() => {
                if (textpos >= 0) lyricsview.SetSelection(textpos);
                time.Text = player.PositionInTime.ToString("m\\:ss\\.f") + " / " + player.GetTotalPlayTimeMilliseconds();
            });
            player.PlaybackCompletedToEnd += () => player.SetLastMessageTick(0);
            lyricsview.Text = player.lyrics.Text;
            FindViewById<TextView>(Resource.Id.textinfo).Text = player.Info();
        }
    }
}
