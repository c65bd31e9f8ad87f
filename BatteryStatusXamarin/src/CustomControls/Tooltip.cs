/*
 * A tooltip view that inserts itself into a host Grid and starts hidden. Open fades it in and
 * Close fades it out and removes it. The host is either the view passed in or the content Grid of
 * App.Locator.NavigationBar.PageSelection. Adding to and removing from that grid are queued with
 * Device.BeginInvokeOnMainThread, so they run after the calling code, not inside it. The expected
 * order is construct, then Open, then Close. Close skips everything once Opacity is below 0.2, so
 * repeated Close calls after a fade are no-ops.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BatteryStatusXamarin.CustomControls
{
    public class Tooltip : View
    {
        #region FIELDS

        public GridEx ParentElement;
        public string Text;
        public double VerticalPosition;
        public double HorizontalPosition;

        View _view;

        public bool Done;

        #endregion FIELDS

        #region Interface

        /// <summary>
        /// ver and hor default to 0.0 and 0.5 and are only stored here. Any exception thrown during
        /// setup is caught and discarded, and the tooltip is still hidden afterwards.
        /// </summary>
        public Tooltip(GridEx element, string text, int rowSpan, int colSpan, double ver = 0.0, double hor = 0.5, View view = null)
        {
            try
            {
                this.ParentElement = element;
                this.Text = text;
                this.VerticalPosition = ver;
                this.HorizontalPosition = hor;

                // The host must be a Grid, since it is cast to Grid both here and in Close.
                if (view != null)
                    _view = view;
                else
                    _view = (Grid)App.Locator.NavigationBar.PageSelection.Content;

                // The add is queued to the main thread, so the tooltip may not be in Children yet
                // when the row and column spans below are set.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ((Grid)_view).Children.Add(this);
                });
               
                Grid.SetRowSpan(this, rowSpan);
                Grid.SetColumnSpan(this, colSpan);
            }
            catch (Exception ex)
            {
            }

            // The tooltip begins invisible, and its Opacity is left at its default until Open
            // runs.
            this.IsVisible = false;
        }


        /// <summary>
        /// Opacity is reset to 0 before IsVisible is set, so the tooltip appears from transparent
        /// and reaches full opacity over 250 ms.
        /// </summary>
        public async void Open()
        {
            Opacity = 0.0;
            IsVisible = true;
            await this.FadeTo(1.0, 250, Easing.CubicOut);
        }


        public async Task Close(uint ms = 250)
        {
            try
            {
                // A tooltip that has already faded out has Opacity 0, so a second Close returns
                // here without touching the grid.
                if (Opacity < 0.2)
                    return;

                // Passing ms = 0 skips the fade and hides the tooltip at once, but then Opacity is
                // unchanged and the early-return check above will not stop a later call.
                if (ms > 0)
                {
                    await this.FadeTo(0.0, ms, Easing.CubicOut);
                }

                IsVisible = false;

                // Removal is queued to the main thread. If _view was already cleared by an earlier
                // Close, it falls back to the page content Grid, and Contains guards against
                // removing a view that is not there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Grid.IGridList<View> viewCol = null;

                    if (_view != null)
                        viewCol = ((Grid)_view).Children;
                    else
                        viewCol = ((Grid)App.Locator.NavigationBar.PageSelection.Content).Children;

                    if (viewCol.Contains(this))
                    {
                        viewCol.Remove(this);
                    }
                    _view = null;
                });
            }
            catch (Exception ex)
            {
            }
        }

        #endregion Interface
    }
}
