// Stand-in for the Android API (Mono.Android and the support libraries): contexts, intents, Uri,
// OS and permission helpers, units and colours. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Util;

namespace Java.Lang {
    public class Object : IDisposable {
        public virtual void Dispose() { }
    }
}

namespace Java.IO {
    public class File {
        public File(string path) {
            AbsolutePath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        }
        public string AbsolutePath { get; }
    }
}

namespace Android {
    public static class Manifest {
        public static class Permission {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content {
    public class Context : Java.Lang.Object {
        public Res.Resources Resources { get; } = new Res.Resources();
    }

    public class Intent {
        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        internal Type component;
        public Intent(Context packageContext, Type type) {
            component = type;
        }
        public Android.Net.Uri Data { get; private set; }
        public Intent SetData(Android.Net.Uri data) {
            Data = data;
            return this;
        }
        public Intent PutExtra(string name, string value) {
            extras[name] = value;
            return this;
        }
        public string GetStringExtra(string name) {
            return extras.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Content.Res {
    public class Resources {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }
}

namespace Android.Content.PM {
    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Net {
    public class Uri {
        public string Scheme { get; private set; }
        public string Path { get; private set; }
        public class Builder {
            readonly Uri uri = new Uri();
            public Builder Scheme(string scheme) {
                uri.Scheme = scheme;
                return this;
            }
            public Builder Path(string path) {
                uri.Path = path;
                return this;
            }
            public Uri Build() {
                return uri;
            }
        }
    }
}

namespace Android.OS {
    public class Bundle { }
    public enum BuildVersionCodes { LollipopMr1 = 22, M = 23, P = 28 }
    public static class Build {
        public static class VERSION {
            /// <summary>
            /// Always P (28) in this stub, unlike Android, which reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.P; } }
        }
    }
    public static class Environment {
        // The storage folder the device is given: the console device sets it from its start.
        public static Java.IO.File ExternalStorageDirectory { get; internal set; }
    }
}

namespace Android.Util {
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
    public class DisplayMetrics {
        /// <summary>
        /// Both are fixed at 1 in this stub, so dp and sp equal pixels. Android reports the
        /// screen's densities.
        /// </summary>
        public float Density = 1, ScaledDensity = 1;
    }
    public static class TypedValue {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) {
            if (unit == ComplexUnitType.Dip) return value * metrics.Density;
            if (unit == ComplexUnitType.Sp) return value * metrics.ScaledDensity;
            return value;
        }
    }
}

namespace Android.Graphics {
    public struct Color {
        public readonly uint argb;
        public Color(uint argb) {
            this.argb = argb;
        }
        public static Color Black { get { return new Color(0xFF000000); } }
        public static Color Gray { get { return new Color(0xFF808080); } }
        public static Color White { get { return new Color(0xFFFFFFFF); } }
    }
}

namespace Android.Support.V4.App {
    public class ActivityCompat {
        internal static readonly HashSet<string> granted = new HashSet<string>();
        // The device's user allows every permission that is asked for.
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) {
            // Grants at once, with no dialog and no OnRequestPermissionsResult call. Android asks
            // the user and answers later through that callback.
            lock (granted) granted.UnionWith(permissions);
        }
    }
}

namespace Android.Support.V4.Content {
    public class ContextCompat {
        public static Permission CheckSelfPermission(Context context, string permission) {
            lock (ActivityCompat.granted) return ActivityCompat.granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}
