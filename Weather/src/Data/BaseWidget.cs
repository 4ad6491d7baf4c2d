/*
 * Abstract base for home-screen widgets. It keeps the WidgetInfo it was built from and exposes
 * that info's style and theme. Subclasses supply the view creation.
 */
using WeatherPortableLibrary.Data;
using WeatherPortableLibrary.General;

namespace Weather.Data
{
    public abstract class BaseWidget 
    {
        WidgetInfo widgetInfo;

        public BaseWidget(WidgetInfo winfo)
        {
            widgetInfo = winfo;
        }

        public WidgetInfo GetWigetInfo()
        {
            return widgetInfo;
        }

        public abstract void CreateWidgetView();

        public WidgetStyle GetWidgetStyle()
        {
            return widgetInfo.widgetStyle;
        }

        public ThemeItem GetThemeInfo()
        {
            return widgetInfo.theme;
        }

        /// <summary>
        /// WidgetUtils.SendUpdatesToWidgets picks the provider class to notify from this style.
        /// Styles without their own case there, such as every 1x1 style and the 24-hour and
        /// hour-by-hour clocks, fall back to the generic AppWidget.
        /// </summary>
        public enum WidgetStyle
        {
            Widget_1x1_Image,Widget_1x1_Temperatuur, Widget_1x1_TempImage, Widget_1x1_ImageTemp, Widget_1x1_CityImageTemp, Widget_1x1_TempImageCity, Widget_1x1_TempImageFeels, Widget_1x1_TempFeelsImage
            ,Widget_1x1_TempUvImage, Widget_1x1_TempImageUv, Widget_1x1_TempImagewind, Widget_1x1_TempwindImage,Widget_4x1_SimpleTime,Widget_4x1_ForecastDaytime
            ,Widget_4x1_ForecastDays,Widget_2x2_Rain,Widget_4x3_ClockBig, Widget_4x3_ClockBig_24Hours, Widget_4x3_ClockBig_HourByHour, Widget_4x1_ForecastHours
        }
    }
}
