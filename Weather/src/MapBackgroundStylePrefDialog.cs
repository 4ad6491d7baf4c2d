/*
 * Preference entry that opens the map background style chooser. Every constructor chains down to
 * the four-argument one, which sets the dialog layout and builds Summary by resolving the string
 * resource id that PreferenceUtils returns for the current style.
 */
using System.Text;
using Android.Content;
using Android.Support.V7.Preferences;
using Android.Util;
using Weather.General;

namespace Weather
{
    class MapBackgroundStylePrefDialog : DialogPreference
    {
        public MapBackgroundStylePrefDialog(Context context) : this(context, null)
        {
        }

        public MapBackgroundStylePrefDialog(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {

        }
        public MapBackgroundStylePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, defStyleAttr)
        {

        }
        public MapBackgroundStylePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            DialogLayoutResource = Resource.Layout.DialogLayout;
            // Summary is computed once, at construction, so it shows the style that was current
            // when this preference was built.
            this.Summary=(context.GetString(PreferenceUtils.Instance.CurrentMapBackgroundStylePrefResource()));
        }
        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);
        }
    }
}
