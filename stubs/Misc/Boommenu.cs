// Stand-in for BoomMenu (Com.Nightonke.Boommenu): a menu button whose builders keep their texts; a tap booms it, then its buttons take taps by text (or ClickButton) and reach the app's listeners; the back key hides a boomed menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;
using Com.Nightonke.Boommenu.BoomButtons;

namespace Com.Nightonke.Boommenu
{
    public interface IOnBoomListener
    {
        void OnClicked(int p0, BoomButton p1);
        void OnBackgroundClick();
        void OnBoomWillHide();
        void OnBoomDidHide();
        void OnBoomWillShow();
        void OnBoomDidShow();
    }

    public class ButtonPlaceEnum
    {
        readonly int number;
        ButtonPlaceEnum(string name, int number) { Name = name; this.number = number; }
        public string Name { get; }
        public int ButtonNumber() => number;
        public static readonly ButtonPlaceEnum Unknown = new ButtonPlaceEnum("Unknown", -1);

        /// <summary>
        /// This name parse exists only in the stub. The digits after _sc_ or _ham_, in any letter
        /// case, give the button number, so buttonPlace_sc_3_1 yields 3; a null or non-matching
        /// name gives Unknown.
        /// </summary>
        public static ButtonPlaceEnum FromName(string name)
        {
            var m = Regex.Match(name ?? "", @"_(sc|ham)_(\d+)", RegexOptions.IgnoreCase);
            return m.Success ? new ButtonPlaceEnum(name, int.Parse(m.Groups[2].Value)) : Unknown;
        }
        public override string ToString() => Name;
    }

    public static class Util
    {
        public static int Dp2px(float dp)
        {
            float density = Android.App.Application.Context?.Resources?.DisplayMetrics?.Density ?? 1f;
            return (int)Math.Round(dp * (density > 0 ? density : 1f));
        }
    }

    public class BoomMenuButton : FrameLayout, Android.App.IHostShown, Android.App.IHostOwned
    {
        readonly List<BoomButtonBuilder> builders = new List<BoomButtonBuilder>();
        Context Android.App.IHostOwned.Owner => Context;

        public BoomMenuButton(Context context) : base(context) { }

        public BoomMenuButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            for (int i = 0; attrs != null && i < attrs.AttributeCount; i++)
            {
                string name = attrs.GetAttributeName(i);
                if (name.Substring(name.IndexOf(':') + 1) == "bmb_buttonPlaceEnum")
                    ButtonPlaceEnum = ButtonPlaceEnum.FromName(attrs.GetAttributeValue(i));
            }
        }

        public IList<BoomButtonBuilder> Builders => builders;
        public ButtonPlaceEnum ButtonPlaceEnum { get; set; } = ButtonPlaceEnum.Unknown;
        public int NormalColor { get; set; }
        public int HighlightedColor { get; set; }
        public IOnBoomListener OnBoomListener { get; set; }
        public bool IsBoomed { get; private set; }

        public void AddBuilder(BoomButtonBuilder builder) { builders.Add(builder); }

        // A tap on the button booms the menu; its buttons then show and take taps by their text.
        internal override bool Tappable => true;
        internal override string ScreenLine() => "(menu)";
        public override bool PerformClick() { Boom(); return true; }
        public bool Showing => IsBoomed && IsShown;
        public string ScreenText => string.Join(" ", builders.Select(b => "<" + b.Text + ">"));

        public bool Press(string label)
        {
            if (!builders.Any(b => b.Text == label))
            {
                return false;
            }
            ClickButton(label);
            return true;
        }

        /// <summary>
        /// Boom and Reboom switch state and fire their will and did callbacks back to back, where
        /// the library animates between them.
        /// </summary>
        public void Boom()
        {
            if (IsBoomed)
                return;
            OnBoomListener?.OnBoomWillShow();
            IsBoomed = true;
            Android.App.Host.Show(this);
            OnBoomListener?.OnBoomDidShow();
        }

        public void Reboom()
        {
            if (!IsBoomed)
                return;
            OnBoomListener?.OnBoomWillHide();
            IsBoomed = false;
            OnBoomListener?.OnBoomDidHide();
        }

        /// <summary>
        /// A click booms the menu first, then fires OnClicked and hides it with no animation. It
        /// calls the builder's listener between the will-hide and did-hide callbacks. An index out
        /// of range throws, and so does a text no builder has, because FindIndex gives -1.
        /// </summary>
        public void ClickButton(int index)
        {
            var builder = builders[index];
            Boom();
            var button = new TextOutsideCircleButton(Context, index, builder);
            OnBoomListener?.OnClicked(index, button);
            OnBoomListener?.OnBoomWillHide();
            IsBoomed = false;
            builder.ClickListener?.OnBoomButtonClick(index);
            OnBoomListener?.OnBoomDidHide();
        }

        public void ClickButton(string text) => ClickButton(builders.FindIndex(b => b.Text == text));
    }
}

namespace Com.Nightonke.Boommenu.BoomButtons
{
    public interface IOnBMClickListener
    {
        void OnBoomButtonClick(int p0);
    }

    public abstract class BoomButtonBuilder
    {
        public string Text { get; private set; }
        public int ImageRes { get; private set; }
        public Rect ImageRectangle { get; private set; }
        public int Color { get; private set; }
        public int PieceColorValue { get; private set; }
        public bool Ripple { get; private set; } = true;
        public IOnBMClickListener ClickListener { get; private set; }

        public BoomButtonBuilder NormalText(string text) { Text = text; return this; }
        public BoomButtonBuilder NormalImageRes(int res) { ImageRes = res; return this; }
        public BoomButtonBuilder ImageRect(Rect rect) { ImageRectangle = rect; return this; }
        public BoomButtonBuilder NormalColor(int color) { Color = color; return this; }
        public BoomButtonBuilder PieceColor(int color) { PieceColorValue = color; return this; }
        public BoomButtonBuilder RippleEffect(bool enabled) { Ripple = enabled; return this; }
        public BoomButtonBuilder Listener(IOnBMClickListener listener) { ClickListener = listener; return this; }
    }

    public abstract class BoomButton : FrameLayout
    {
        protected BoomButton(Context context, int index, BoomButtonBuilder builder) : base(context) { Index = index; ButtonBuilder = builder; }
        public int Index { get; }
        public BoomButtonBuilder ButtonBuilder { get; }
        public string Text => ButtonBuilder.Text;
    }

    public class TextOutsideCircleButton : BoomButton
    {
        public TextOutsideCircleButton(Context context, int index, BoomButtonBuilder builder) : base(context, index, builder) { }

        public class Builder : BoomButtonBuilder
        {
            public int ButtonRadius { get; private set; }
            public Builder InvokeButtonRadius(int radius) { ButtonRadius = radius; return this; }
        }
    }
}
