// Stand-in for Google Play services Plus: PlusShare.Builder makes the share intent for the Google+ app.
using Android.Content;
using Uri = Android.Net.Uri;

namespace Android.Gms.Plus
{
    public class PlusShare : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Intent _intent = new Intent(Intent.ActionSend).SetPackage("com.google.android.apps.plus");

            public Builder(Context context) { }

            public virtual Builder SetType(string mimeType) { _intent.SetType(mimeType); return this; }
            public virtual Builder SetText(string text) { _intent.PutExtra(Intent.ExtraText, text); return this; }
            public virtual Builder SetContentUrl(Uri uri) { _intent.PutExtra("com.google.android.apps.plus.CONTENT_URL", uri?.ToString()); return this; }
            public virtual Intent Intent => _intent;
        }
    }
}
