/*
 * Declares a callback receiving the motion event action of a fragment touch.
 */
using Android.Views;

namespace Weather.Interfaces
{
    public interface FragmentTouchListener
    {
        void OnFragmentTouched(MotionEventActions mev);
    }
}
