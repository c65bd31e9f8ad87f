/*
 * Holds one activity in the time-left list: its type, its list position, and a localized name and
 * white icon file chosen from the type. ActivityHelper fills TimeLeft with the estimated remaining
 * time.
 */
using System;
using Shared.Resources;

namespace BatteryStatusXamarin.Model
{
    public class Activity
    {
        public Activity()
        {
        }
        /// <summary>
        /// A type the switch does not match leaves Name and Icon null. position defaults to 0.
        /// </summary>
        public Activity(ActivityType type, int position = 0)
        {
            Position = position;
            ActivityType = type;
            switch (type)
            {
                case ActivityType.Video:
                    Name = AppResources.ActivityVideo;
                    Icon = "ic_video_white.png";
                    break;
                case ActivityType.Music:
                    Name = AppResources.ActivityMusic;
                    Icon = "ic_music_white.png";
                    break;
                case ActivityType.Internet:
                    Name = AppResources.ActivityInternet;
                    Icon = "ic_internet_white.png";
                    break;
                case ActivityType.Reading:
                    Name = AppResources.ActivityReading;
                    Icon = "ic_reading_white.png";
                    break;
                case ActivityType.Games2d:
                    Name = AppResources.ActivityGames2d;
                    Icon = "ic_games2d_white.png";
                    break;
                case ActivityType.Games3d:
                    Name = AppResources.ActivityGames3d;
                    Icon = "ic_games3d_white.png";
                    break;
                case ActivityType.GPS:
                    Name = AppResources.ActivityGPS;
                    Icon = "ic_locationservices_white.png";
                    break;

            }
        }
        public string Name { get; set; }
        public string Icon { get; set; }
        public int LeftByPercent { get; set; }
        public TimeSpan TimeLeft { get; set; }
        public ActivityType ActivityType { get; set; }
        public int Position { get; set; }
    }
}
