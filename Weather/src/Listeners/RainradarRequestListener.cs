/*
 * Glide request listener that records whether an image load is still pending, has failed or has
 * succeeded, for callers to poll through LoadingState.
 */
using System;
using Android.Graphics.Drawables;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;


namespace Weather.Listeners
{
    class RainradarRequestListener : Java.Lang.Object, IRequestListener
    {
        public enum loading_state
        {
            LOADING,
            FAILED,
            OK
        }

        private loading_state state;
        public RainradarRequestListener()
        {
            state = loading_state.LOADING;
        }

        /// <summary>
        /// Lets a caller put the state back to LOADING before starting another request with the
        /// same listener.
        /// </summary>
        public void SetState(loading_state instate)
        {
            state = instate;
        }

        public bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3)
        {
            state = loading_state.FAILED;
            // Returning false lets Glide carry on with its normal handling of the failure or of
            // the loaded image.
            return false;
        }

        public loading_state LoadingState()
        {
            return state;
        }

        public bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2,DataSource p3, bool p4)
        {
            state = loading_state.OK;
            return false;
        }
    }
}
