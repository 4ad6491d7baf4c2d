// Stand-in for AwesomeDialog's Java dialogs (Com.Awesomedialog.Drarelio.Awesomedialoglibrary): info, error and warning dialogs recorded in Host.Shown; a button runs its IClosure.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces;

namespace Com.Awesomedialog.Drarelio.Awesomedialoglibrary
{
    public class DialogButton
    {
        internal DialogButton(string role) { Role = role; }
        public string Role { get; }
        public string Text { get; internal set; }
        public int BackgroundColor { get; internal set; }
        public int TextColor { get; internal set; }
        public IClosure Closure { get; internal set; }
    }

    public abstract class AwesomeDialogBuilder<T> : IHostShown where T : AwesomeDialogBuilder<T>
    {
        protected AwesomeDialogBuilder(Context context) { Context = context; }

        public Context Context { get; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        bool shown;
        public bool Showing => shown && (!(Context is Activity a) || a == Host.CurrentActivity);
        public abstract IList<DialogButton> Buttons { get; }

        public T SetTitle(string title) { Title = title; return (T)this; }
        public T SetTitle(int titleRes) => SetTitle(Context.GetString(titleRes));
        public T SetMessage(string message) { Message = message; return (T)this; }
        public T SetMessage(int messageRes) => SetMessage(Context.GetString(messageRes));
        public T SetCancelable(bool cancelable) { Cancelable = cancelable; return (T)this; }

        public void Show()
        {
            shown = true;
            Host.Show(this);
        }

        public void Hide() { shown = false; }
        public bool Cancel()
        {
            if (!Showing || !Cancelable)
                return false;
            shown = false;
            return true;
        }

        public string ScreenText => string.Join("\n", new[] { Title, Message, string.Join("  ", Buttons.Where(b => b.Text != null).Select(b => "[" + b.Text + "]")) }.Where(s => !string.IsNullOrEmpty(s)));

        public bool Press(string label)
        {
            var button = Showing ? Buttons.FirstOrDefault(b => b.Text != null && b.Text == label) : null;
            if (button == null)
                return false;
            if (button.Closure != null)
            {
                button.Closure.Exec();
                Hide();
            }
            return true;
        }
    }

    public class AwesomeInfoDialog : AwesomeDialogBuilder<AwesomeInfoDialog>
    {
        readonly DialogButton positive = new DialogButton("positive"), negative = new DialogButton("negative");

        public AwesomeInfoDialog(Context context) : base(context) { }

        public override IList<DialogButton> Buttons => new[] { negative, positive };
        public DialogButton PositiveButton => positive;
        public DialogButton NegativeButton => negative;

        public AwesomeInfoDialog SetPositiveButtonText(string text) { positive.Text = text; return this; }
        public AwesomeInfoDialog SetNegativeButtonText(string text) { negative.Text = text; return this; }
        public AwesomeInfoDialog SetPositiveButtonbackgroundColor(int color) { positive.BackgroundColor = color; return this; }
        public AwesomeInfoDialog SetNegativeButtonbackgroundColor(int color) { negative.BackgroundColor = color; return this; }
        public AwesomeInfoDialog SetNegativeButtonTextColor(int color) { negative.TextColor = color; return this; }
        public AwesomeInfoDialog SetPositiveButtonClick(IClosure closure) { positive.Closure = closure; return this; }
        public AwesomeInfoDialog SetNegativeButtonClick(IClosure closure) { negative.Closure = closure; return this; }
    }

    public abstract class AwesomeSingleButtonDialog<T> : AwesomeDialogBuilder<T> where T : AwesomeSingleButtonDialog<T>
    {
        protected readonly DialogButton button = new DialogButton("button");

        protected AwesomeSingleButtonDialog(Context context) : base(context) { }

        public override IList<DialogButton> Buttons => new[] { button };
        public DialogButton Button => button;

        public T SetButtonText(string text) { button.Text = text; return (T)this; }
        public T SetButtonBackgroundColor(int color) { button.BackgroundColor = color; return (T)this; }
    }

    public class AwesomeErrorDialog : AwesomeSingleButtonDialog<AwesomeErrorDialog>
    {
        public AwesomeErrorDialog(Context context) : base(context) { }
        public AwesomeErrorDialog SetErrorButtonClick(IClosure closure) { button.Closure = closure; return this; }
    }

    public class AwesomeWarningDialog : AwesomeSingleButtonDialog<AwesomeWarningDialog>
    {
        public AwesomeWarningDialog(Context context) : base(context) { }
        public AwesomeWarningDialog SetWarningButtonClick(IClosure closure) { button.Closure = closure; return this; }
    }
}
