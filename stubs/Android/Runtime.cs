// Stand-in for Android.Runtime, Android.Manifest and Android.Resource (Mono.Android), plus namespaces the app only imports
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        /// <summary>
        /// The signature and connector arguments are dropped in this stub, whereas Mono.Android's
        /// attribute keeps them as Signature and Connector properties.
        /// </summary>
        public RegisterAttribute(string name, string signature, string connector) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Internet = "android.permission.INTERNET";
        }
    }

    public sealed class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Telephony { internal static class NamespaceAnchor { } }
namespace Android.Provider { internal static class NamespaceAnchor { } }
namespace Android.Icu.Util { internal static class NamespaceAnchor { } }
namespace Android.Hardware.Display { internal static class NamespaceAnchor { } }
namespace Android.Views.Animations { internal static class NamespaceAnchor { } }
namespace Android.Preferences { internal static class NamespaceAnchor { } }
namespace Android.Support.V7.Widget.Helper { internal static class NamespaceAnchor { } }
namespace Android.Support.V4.Graphics.Drawable { internal static class NamespaceAnchor { } }
