/*
 * An activity that browses folders and returns a chosen media file to its caller. It opens at the
 * "StartPath" extra, and each visit redraws a table with an up row, one row per subfolder, a
 * divider and one row per matching file. Folder clicks and the two buttons all go through
 * DirButtonOnClick, which shows a wait button and rebuilds the table from the sender's Hint. File
 * clicks go through FileButtonOnClick to SetPath, which stores the file URI in the intent, sets
 * Result.Ok and finishes; subclasses can override SetPath and MakeTable.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Android.Net;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Java.Lang;
using Debug = System.Diagnostics.Debug;

namespace LRC {
    [Activity(Label = "Explorer")]
    public class Explorer : Activity {
        /// <summary>
        /// Rows of the current listing; MakeTable clears and refills it.
        /// </summary>
        protected TableLayout table;
        protected EditText title;
        /// <summary>
        /// Shown while a listing or selection is pending and hidden once the UI-thread work
        /// finishes.
        /// </summary>
        protected FloatingActionButton waitbutton;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_explorer);
            title = FindViewById<EditText>(Resource.Id.editText1);
            table = FindViewById<TableLayout>(Resource.Id.table1);

            this.SetTheme(Resource.Style.ZippyTheme);

            // DirButtonOnClick opens the sender's Hint, so typing "/sdcard/Music" makes buttondir
            // open that folder and buttonsetup open "/sdcard".
            title.TextChanged += (e, s) => {
                FindViewById<Button>(Resource.Id.buttonsetup).Hint = System.IO.Path.GetDirectoryName(title.Text);
                FindViewById<Button>(Resource.Id.buttondir).Hint = title.Text;
            };

            FindViewById<Button>(Resource.Id.buttonsetup).Click += DirButtonOnClick;
            FindViewById<Button>(Resource.Id.buttondir).Click += DirButtonOnClick;

            waitbutton = FindViewById<FloatingActionButton>(Resource.Id.floatingActionButton1);
            // Setting title also fires TextChanged, which fills buttonsetup's hint with the parent
            // folder.
            FindViewById<Button>(Resource.Id.buttondir).Hint = title.Text = Intent.GetStringExtra("StartPath");
        }
        protected override void OnStart() {
            base.OnStart();

            // Lists buttondir's hint on every start, which after any listing is the last folder
            // shown because MakeTable writes title.
            DirButtonOnClick(FindViewById<Button>(Resource.Id.buttondir), new EventArgs());
        }
        /// <summary>
        /// Back closes with no result and Menu opens the parent of the title path; returning true
        /// marks every key-up as handled.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e) {
            if (keyCode == Keycode.Back) {
                Finish();
            } else if (keyCode == Keycode.Menu) {
                DirButtonOnClick(FindViewById<Button>(Resource.Id.buttonsetup), new EventArgs());
            }
            return true;
        }

        /// <summary>
        /// Returns the path as a file-scheme URI in the same intent that carries the current
        /// folder.
        /// </summary>
        public virtual void SetPath(string path) {
            Intent.SetData(new Android.Net.Uri.Builder().Scheme("file").Path(path).Build());
            SetResult(Result.Ok, Intent);
            Finish();
        }
        public virtual void MakeTable(string path) {
            // The permission request is asynchronous; the listing below runs at once either way.
            if (Android.OS.Build.VERSION.SdkInt > Android.OS.BuildVersionCodes.LollipopMr1 && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted) {
                // Request Permission
                ActivityCompat.RequestPermissions(this, new System.String[] { Android.Manifest.Permission.ReadExternalStorage }, 0);
            }
            // A null path comes from the up row at the file system root, where Parent is null.
            if (path == null) {
                Toast.MakeText(this, "It upper directory.", ToastLength.Short).Show();
                return;
            }
            var directory = new DirectoryInfo(path);
            if (!directory.Exists) {
                Toast.MakeText(this, "Not found: " + directory.FullName, ToastLength.Short).Show();
                return;
            }
            DirectoryInfo[] dirinfo;
            // A failure here returns before the table is cleared, so the previous listing stays
            // visible.
            try {
                dirinfo = directory.GetDirectories("*");
            } catch {
                Toast.MakeText(this, "Unauthorized access to: " + directory.FullName, ToastLength.Short).Show();
                return;
            }


            table.RemoveAllViews();

            title.Text = directory.FullName;
            // The current folder goes back to the caller in the result intent together with the
            // chosen file.
            Intent.PutExtra("StartPath", directory.FullName);
            AddUpDir(directory.Parent?.FullName);
            foreach (var d in dirinfo) {
                AddDir(d.FullName, d.Name);
            }

            table.AddView(AddSpan(this));

            // Patterns are "*.mp3", "*.mid" and "*mp4"; the last has no dot, so it matches any
            // name ending in mp4.
            foreach (var item in new string[] { ".mp3", ".mid", "mp4" }.SelectMany(e => Directory.EnumerateFiles(path, "*" + e))) {
                var f = new FileInfo(item);
                AddFile(item, f.Name, f.Length.ToString());
            }

        }
        /// <summary>
        /// A full-width divider height pixels tall, grey unless setcolor is false.
        /// </summary>
        public View AddSpan(Android.Content.Context context, int height = 3, bool setcolor = true) {
            View span = new View(context);
            span.LayoutParameters = new ViewGroup.LayoutParams(
                ViewGroup.LayoutParams.MatchParent, height);
            if (setcolor) span.SetBackgroundColor(Android.Graphics.Color.Gray);
            return span;
        }


        protected float textsize = 20;
        /// <summary>
        /// Clicking the row calls MakeTable directly, without the wait button; a null dir shows the
        /// toast.
        /// </summary>
        public void AddUpDir(string dir) {
            TableRow tableRow = new TableRow(this);
            tableRow.Click += (e, s) => { MakeTable(dir); };
            table.AddView(tableRow);

            TextView textFilename = new TextView(this);
            textFilename.Text = " ";
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            textFilename.Text = "..";
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            textFilename.Text = " UP";
            // Height is 0 before layout, so the minimum height here is 30 pixels.
            tableRow.SetMinimumHeight(tableRow.Height + 30);
            tableRow.AddView(textFilename);
        }

        /// <summary>
        /// Task.Run only posts back to the UI thread, so MakeTable runs on the UI thread with the
        /// clicked view's Hint as the path.
        /// </summary>
        public async Task StartTaskUpdateDir(object sender) {
            await Task.Run(() => {
                RunOnUiThread(() => {
                    MakeTable(((TextView)sender).Hint);
                    waitbutton.Visibility = ViewStates.Gone;
                });
            });
        }

        async void DirButtonOnClick(object sender, EventArgs e) {
            waitbutton.Visibility = ViewStates.Visible;

            await StartTaskUpdateDir(sender);
        }


        /// <summary>
        /// The name cell carries the full path in Hint for the shared handler; only that cell is
        /// clickable, not the row.
        /// </summary>
        public void AddDir(string dir, string dirname) {
            TableRow tableRow = new TableRow(this);
            table.AddView(tableRow);

            TextView textFilename = new TextView(this);
            textFilename.Text = " ";
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            textFilename.Text = dirname;
            textFilename.Hint = dir;
            textFilename.Click += DirButtonOnClick;
            textFilename.SetTextColor(Color.Black);
            textFilename.SetTextSize(Android.Util.ComplexUnitType.Sp, textsize);
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            textFilename.Text = " DIR ";
            textFilename.SetTextColor(Color.Black);
            textFilename.SetTextSize(Android.Util.ComplexUnitType.Sp, textsize);
            tableRow.AddView(textFilename);
        }
        /// <summary>
        /// Here sender is the file path string, not a view.
        /// </summary>
        public async Task StartTaskUpdateFile(object sender) {
            await Task.Run(() => {
                RunOnUiThread(() => {
                    SetPath((string)sender);
                    waitbutton.Visibility = ViewStates.Gone;
                }
                );
            });
        }

        async void FileButtonOnClick(object sender, EventArgs e) {
            waitbutton.Visibility = ViewStates.Visible;
            await StartTaskUpdateFile(sender);
        }

        public void AddFile(string file, string filename, string size) {
            TableRow tableRow = new TableRow(this);
            // The whole row is clickable and passes the path string as sender.
            tableRow.Click += (e, s) => { FileButtonOnClick(file, new EventArgs()); };
            table.AddView(tableRow);

            TextView textFilename = new TextView(this);
            textFilename.Text = " ";
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            textFilename.Text = filename;
            textFilename.SetTextColor(Color.Black);
            textFilename.SetTextSize(Android.Util.ComplexUnitType.Sp, textsize);
            tableRow.AddView(textFilename);
            textFilename = new TextView(this);
            // Size in bytes from FileInfo.Length.
            textFilename.Text = size + " b ";
            textFilename.SetTextColor(Color.Black);
            textFilename.SetTextSize(Android.Util.ComplexUnitType.Sp, textsize);
            tableRow.AddView(textFilename);
        }
    }

}
