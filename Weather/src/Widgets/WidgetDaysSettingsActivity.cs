/*
 * Widget configuration screen opened for APPWIDGET_CONFIGURE. It reuses the shared settings
 * activity and only chooses the 4x1 forecast-days layout as the default.
 */
using Android.App;
using Android.Content.PM;

namespace Weather.Widgets
{
    [Activity(Label = "WidgetDaysSettingsActivity", ScreenOrientation = ScreenOrientation.Portrait, Name = "weather.WidgetDaysSettingsActivity")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_CONFIGURE" })]
    public class WidgetDaysSettingsActivity : BaseWidgetWidgetSettingsActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        // Returning a different style here changes the starting layout for this widget type only.
        public override Data.BaseWidget.WidgetStyle GetDefaultWidgetStyle()
        {
            return Data.BaseWidget.WidgetStyle.Widget_4x1_ForecastDays;
        }
    }
}
