using System;
using System.Linq;
using Android.Hardware;

namespace BatteryStatusXamarin.Droid.Helpers
{
    public static class FlashlightHelper
    {
        private static bool _isFlashlightOn;
        public static bool IsFlashlightOn
        {
            get { return _isFlashlightOn; }
            private set { _isFlashlightOn = value; }
        }

        private static Camera _camera;

        /// <summary>
        /// Opens the camera once and keeps it held until FlashlightOff. Torch mode is preferred,
        /// with flash-on as the fallback; without either the camera is released again.
        /// </summary>
        public static void FlashlightOn()
        {
            try
            {
                if (_camera == null)
                {
                    _camera = Camera.Open();
                }

                if (_camera == null)
                {
                    return;
                }

                Camera.Parameters parameters = _camera.GetParameters();
                if (parameters == null || parameters.SupportedFlashModes == null)
                {
                    FlashlightOff();
                    return;
                }

                string flashMode = "";

                if (parameters.SupportedFlashModes.Contains(Camera.Parameters.FlashModeTorch))
                {
                    flashMode = Camera.Parameters.FlashModeTorch;
                }
                else if (parameters.SupportedFlashModes.Contains(Camera.Parameters.FlashModeOn))
                {
                    flashMode = Camera.Parameters.FlashModeOn;
                }

                if (string.IsNullOrEmpty(flashMode))
                {
                    FlashlightOff();
                    return;
                }

                // workaround for Moto X on Lollipop bug where openings e.g. Chrome previously didn't allow flashlight to be used
                parameters.FlashMode = Camera.Parameters.FlashModeOff;
                _camera.SetParameters(parameters);
                _camera.StartPreview();

                // End workaround

                parameters.FlashMode = flashMode;
                _camera.SetParameters(parameters);
                // Any exception leaves the state off and releases the opened camera.
                _isFlashlightOn = true;
            }
            catch (Exception)
            {
                _isFlashlightOn = false;
                FlashlightOff();
            }
        }

        public static void FlashlightOff()
        {
            try
            {
                if (_camera == null)
                    return;

                // Release frees the camera for other apps. Nulling the field makes the next
                // FlashlightOn reopen it.
                _camera.StopPreview();
                _camera.Release();

                _isFlashlightOn = false;
                _camera = null;
            }
            catch (Exception)
            {
                _isFlashlightOn = false;
            }
        }
    }
}
