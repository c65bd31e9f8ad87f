/*
 * Plays a video from the app's assets on a loop inside a TextureView for the VideoView element.
 * OnElementChanged creates the view and records the element's FileSource. The MediaPlayer is
 * created only when the texture's surface becomes available and is released when the surface is
 * destroyed, so playback follows the surface's lifetime.
 */
using Android.Content;
using Android.Media;
using Android.Net;
using Android.Views;
using BatteryStatusXamarin;
using BatteryStatusXamarin.CustomControls;
using BatteryStatusXamarin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(VideoView), typeof(VideoViewRenderer))]

namespace BatteryStatusXamarin.Droid.Renderers
{
    public class VideoViewRenderer : ViewRenderer<VideoView, TextureView>, TextureView.ISurfaceTextureListener
    {
        MediaPlayer mMediaPlayer;
        TextureView mPreview;
        string fileName = "";

        protected override void OnElementChanged(ElementChangedEventArgs<VideoView> e)
        {
            base.OnElementChanged(e);

            mPreview = new TextureView(Context);
            mPreview.SurfaceTextureListener = this;
            mPreview.Id = 1234567;

            SetNativeControl(mPreview);
            // fileName is used later as a path inside the APK assets, passed to Assets.OpenFd.
            fileName = e.NewElement?.FileSource;
        }

        public void OnSurfaceTextureAvailable(Android.Graphics.SurfaceTexture surface, int width, int height)
        {
            try
            {
                // A new player is created every time a surface becomes available. It takes only
                // the asset's byte range from the file descriptor.
                mMediaPlayer = new MediaPlayer();
                var afd = Context.Assets.OpenFd(fileName);

                mMediaPlayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                afd.Close();
                mMediaPlayer.SetSurface(new Surface(surface));
                mMediaPlayer.Looping = true;
                // Looping is set before preparing. The Prepared handler starts playback once
                // asynchronous preparation finishes.
                mMediaPlayer.PrepareAsync();
                mMediaPlayer.Prepared += (sender, args) =>
                {
                    mMediaPlayer.Start();
                };
            }
            catch
            {
                // On any failure the partly built player is released and cleared, so
                // OnSurfaceTextureDestroyed skips it and no video is shown.
                mMediaPlayer?.Release();
                mMediaPlayer = null;
            }

        }

        public bool OnSurfaceTextureDestroyed(Android.Graphics.SurfaceTexture surface)
        {
            if (mMediaPlayer != null)
            {
                mMediaPlayer.Stop();
                mMediaPlayer.Release();
                mMediaPlayer = null;
            }

            // Returning true tells TextureView that the surface texture may be released, because
            // the player has already been stopped and released.
            return true;
        }

        /// <summary>
        /// Size changes are ignored, and the player keeps drawing to the same surface.
        /// </summary>
        public void OnSurfaceTextureSizeChanged(Android.Graphics.SurfaceTexture surface, int width, int height)
        {

        }

        public void OnSurfaceTextureUpdated(Android.Graphics.SurfaceTexture surface)
        {
        }
    }
}
