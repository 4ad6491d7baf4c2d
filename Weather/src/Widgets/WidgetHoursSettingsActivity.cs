/*
 * Widget configuration screen opened for APPWIDGET_CONFIGURE. It reuses the shared settings
 * activity and only chooses the 4x1 forecast-hours layout as the default.
 */
using Android.App;
using Android.Content.PM;

namespace Weather.Widgets
{
    [Activity(Label = "WidgetHoursSettingsActivity", ScreenOrientation = ScreenOrientation.Portrait, Name = "weather.WidgetHoursSettingsActivity")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    class WidgetHoursSettingsActivity : BaseWidgetWidgetSettingsActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        // Returning a different style here changes the starting layout for this widget type only.
        public override Data.BaseWidget.WidgetStyle GetDefaultWidgetStyle()
        {
            return Data.BaseWidget.WidgetStyle.Widget_4x1_ForecastHours;
        }
    }
}
