/*
 * Shows one picker list for a widget setting and hands the choice back to the calling activity as
 * an activity result. OnCreate reads the mode once into select_type, builds the matching layout
 * manager and adapter, and wires every adapter's ItemClick to the same handler. That handler
 * branches on select_type again, so the list built in OnCreate and the lookup in the handler must
 * stay in the same order. A tap returns Ok with a mode-specific extra, except on a locked theme,
 * which keeps the screen open; back and home return Canceled. The current theme's colors are
 * applied after the list is set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

using Weather;
using Weather.General;
using Weather.Adapter;
using Weather.Data;

using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Newtonsoft.Json;
using Bumptech.Glide;


using WeatherPortableLibrary.Data;

using static Weather.General.PreferenceUtils;

namespace Weather
{
    [Activity(Label = "WidgetSelectActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class WidgetSelectActivity : AppCompatActivity
    {
        /// <summary>
        /// The SELECTTYPE extra chooses which list is shown. Unknown values fall through to the
        /// map-style list.
        /// </summary>
        public enum SELECT_TYPE
        {
            SELECT_STYLE = 1,
            SELECT_THEME = 2,
            SELECT_BKSTYLE = 3,
            SELECT_STYLE_BIG = 4,
            SELECT_UPDATE_MIN = 5
        }
        /// <summary>
        /// These constants are the extra keys for both the incoming mode and the returned results,
        /// so changing a value changes what the other side reads.
        /// </summary>
        public const string widgetstyle = "WIDGETSTYLE";
        public const string widgettheme = "WIDGETTHEME";
        public const string selecttype = "SELECTTYPE";
        public const string bkstyle = "BKSTYLE";
        public const string updateminutes = "UPDATEFREQ";

        /// <summary>
        /// Filled only in the two style modes and null otherwise; the handler reads it only in
        /// those same modes.
        /// </summary>
        List<BaseWidget.WidgetStyle> styleslist;
        LinearLayout root;
        /// <summary>
        /// Only one of these three adapters is created for a given mode; the other two stay null.
        /// </summary>
        WidgetPreviewAdapter widgetadapter;
        ThemePrefAdapter themeadapter;
        MapStyleAdapter adapter;
        /// <summary>
        /// Holds the raw int from the intent rather than the enum, so every check compares it with
        /// an enum value cast to int.
        /// </summary>
        int select_type;
        /// <summary>
        /// Ids are minutes: 10, 15, 30, 60 and 120. The chosen id is returned as UPDATEFREQ.
        /// </summary>
        List<BaseItem> minuteslist = new List<BaseItem>();
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The layout has to be set before any FindViewById call below, or those lookups find
            // nothing.
            base.OnCreate(savedInstanceState);


            SetContentView(Resource.Layout.layoutwidgetlocation2);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.maintoolbar);
            // The toolbar must be installed as the action bar before SupportActionBar is used,
            // including the Title assignments in each branch.
            SetSupportActionBar(toolbar);
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // root is kept for SetTheme's gradient and as the snackbar anchor in the handler.
            root = FindViewById<LinearLayout>(Resource.Id.root);

            // A missing SELECTTYPE extra defaults to the small widget styles.
            select_type = this.Intent.GetIntExtra(selecttype, (int)SELECT_TYPE.SELECT_STYLE);
          
            var recycler = FindViewById<RecyclerView>(Resource.Id.recyclerview);

            // Small styles use a two-column grid and the big clock styles a single column. The
            // click index maps straight into styleslist, so the order added is the order returned.
            if (select_type == (int)SELECT_TYPE.SELECT_STYLE || select_type == (int)SELECT_TYPE.SELECT_STYLE_BIG)
            {
                
                styleslist = new List<BaseWidget.WidgetStyle>();
                if(select_type == (int)SELECT_TYPE.SELECT_STYLE)
                {
                    var gridLayoutManager = new GridLayoutManager(this, 2);
                    recycler.SetLayoutManager(gridLayoutManager);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_Image);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_ImageTemp);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempImage);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_Temperatuur);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_CityImageTemp);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempImageCity);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempFeelsImage);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempImageFeels);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempImagewind);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_1x1_TempwindImage);
                }
                else
                {
                    // The big clock previews get one vertical column, in contrast to the
                    // two-column grid of small styles.
                    var lineralayoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
                    recycler.SetLayoutManager(lineralayoutManager);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_4x3_ClockBig);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_4x3_ClockBig_24Hours);
                    styleslist.Add(BaseWidget.WidgetStyle.Widget_4x3_ClockBig_HourByHour);
                  
                }

                SupportActionBar.Title = GetString(Resource.String.widget_style);
                // Glide is bound to the application context, so image loads follow the
                // application's lifetime rather than this activity's.
                widgetadapter = new WidgetPreviewAdapter(Glide.With(this.ApplicationContext), this, styleslist);
                widgetadapter.ItemClick += Adapter_ItemClick;

                recycler.SetAdapter(widgetadapter);
            }
            else if (select_type == (int)SELECT_TYPE.SELECT_THEME)
            {
                SupportActionBar.Title = GetString(Resource.String.themes);
                var gridLayoutManager = new GridLayoutManager(this, 2);
                recycler.SetLayoutManager(gridLayoutManager);
                var temes = SingletonBase<ThemeUtils>.Instance.GetAvailableThemes();
                themeadapter = new ThemePrefAdapter(this, temes, true, true);
                // Theme taps go to the shared handler, which blocks disabled themes there instead
                // of in the adapter.
                themeadapter.ItemClick += Adapter_ItemClick;
                recycler.SetAdapter(themeadapter);
            }
            else if (select_type == (int)SELECT_TYPE.SELECT_UPDATE_MIN)
            {
                SupportActionBar.Title = GetString(Resource.String.minuten);
                var layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
                recycler.SetLayoutManager(layoutManager);
                
                // Each item's Id is the WidgetUpdateTime value cast to int, and that Id is what
                // the handler returns.
                minuteslist.Add( new BaseItem((int)WidgetUtils.WidgetUpdateTime.MINUTES_10, GetString(Resource.String.tenminutes)));
                minuteslist.Add(new BaseItem((int)WidgetUtils.WidgetUpdateTime.MINUTES_15, GetString(Resource.String.fifteenminutes)));
                minuteslist.Add(new BaseItem((int)WidgetUtils.WidgetUpdateTime.MINUTES_30, GetString(Resource.String.thirtyminutes)));
                minuteslist.Add( new BaseItem((int)WidgetUtils.WidgetUpdateTime.MINUTES_60, GetString(Resource.String.onehour)));
                minuteslist.Add(new BaseItem((int)WidgetUtils.WidgetUpdateTime.MINUTES_120, GetString(Resource.String.twohour)));
               
                var baseadapter = new WidgetSettingsAdapter(this,  minuteslist);
                baseadapter.ItemClick += Adapter_ItemClick;
                recycler.SetAdapter(baseadapter);

                // The divider decoration is added only in this mode; the grids and the other lists
                // have none.
                var divider = new DividerItemDecoration(this, DividerItemDecoration.Vertical);
                divider.SetDrawable(GetDrawable(Resource.Drawable.expvarheightdivider));
                recycler.AddItemDecoration(divider);
            }
            else
            {
                SupportActionBar.Title = GetString(Resource.String.kaart_style);
                var layoutManager = new LinearLayoutManager(this, LinearLayoutManager.Vertical, false);
                recycler.SetLayoutManager(layoutManager);
                // The order must match Adapter_ItemClick, where position 0 is DEFAULT and 1 is
                // SATTELITE.
                List<MapGIFBackgroundStyle> styles = new List<MapGIFBackgroundStyle>();
                styles.Add(MapGIFBackgroundStyle.DEFAULT);
                styles.Add(MapGIFBackgroundStyle.SATTELITE);
              
                // The styles list is passed straight to the adapter, so position 0 maps to DEFAULT
                // and 1 to SATTELITE.
                adapter = new MapStyleAdapter(Glide.With(this.ApplicationContext), this, styles, true, false);
                adapter.ItemClick += Adapter_ItemClick;
                recycler.SetAdapter(adapter);
            }

            // Runs last, after root has been looked up, because SetTheme paints root's background.
            SetTheme();
        }

        void SetTheme()
        {

            // With no current theme, the appbar and root keep the colors from the layout.
            var theme = SingletonBase<PreferenceUtils>.Instance.CurrentTheme();
            if (theme != null)
            {
                var appbar = FindViewById<AppBarLayout>(Resource.Id.appbar);
                // The appbar gets the solid start color, which matches the top edge of the root
                // gradient below.
                appbar.SetBackgroundColor(new Color(theme.startColor));

                // The gradient runs from startColor at the top to endColor at the bottom, both
                // used as packed color ints.
                GradientDrawable drawable = new GradientDrawable(
                         GradientDrawable.Orientation.TopBottom,
                         new int[] { theme.startColor, theme.endColor });

                drawable.SetGradientType(GradientType.LinearGradient);
                drawable.SetShape(ShapeType.Rectangle);
                root.Background = drawable;
            }

        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home goes through OnBackPressed so the up arrow also returns Canceled, just like the
            // back key.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnBackPressed();
            }

            // The base call still runs after home is handled, and its return value is passed on
            // unchanged.
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Sets Canceled so the caller does not apply a selection.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            SetResult(Result.Canceled);
            this.Finish();
        }

       
        /// <summary>
        /// Result extras depend on select_type: the style as int, the theme as JSON, the minutes as
        /// int, or the map style as int.
        /// </summary>
        void Adapter_ItemClick(object sender, int e)
        {
            
            // Starts empty; if no branch adds an extra, Ok is still returned with this bare
            // intent.
            Intent intent = new Intent();
            if (select_type == (int)SELECT_TYPE.SELECT_STYLE || select_type == (int)SELECT_TYPE.SELECT_STYLE_BIG)
            {
                // e is a position in the adapter built from styleslist, so ElementAt returns the
                // style that was shown there; an index beyond the list would throw.
                BaseWidget.WidgetStyle type = styleslist.ElementAt(e);
                intent.PutExtra(widgetstyle, (int)type);
            }
            else if (select_type == (int)SELECT_TYPE.SELECT_THEME)
            {
                // Indexes a fresh GetAvailableThemes list, which assumes it matches the order the
                // adapter was built with.
                var theme = SingletonBase<ThemeUtils>.Instance.GetAvailableThemes().ElementAt(e);

                // Locked themes show the purchase text and keep the activity open without a
                // result.
                if (theme.enabled == false)
                {
                    SingletonBase<Utils>.Instance.ShowSnackbarText(root, GetString(Resource.String.buybuy));
                    return;
                }
                // If serialization throws, output stays empty and the result carries an empty
                // WIDGETTHEME string rather than no extra.
                var output = "";
                try
                {
                    output = Newtonsoft.Json.JsonConvert.SerializeObject(theme);
                }
                catch (Exception)
                {

                }
                intent.PutExtra(widgettheme, output);
            }
            else if (select_type == (int)SELECT_TYPE.SELECT_UPDATE_MIN)
            {

                // The list is only filled in update-minute mode, so the check keeps e from
                // indexing an empty list.
                if (minuteslist.Count > 0)
                {
                    // Returns the item's Id, for example 30 for the thirty-minute row, not its
                    // position in the list.
                    intent.PutExtra(updateminutes,  minuteslist.ElementAt(e).Id);
                }
                

            }
            else
            {
                // Any position other than 0 or 1 returns Ok without a BKSTYLE extra.
                if (e == 0)
                    intent.PutExtra(bkstyle, (int)MapGIFBackgroundStyle.DEFAULT);
                else if (e == 1)
                    intent.PutExtra(bkstyle, (int)MapGIFBackgroundStyle.SATTELITE);
            }

            // Every path except the locked-theme return ends here, setting Ok and closing the
            // picker in one step.
            SetResult(Result.Ok, intent);
            Finish();
        }
    }
}
