/*
 * Preference entry that opens the icon style chooser. Every constructor chains down to the
 * four-argument one, which sets the dialog layout and fills Summary with the current icon style's
 * text from PreferenceUtils. Summary is read only at construction, so it shows the style that was
 * current when this preference was built.
 */
using Android.Content;
using Android.OS;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Weather.General;
using WeatherPortableLibrary.Data;

namespace Weather
{
   class IconStylePrefDialog : DialogPreference
    {
        public IconStylePrefDialog(Context context) : this(context, null)
        {
        }

        public IconStylePrefDialog(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {

        }
        /// <summary>
        /// The three-argument form passes defStyleAttr as defStyleRes as well.
        /// </summary>
        public IconStylePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, defStyleAttr)
        {

        }
        public IconStylePrefDialog(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            DialogLayoutResource = Resource.Layout.DialogLayout;
            
            this.Summary = PreferenceUtils.Instance.CurrentIconStylePrefString();
            
         }
        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            
            base.OnBindViewHolder(holder);
        }
      

    }
}
