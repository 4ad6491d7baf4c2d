/*
 * A support-library fragment base with a public parameterless constructor, the form Android needs
 * to recreate fragments, plus a SetAdMod hook taking a view, a recycler view and a resource id.
 */
using Android.Gms.Ads;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Weather.Adapter;
using Weather.Data;
using Weather.General;
using WeatherPortableLibrary;
using WeatherPortableLibrary.Data;
using Xamarin.Essentials;
using static Android.Views.View;

namespace Weather.Adapter
{
    public class BaseFragment : Android.Support.V4.App.Fragment
    {
        public BaseFragment()
        {

        }

        public void SetAdMod(View theView, RecyclerView recycleview, int resID)
        {
        }
    }
}
