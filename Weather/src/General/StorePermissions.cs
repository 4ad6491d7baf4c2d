/*
 * Defines a permission type for Xamarin.Essentials checks and requests that covers both reading
 * and writing external storage. Both are marked as runtime permissions, so a single request asks
 * for the pair together.
 */
using System.Collections.Generic;

using Android;


using Android.App;

using Android.Widget;

using Android.Support.V4.Content;


using Xamarin.Essentials;


namespace Weather.General
{
    public class StorePermissions : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {

                var results = new List<(string androidPermission, bool isRuntime)>();
                results.Add((Manifest.Permission.ReadExternalStorage, true));
                results.Add((Manifest.Permission.WriteExternalStorage, true));

                return results.ToArray();
            }



        }
    }
}
