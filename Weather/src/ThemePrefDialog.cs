/*
 * Defines the preference entry that opens the theme grid dialog. Each constructor passes on to the
 * four-argument one, which sets the dialog layout and uses the current theme's name as the
 * summary.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Support.V7.Preferences;
using Weather.General;

namespace Weather
{
    class ThemePrefDialog : DialogPreference
    {
        public ThemePrefDialog(Context context)
            : this(context, null)
        {

        }

        public ThemePrefDialog(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {

        }

        /// <summary>
        /// The style attribute is passed again as the default style resource.
        /// </summary>
        public ThemePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr)
            : this(context, attrs, defStyleAttr, defStyleAttr)
        {

        }

        public ThemePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            DialogLayoutResource = Resource.Layout.layoutdialog_grid;
            // The summary is read once at construction, so it shows the theme that was current
            // when the preference was created.
            this.Summary = SingletonBase<PreferenceUtils>.Instance.CurrentThemePrefString();
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);
        }

      
    }
}
