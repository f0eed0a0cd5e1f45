using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using TagLib;

namespace LRC {
    public class Info : ScrollView {

        public LinearLayout view;
        /// <summary>
        /// Kept open from construction so Save writes through the same file object it read.
        /// </summary>
        TagLib.File tagfile;

        public Info(Context context, RelativeLayout layout, string filename) : base(context) {
            try {
                LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                SetBackgroundColor(Color.White);
                tagfile = null;
                try {
                    tagfile = TagLib.File.Create(filename);
                } catch { }

                // Without a tag, the panel shows nothing and view stays null, so Save's first
                // access throws, is swallowed and nothing is written.
                if (tagfile?.Tag == null) { layout.AddView(this); return; }
                view = new LinearLayout(context) {
                    Orientation = Orientation.Vertical,
                };
                
                // Margins are in dp and converted to pixels for the screen density; e.g. 10 dp at
                // density 2.0 is 20 px.
                view.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) {
                    TopMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Resources.DisplayMetrics),
                    LeftMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Resources.DisplayMetrics),
                    RightMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 10, Resources.DisplayMetrics),
                    BottomMargin = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 5, Resources.DisplayMetrics),
                };
                view.AddView(new TextView(context) {
                    Text = "BASIC INFO FOR FILE :\r\n" + filename + "\r\n",
                }
               );
                
                // Duration is a TimeSpan printed in its default form.
                view.AddView(
                    new TextView(context) {
                        Text = "FORMAT INFO :\r\nBitRate: " + tagfile.Properties.AudioBitrate +
                    "\r\nSampleRate: " + tagfile.Properties.AudioSampleRate +
                    "\r\nBitsPerSample: " + tagfile.Properties.BitsPerSample +
                    "\r\nAudioChannels: " + tagfile.Properties.AudioChannels +
                    "\r\n" + tagfile.Properties.Description + "\r\n" +
                    "Duration: " + tagfile.Properties.Duration + "\r\n"
                    }
                );

                view.AddView(new TextView(context) {
                    Text = "TITLE :",
                });
                // Children go 0 basic info, 1 format info, then label and field pairs, so the
                // fields sit at the odd indexes 3 to 15 that Save reads.
                view.AddView(new EditText(Context) {
                    Text = tagfile.Tag.Title,
                });
                view.AddView(new TextView(context) {
                    Text = "ARTISTS :",
                });
                // Each artist goes on its own line, and Save splits the text on line breaks to get
                // them back.
                view.AddView(new EditText(Context) {
                    Text = string.Join("\r\n", tagfile.Tag.AlbumArtists),
                });
                view.AddView(new TextView(context) {
                    Text = "ALBUM :",
                });
                view.AddView(new EditText(Context) {
                    Text = tagfile.Tag.Album,
                });
                view.AddView(new TextView(context) {
                    Text = "COMMENT :",
                });
                view.AddView(new EditText(Context) {
                    Text = tagfile.Tag.Comment,
                });
                view.AddView(new TextView(context) {
                    Text = "COPYRIGHT :",
                });
                view.AddView(new EditText(Context) {
                    Text = tagfile.Tag.Copyright,
                });
                view.AddView(new TextView(context) {
                    Text = "YEAR :",
                });
                // A Year of 0 leaves the field empty.
                var yearup = new EditText(Context);
                view.AddView(yearup);
                if (tagfile.Tag.Year > 0) yearup.Text = tagfile.Tag.Year.ToString();
                view.AddView(new TextView(context) {
                    Text = "LYRICS :",
                });
                view.AddView(new EditText(Context) {
                    Text = tagfile.Tag.Lyrics,
                });
                AddView(view);

            } catch { }
            layout.AddView(this);
        }

        public void Save() {
            try {
                tagfile.Tag.Title = ((TextView)view.GetChildAt(3)).Text;
                tagfile.Tag.AlbumArtists = ((TextView)view.GetChildAt(5)).Text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                tagfile.Tag.Album = ((TextView)view.GetChildAt(7)).Text;
                tagfile.Tag.Comment = ((TextView)view.GetChildAt(9)).Text;
                tagfile.Tag.Copyright = ((TextView)view.GetChildAt(11)).Text;
                try {
                    // An empty or non-numeric year leaves the tag's year unchanged.
                    tagfile.Tag.Year = uint.Parse(((TextView)view.GetChildAt(13)).Text);
                } catch { }
                tagfile.Tag.Lyrics = ((TextView)view.GetChildAt(15)).Text;
                // Any failure, including writing the file, is swallowed and the caller gets no
                // signal.
                tagfile.Save();
            } catch { }
        }
    }
}
