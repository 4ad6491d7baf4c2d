/*
 * Draws a filled half-ring across the top half of a square as wide as the view, then animates a
 * second half-ring that sweeps over it from the left end. OnSizeChanged builds the fixed
 * background rim and stores the width and thickness that OnAnimationUpdate reads. startAnim feeds
 * OnAnimationUpdate angles from 0 to 180 over one second, and each call rebuilds the front path
 * and redraws. Until the first size change, width and thickness are 0, so the front path has no
 * size.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Weather.Graphs
{
    class SunriseCustomView : View, ValueAnimator.IAnimatorUpdateListener
    {
        private Path rimPath;
        private Paint rimPaint;
        private RectF rimRect;
        private Path frontPath;
        private Paint frontPaint;
        private RectF frontRect;

        private int width;
        private int thickness;

        private ValueAnimator mAnimator;

        public SunriseCustomView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            rimPath = new Path();
            rimRect = new RectF();
            rimPaint = new Paint();
            rimPaint.SetStyle(Paint.Style.Fill);
            rimPaint.Color = Color.AliceBlue;
            rimPaint.AntiAlias = true;

            frontPath = new Path();
            frontRect = new RectF();
            frontPaint = new Paint();
            frontPaint.SetStyle(Paint.Style.Fill);
            frontPaint.Color = Color.Beige;
            frontPaint.AntiAlias = true;
        }

        protected override void OnDraw(Canvas canvas)
        {
            canvas.DrawPath(rimPath, rimPaint);
            canvas.DrawPath(frontPath, frontPaint);
        }

        public void OnAnimationUpdate(ValueAnimator animation)
        {
            // The value is the sweep angle in degrees; at 90 the front band runs from the left end
            // up to the top of the ring.
            int value = (int)animation.AnimatedValue;
            frontPath.Reset();
            frontRect.Set(0.0f, 0.0f, width, width);
            frontPath.MoveTo(0.0f, width / 2);
            frontPath.ArcTo(frontRect, 180.0f, value);
            frontRect.Inset(thickness, thickness);
            // After the inset, the inner arc runs back from the angle reached to the left end, and
            // the line left by thickness closes the band at (0, width/2).
            frontPath.ArcTo(frontRect, 180 + value, -value);
            frontPath.RLineTo(-thickness, 0.0f);
            Invalidate();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            thickness = 5;
            width = w;
            rimRect.Set(0.0f, 0.0f, w, w);
            rimPath.Reset();
            rimPath.MoveTo(0.0f, w / 2);
            rimPath.ArcTo(rimRect, 180.0f, 180.0f);
            rimPath.RLineTo(-thickness, 0.0f);
            rimRect.Inset(thickness, thickness);
            rimPath.AddArc(rimRect, 0.0f, -180.0f);
            rimPath.RLineTo(-thickness, 0.0f);
        }

        public void startAnim()
        {
            mAnimator = ValueAnimator.OfInt(0, 180);
            mAnimator.SetDuration(1000);
            mAnimator.AddUpdateListener(this);
            mAnimator.Start();
        }
    }
}
