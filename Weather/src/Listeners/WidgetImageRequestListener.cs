/*
 * Glide request listener that pushes the given RemoteViews to one home-screen widget once an image
 * load finishes, whether it failed or succeeded.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Graphics.Drawables;
using Android.Widget;
using Bumptech.Glide.Load;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Weather.Widgets;

namespace Weather.Listeners
{
    class WidgetImageRequestListener<Bitmap> : Java.Lang.Object, IRequestListener
    {
        private AppWidgetManager appwidgetmanager;
        private int widgetid;
        private RemoteViews remoteView;
        public WidgetImageRequestListener(AppWidgetManager appwidgetmanager, int id, RemoteViews remotview)
        {
            this.appwidgetmanager = appwidgetmanager;
            this.widgetid = id;
            this.remoteView = remotview;
        }

        public bool OnLoadFailed(GlideException p0, Java.Lang.Object p1, ITarget p2, bool p3)
        {
            // The views are pushed on failure as well, so the widget is still refreshed with
            // whatever the RemoteViews already hold.
            appwidgetmanager.UpdateAppWidget(widgetid, remoteView);
            return false;
        }

        public bool OnResourceReady(Java.Lang.Object p0, Java.Lang.Object p1, ITarget p2,DataSource p3, bool p4)
        {
            // Returning false lets Glide go on to deliver the image to its target.
            appwidgetmanager.UpdateAppWidget(widgetid, remoteView);
            return false;
        }
    }
}
