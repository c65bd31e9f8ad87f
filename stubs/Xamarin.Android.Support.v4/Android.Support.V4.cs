// Stand-in for the Android Support Library v4 (Xamarin.Android.Support.v4): ActivityCompat's permission callback and ContextCompat.GetDrawable.
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace Android.Support.V4.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

// Namespace that the Android part imports without using a type from it.
namespace Android.Support.V4.View { internal static class NamespacePlaceholder { } }
