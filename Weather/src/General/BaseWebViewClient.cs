/*
 * WebView client that keeps links out of the embedded view. Every URL the page tries to open is
 * handed to another app through an ActionView intent, and the view given at construction is made
 * visible when a page finishes loading.
 */
using System;
using Android.Webkit;
using Android.Support.V7.App;
using Android;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using WeatherPortableLibrary;
using Android.Content;
using Android.Views;
using Android.Support.V4.App;
using Android.Net;

namespace Weather.General
{
    class BaseWebViewClient : WebViewClient
    {
        WebView theView;
        public BaseWebViewClient(WebView view)
        {
            theView = view;
        }
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            var intent = new Intent(Intent.ActionView, request.Url);
            view.Context.StartActivity(intent);
            // Returning true tells the WebView not to load the URL itself.
            return true;
        }
        /// <summary>
        /// String-based overload that older Android versions call instead of the request-based one;
        /// it behaves the same.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            view.Context.StartActivity(intent);
            return true;
        }


        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // This shows the view passed to the constructor, not the callback's view, so the
            // client belongs on that same WebView.
            theView.Visibility = ViewStates.Visible;
        }    
    }
}
