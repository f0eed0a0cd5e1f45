// Stand-in for the Android API (Mono.Android and the support libraries): activities. Layouts are
// inflated from Resources/layout beside the program; started activities stand in one stack.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

[assembly: InternalsVisibleTo("tests")]

namespace Android.App {
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context {
        // The running activities, the top one last.
        internal static readonly List<Activity> running = new List<Activity>();
        internal View content;
        Activity caller;
        int code;
        Result result;
        Intent resultdata;

        public Intent Intent { get; set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) {
            return false;
        }
        public void SetTheme(int resid) { }

        public void RunOnUiThread(Action action) {
            // Runs the action at once on the calling thread under the UI lock. Android instead
            // posts it to the UI thread, unless the caller already is that thread.
            lock (View.ui) action();
        }

        public void SetContentView(int layoutResID) {
            var name = ResourceName("Layout", layoutResID);
            content = Inflate(XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")));
        }
        View Inflate(XElement e) {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var name = e.Name.LocalName.Split('.').Last();
            var type = typeof(View).Assembly.GetTypes().First(t => t.Name == name && typeof(View).IsAssignableFrom(t));
            var view = (View)Activator.CreateInstance(type, this);
            var id = (string)e.Attribute(android + "id");
            if (id != null) view.Id = (int)Resource("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            if (view is TextView t) {
                t.Text = (string)e.Attribute(android + "text");
                t.Hint = (string)e.Attribute(android + "hint");
            }
            foreach (var c in e.Elements()) ((ViewGroup)view).AddView(Inflate(c));
            return view;
        }
        // The app's Resource class, as Xamarin's build generates it, holds the ids by kind.
        Type Resource(string kind) {
            return GetType().Assembly.GetTypes().First(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
        }
        internal string ResourceName(string kind, int id) {
            return Resource(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
        }

        public T FindViewById<T>(int id) where T : View {
            return (T)content.Tree(false).FirstOrDefault(v => v.Id == id);
        }

        internal static void Start(Activity activity) {
            lock (View.ui) {
                running.Add(activity);
                activity.OnCreate(null);
                activity.OnStart();
            }
        }
        /// <summary>
        /// The new activity is created and started before this call returns, whereas Android starts
        /// it later.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) {
            var activity = (Activity)Activator.CreateInstance(intent.component);
            activity.Intent = intent;
            activity.caller = this;
            activity.code = requestCode;
            Start(activity);
        }
        public void SetResult(Result resultCode, Intent data) {
            result = resultCode;
            resultdata = data;
        }
        /// <summary>
        /// The caller's OnActivityResult runs inside Finish, and a result that was never set gives
        /// Canceled. Android delivers the result later.
        /// </summary>
        public virtual void Finish() {
            lock (View.ui) {
                if (!running.Remove(this)) return;
                caller?.OnActivityResult(code, result, resultdata);
            }
        }
    }
}

namespace Android.Support.V7.App {
    public class AppCompatActivity : Android.App.Activity { }
}
