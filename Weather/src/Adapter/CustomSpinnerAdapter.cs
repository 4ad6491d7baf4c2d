/*
 * An ArrayAdapter over an array of T for spinners; GetDropDownView only calls the base version, so
 * drop-down rows look the same as a plain ArrayAdapter's.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
namespace Weather.Adapter
{
    public class CustomSpinnerAdapter<T> : ArrayAdapter<T>
    {
        public CustomSpinnerAdapter(Context ctx, int textViewResourceId, T[] objects) : base(ctx, textViewResourceId, objects) { }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {

            return base.GetDropDownView(position, convertView, parent);
        }
    }
}
