/*
 * Shows battery usage per activity for the shared Activity view model from App.Locator. While the
 * page is visible, the model is subscribed to battery level changes, and each appearance asks it
 * to load activities. LoadActivities builds one ActivityItemView per entry in Activities and puts
 * that list in row 1 of activitiesGrid, replacing the list from any earlier call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using BatteryStatusXamarin.Pages.Controls;


namespace BatteryStatusXamarin.Pages
{
    public partial class ActivitiesBatteryUsage : ContentPage
    {
        private static ActivitiesBatteryUsage _instance;

        public static ActivitiesBatteryUsage Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        public ActivitiesBatteryUsage()
        {
            InitializeComponent();
            _instance = this;
            BindingContext = App.Locator.Activity;
            App.Locator.Activity.ProgressBarIsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Paired with the removal in OnDisappearing, so each appear/disappear cycle adds and
            // removes one handler and handlers never pile up.
            App.Battery.OnLevelChange += App.Locator.Activity.ActivityViewModel_OnBatteryLevelChange;
            App.Locator.Activity.LoadActivities();
        }

        protected override void OnDisappearing()
        {
            App.Battery.OnLevelChange -= App.Locator.Activity.ActivityViewModel_OnBatteryLevelChange;
            base.OnDisappearing();
        }

        /// <summary>
        /// Because it is async void, callers cannot await it, and the rows reflect Activities as
        /// they are after the 100 ms delay.
        /// </summary>
        public async void LoadActivities()
        {
            await Task.Delay(100);

            var stacklayoutWithActivities = new StackLayout()
            {
                StyleId = "ActivitiesList",
            };

            for (var i = 0; i < App.Locator.Activity.Activities.Count; i++)
            {
                stacklayoutWithActivities.Children.Add(new ActivityItemView()
                {
                    BindingContext = App.Locator.Activity.Activities[i],
                });
            }

            // Remove last item set in grid
            var lastItem = activitiesGrid.Children.FirstOrDefault(x => x.StyleId == "ActivitiesList");
            // The StyleId tag is how the previous list is found; on the first call nothing matches
            // and nothing is removed.
            if (lastItem != null && activitiesGrid.Children.Contains(lastItem))
            {
                activitiesGrid.Children.Remove(lastItem);
            }

            activitiesGrid.Children.Add(stacklayoutWithActivities);
            Grid.SetRow(stacklayoutWithActivities, 1);
        }
    }
}
