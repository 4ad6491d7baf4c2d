// Stand-in for the Android Support v7 Preference library (Xamarin.Android.Support.v7.Preference): preference screens read from Resources/xml, rows that can be clicked, dialog preferences, values kept in the default SharedPreferences
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Fragment = Android.Support.V4.App.Fragment;

namespace Android.Support.V7.Preferences
{
    public class Preference : Java.Lang.Object
    {
        string title, summary;
        internal string DefaultText;
        internal PreferenceFragmentCompat Fragment;
        internal LinearLayout Row;
        TextView titleView, summaryView;

        public Preference(Context context) : this(context, null) { }
        public Preference(Context context, IAttributeSet attrs) : this(context, attrs, 0, 0) { }
        public Preference(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }

        public Preference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
        {
            Context = context;
            Key = Attr(attrs, "key");
            title = Text(Attr(attrs, "title"));
            summary = Text(Attr(attrs, "summary"));
            DefaultText = Attr(attrs, "defaultValue");
        }

        internal static string Attr(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(Host.AndroidNs, name) ?? attrs?.GetAttributeValue(null, name);
        internal static string Text(string value) => value == null ? null : Android.Content.Res.Resources.Instance.ResolveText(value);
        public Context Context { get; }
        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Persistent { get; set; } = true;
        /// <summary>
        /// Always the one default store, even before the preference is attached; the library
        /// returns null while no preference manager is set.
        /// </summary>
        public ISharedPreferences SharedPreferences => Android.Content.SharedPreferences.Default;
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;

        public string Title
        {
            get => title;
            set { title = value; Refresh(); }
        }

        public string Summary
        {
            get => summary;
            set { summary = value; Refresh(); }
        }

        public void SetTitle(int resId) { Title = Context.GetString(resId); }
        public void SetSummary(int resId) { Summary = Context.GetString(resId); }
        public void SetSummary(string value) { Summary = value; }
        public virtual void OnBindViewHolder(PreferenceViewHolder holder) { }
        internal virtual string Widget => null;

        public void PerformClick()
        {
            if (!Enabled)
            {
                return;
            }
            OnClick();
            bool handled = false;
            if (PreferenceClick != null)
            {
                var args = new PreferenceClickEventArgs(true, this);
                PreferenceClick(this, args);
                handled |= args.Handled;
            }
            if (!handled)
            {
                Fragment?.OnPreferenceTreeClick(this);
            }
        }

        protected virtual void OnClick() { }

        /// <summary>
        /// Writes and returns true even when Persistent is false or Key is null; the library skips
        /// the write and returns false when it should not persist.
        /// </summary>
        protected bool PersistString(string value) { SharedPreferences.Edit().PutString(Key, value).Commit(); return true; }
        protected bool PersistBoolean(bool value) { SharedPreferences.Edit().PutBoolean(Key, value).Commit(); return true; }
        /// <summary>
        /// Reads the store even when Persistent is false; the library then returns the given
        /// default.
        /// </summary>
        protected string GetPersistedString(string defaultReturnValue) => SharedPreferences.GetString(Key, defaultReturnValue);
        protected bool GetPersistedBoolean(bool defaultReturnValue) => SharedPreferences.GetBoolean(Key, defaultReturnValue);

        internal virtual void Attach(PreferenceFragmentCompat fragment)
        {
            Fragment = fragment;
            if (DefaultText != null && Key != null && Persistent && !SharedPreferences.Contains(Key))
            {
                PersistDefault(DefaultText);
            }
        }

        internal virtual void PersistDefault(string value) { PersistString(value); }

        internal virtual View CreateRow(Context context)
        {
            Row = new LinearLayout(context) { Name = Key };
            titleView = new TextView(context);
            summaryView = new TextView(context);
            Row.AddView(titleView);
            Row.AddView(summaryView);
            Row.Click += (s, e) => PerformClick();
            Refresh();
            OnBindViewHolder(new PreferenceViewHolder(Row));
            return Row;
        }

        internal void Refresh()
        {
            if (titleView != null)
            {
                titleView.Text = Widget == null ? title : Widget + " " + title;
                summaryView.Text = summary;
            }
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }
    }

    public class PreferenceGroup : Preference
    {
        internal readonly List<Preference> Children = new List<Preference>();
        public PreferenceGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int PreferenceCount => Children.Count;
        public Preference GetPreference(int index) => Children[index];
        public bool AddPreference(Preference preference) { Children.Add(preference); return true; }
        public bool RemovePreference(Preference preference) => Children.Remove(preference);
        public Preference FindPreference(string key) => Children.Select(c => c.Key == key ? c : (c as PreferenceGroup)?.FindPreference(key)).FirstOrDefault(p => p != null);
        internal IEnumerable<Preference> All => Children.SelectMany(c => new[] { c }.Concat((c as PreferenceGroup)?.All ?? new Preference[0]));
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class PreferenceCategory : PreferenceGroup
    {
        public PreferenceCategory(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal override View CreateRow(Context context)
        {
            var header = new TextView(context) { Text = "== " + Title + " ==" };
            return header;
        }
    }

    public class TwoStatePreference : Preference
    {
        public TwoStatePreference(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override string Widget => Checked ? "[x]" : "[ ]";

        public bool Checked
        {
            get => GetPersistedBoolean(false);
            set { PersistBoolean(value); Refresh(); }
        }

        internal override void PersistDefault(string value) { PersistBoolean(value == "true"); }

        protected override void OnClick()
        {
            // Flips and stores the value at once; the library first asks the change listener and
            // only changes the value if it agrees, and this stub has no such listener.
            Checked = !Checked;
        }
    }

    public class SwitchPreferenceCompat : TwoStatePreference
    {
        public SwitchPreferenceCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class DialogPreference : Preference
    {
        public DialogPreference(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public DialogPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
        public int DialogLayoutResource { get; set; }
        public string DialogTitle { get; set; }
        public string DialogMessage { get; set; }
        public string PositiveButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        protected override void OnClick() { Fragment?.OnDisplayPreferenceDialog(this); }
    }

    public class ListPreference : DialogPreference
    {
        public ListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Entries = Android.Content.Res.Resources.Instance.ResolveArray(Attr(attrs, "entries"));
            EntryValues = Android.Content.Res.Resources.Instance.ResolveArray(Attr(attrs, "entryValues"));
        }

        public string[] Entries { get; set; }
        public string[] EntryValues { get; set; }
        public void SetEntries(string[] entries) { Entries = entries; }
        public void SetEntryValues(string[] entryValues) { EntryValues = entryValues; }
        public int FindIndexOfValue(string value) => EntryValues == null ? -1 : Array.IndexOf(EntryValues, value);
        public string Entry => FindIndexOfValue(Value) is int i && i >= 0 && Entries != null && i < Entries.Length ? Entries[i] : null;
        /// <summary>
        /// Null EntryValues throws here; the library does nothing in that case.
        /// </summary>
        public void SetValueIndex(int index) { Value = EntryValues[index]; }

        public string Value
        {
            get => GetPersistedString(DefaultText);
            set => PersistString(value);
        }
    }

    public class PreferenceViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public PreferenceViewHolder(View itemView) : base(itemView) { }
        public View FindViewById(int id) => ItemView.FindViewById(id);
    }

    public class PreferenceManager : Java.Lang.Object
    {
        /// <summary>
        /// The context is ignored and the one shared store is returned; the library opens the
        /// default file for the context's package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => Android.Content.SharedPreferences.Default;
        public ISharedPreferences SharedPreferences => Android.Content.SharedPreferences.Default;
    }

    public abstract class PreferenceFragmentCompat : Fragment
    {
        PreferenceScreen screen;
        LinearLayout list;
        public PreferenceManager PreferenceManager { get; } = new PreferenceManager();

        public PreferenceScreen PreferenceScreen
        {
            get => screen;
            set
            {
                screen = value;
                foreach (var p in screen.All)
                {
                    p.Attach(this);
                }
                BuildRows();
            }
        }

        public virtual void OnCreatePreferences(Bundle savedInstanceState, string rootKey) { }
        public override void OnCreate(Bundle savedInstanceState) { OnCreatePreferences(savedInstanceState, Arguments?.GetString("android.support.v7.preference.PreferenceFragmentCompat.PREFERENCE_ROOT")); }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            list = new LinearLayout(inflater.Context) { Orientation = Orientation.Vertical };
            BuildRows();
            return list;
        }

        void BuildRows()
        {
            if (list == null || screen == null)
            {
                return;
            }
            list.RemoveAllViews();
            foreach (var p in screen.All)
            {
                list.AddView(p.CreateRow(list.Context));
            }
        }

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var parsed = Inflate(preferencesResId);
            if (screen == null)
            {
                PreferenceScreen = parsed;
                return;
            }
            foreach (var p in parsed.Children)
            {
                screen.AddPreference(p);
            }
            PreferenceScreen = screen;
        }

        public void SetPreferencesFromResource(int preferencesResId, string rootKey)
        {
            var parsed = Inflate(preferencesResId);
            PreferenceScreen = rootKey == null ? parsed : parsed.FindPreference(rootKey) as PreferenceScreen ?? throw new Java.Lang.IllegalArgumentException("Preference object with key " + rootKey + " is not a PreferenceScreen");
        }

        PreferenceScreen Inflate(int xmlId) => (PreferenceScreen)Build(Host.LoadXml("xml", xmlId).Root);

        Preference Build(XElement element)
        {
            var type = Host.FindType(element.Name.LocalName, typeof(Preference), "Android.Support.V7.Preferences");
            if (type == null)
            {
                throw new Android.Views.InflateException("Error inflating class " + element.Name.LocalName);
            }
            var attrs = new XmlAttributeSet(element);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            var pref = (Preference)(ctor != null ? ctor.Invoke(new object[] { Context, attrs }) : Activator.CreateInstance(type, Context));
            if (pref is PreferenceGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.AddPreference(Build(child));
                }
            }
            return pref;
        }

        public Preference FindPreference(string key) => screen?.FindPreference(key);
        public virtual bool OnPreferenceTreeClick(Preference preference) => false;

        public virtual void OnDisplayPreferenceDialog(Preference preference)
        {
            // Only ListPreference gets a dialog here; the library also builds one for
            // EditTextPreference before throwing this exception.
            if (!(preference is ListPreference list))
            {
                throw new Java.Lang.IllegalArgumentException("Tried to display dialog for unknown preference type. Did you forget to override onDisplayPreferenceDialog()?");
            }
            new Android.Support.V7.App.AlertDialog.Builder(Activity)
                .SetTitle(list.DialogTitle ?? list.Title)
                .SetItems(list.Entries, (s, e) =>
                {
                    // Tapping an entry stores its value at once, with no positive button and no
                    // change listener; the library's list dialog asks the change listener before
                    // setting the value.
                    list.Value = list.EntryValues[e.Which];
                })
                .SetNegativeButton(list.NegativeButtonText, null)
                .Show();
        }

    }

    public abstract class PreferenceDialogFragmentCompat : Android.Support.V4.App.DialogFragment
    {
        public const string ArgKey = "key";
        int which = -2;

        public DialogPreference Preference => (TargetFragment as PreferenceFragmentCompat)?.FindPreference(Arguments?.GetString(ArgKey)) as DialogPreference;
        public abstract void OnDialogClosed(bool positiveResult);
        protected virtual void OnBindDialogView(View view) { }
        protected virtual void OnPrepareDialogBuilder(Android.Support.V7.App.AlertDialog.Builder builder) { }

        protected virtual View OnCreateDialogView(Context context)
        {
            var layout = Preference?.DialogLayoutResource ?? 0;
            return layout == 0 ? null : LayoutInflater.From(context).Inflate(layout, null);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var pref = Preference;
            which = -2;
            var builder = new Android.Support.V7.App.AlertDialog.Builder(Activity);
            builder.SetTitle(pref?.DialogTitle ?? pref?.Title)
                .SetPositiveButton(pref?.PositiveButtonText ?? "OK", (s, e) => which = e.Which)
                .SetNegativeButton(pref?.NegativeButtonText ?? "Cancel", (s, e) => which = e.Which);
            var view = OnCreateDialogView(Activity);
            if (view != null)
            {
                OnBindDialogView(view);
                builder.SetView(view);
            }
            else
            {
                builder.SetMessage(pref?.DialogMessage);
            }
            OnPrepareDialogBuilder(builder);
            return builder.Create();
        }

        public override void OnDismiss(IDialogInterface dialog)
        {
            base.OnDismiss(dialog);
            OnDialogClosed(which == -1);
        }
    }
}
