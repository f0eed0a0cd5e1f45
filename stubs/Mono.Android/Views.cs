// Stand-in for the Android API (Mono.Android and the support libraries): views and widgets. A real
// view tree that keeps what is set on it; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Views {
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum Keycode { Back = 4, Menu = 82 }

    public class KeyEvent {
        public KeyEvent(Keycode keyCode) {
            KeyCode = keyCode;
        }
        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object {
        // The UI lock: RunOnUiThread, clicks, activity changes and changes of the tree take it.
        internal static readonly object ui = new object();
        internal Color background;
        public View(Context context) {
            Context = context;
        }
        public Context Context { get; }
        public Android.Content.Res.Resources Resources { get { return Context.Resources; } }
        public int Id { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// Always 0 in this stub, as nothing is laid out. Android gives the measured height after
        /// layout.
        /// </summary>
        public int Height { get { return 0; } }
        public int MinimumHeight { get; private set; }
        public void SetMinimumHeight(int minHeight) {
            MinimumHeight = minHeight;
        }
        public void SetBackgroundColor(Color color) {
            background = color;
        }

        public event EventHandler Click;
        public bool HasOnClickListeners { get { return Click != null; } }
        public bool PerformClick() {
            lock (ui) Click?.Invoke(this, EventArgs.Empty);
            return HasOnClickListeners;
        }

        // This view and those below it in drawing order; with visible, only what is shown.
        internal IEnumerable<View> Tree(bool visible) {
            if (visible && Visibility != ViewStates.Visible) yield break;
            yield return this;
            if (this is ViewGroup g)
                for (int i = 0; i < g.ChildCount; i++)
                    foreach (var v in g.GetChildAt(i).Tree(visible)) yield return v;
        }
    }

    public class ViewGroup : View {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public int ChildCount { get { return children.Count; } }
        public View GetChildAt(int index) {
            return children[index];
        }
        /// <summary>
        /// There is no check that the child is free of a parent. Android throws when the child
        /// already has one.
        /// </summary>
        public void AddView(View child) {
            lock (ui) children.Add(child);
            child.Parent = this;
        }
        public void RemoveView(View view) {
            lock (ui) children.Remove(view);
            view.Parent = null;
        }
        /// <summary>
        /// Children keep their Parent in this stub, whereas Android detaches them.
        /// </summary>
        public void RemoveAllViews() {
            lock (ui) children.Clear();
        }

        public class LayoutParams {
            public const int MatchParent = -1, WrapContent = -2;
            public int Width, Height;
            public LayoutParams(int width, int height) {
                Width = width;
                Height = height;
            }
        }
        public class MarginLayoutParams : LayoutParams {
            public int TopMargin, LeftMargin, RightMargin, BottomMargin;
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace Android.Widget {
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View {
        string text = "";
        internal Color textcolor;
        internal float textsize;
        public TextView(Context context) : base(context) { }
        public event EventHandler TextChanged;
        public string Text {
            get { return text; }
            set {
                lock (ui) {
                    text = value ?? "";
                    TextChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        public string Hint { get; set; }
        public void SetTextColor(Color color) {
            textcolor = color;
        }
        public void SetTextSize(ComplexUnitType unit, float size) {
            textsize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        }
    }

    public class EditText : TextView {
        public EditText(Context context) : base(context) { }
        public int SelectionStart { get; private set; }
        /// <summary>
        /// Any index is accepted in this stub. Android's EditText throws when the index lies
        /// outside the text.
        /// </summary>
        public void SetSelection(int index) {
            SelectionStart = index;
        }
    }

    public class Button : TextView {
        public Button(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; }
    }

    public class TableLayout : LinearLayout {
        public TableLayout(Context context) : base(context) {
            Orientation = Orientation.Vertical;
        }
    }

    public class TableRow : LinearLayout {
        public TableRow(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup {
        public FrameLayout(Context context) : base(context) { }
        public new class LayoutParams : MarginLayoutParams {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public class ScrollView : FrameLayout {
        public ScrollView(Context context) : base(context) { }
    }

    public class RelativeLayout : ViewGroup {
        public RelativeLayout(Context context) : base(context) { }
    }

    public class Toast {
        string text;
        public static Toast MakeText(Context context, string text, ToastLength duration) {
            return new Toast { text = text };
        }
        public void Show() {
            Console.WriteLine("Toast: " + text);
        }
    }
}

namespace Android.Support.Design.Widget {
    public class FloatingActionButton : Android.Views.View {
        public FloatingActionButton(Android.Content.Context context) : base(context) { }
    }
}
