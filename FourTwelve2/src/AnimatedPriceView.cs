/*
 * Draws an animated price tag on a SkiaSharp canvas: a black curved stroke whose end swings back
 * and forth, with a gray arrow-shaped tag holding the price text hanging from that end. The
 * constructor measures the text and builds the tag outline once, and each PaintSurface redraws the
 * curve and tag from the stopwatch's elapsed time. StartAnimation runs a timer at about 60 Hz that
 * invalidates the canvas until StopAnimation cancels it. The stopwatch pauses and resumes along
 * with the timer, so the swing carries on from where it stopped. SetTranslation shifts the whole
 * drawing on the next paint.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace FourTwelve2
{
    public class AnimatedPriceView : ContentView
    {
        readonly float _textWidth;
        float _preisWidth;
        SKRect _textBounds;

        /// <summary>
        /// Rebuilt on every paint from the current swing phase.
        /// </summary>
        private readonly SKPath catTailPath = new SKPath();
        /// <summary>
        /// Tag outline in tag-local coordinates, built once because it depends only on the text
        /// width.
        /// </summary>
        private readonly SKPath preisSchild = new SKPath();

        private readonly SKPaint blackStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            StrokeWidth = 10,
            StrokeCap = SKStrokeCap.Round
        };
        private readonly SKPaint grayStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.StrokeAndFill,
            Color = SKColors.Gray,
            StrokeWidth = 48,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round
        };
        private readonly SKPaint textPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            StrokeWidth = 2,
            Color = SKColors.White,
            Typeface = SKTypeface.FromFamilyName("")
        };
        private readonly SKPaint darkRedStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.DarkRed,
            StrokeWidth = 2,
            StrokeCap = SKStrokeCap.Round
        };
        /// <summary>
        /// Replaced on every StopAnimation; each running timer loop holds the instance that was
        /// current when that loop started.
        /// </summary>
        private CancellationTokenSource _cancellation;
        private string _text;
        private float _deltaX;
        private float _deltaY;
        private bool _animationOn;
        private Stopwatch _stopwatch = new Stopwatch();

        private SKCanvasView CanvasView { get; }

        public AnimatedPriceView(string price)
        {
            _text = price;
            CanvasView = new SKCanvasView();
            CanvasView.PaintSurface += Handle_PaintSurface;
            _cancellation = new CancellationTokenSource();
            // Measured before TextSize is set below, so it reflects the paint's default size
            // rather than the size that is drawn.
            _textWidth = textPaint.MeasureText(_text);
            textPaint.TextSize = 71.25f;
            _textBounds = new SKRect();
            // Bounds at the final text size, used for the tag width and for the vertical text
            // offset.
            textPaint.MeasureText(_text, ref _textBounds);
            // At least 200 units plus 20 of padding; for example, a text 150 wide gives 220 and a
            // text 300 wide gives 320.
            _preisWidth = Math.Max(200, _textBounds.Width) + 20;

            // The first LineTo on an empty path starts at the origin, so the outline is a box 120
            // high from x = -w to 0, with a point at (-w - 60, -60) on its left.
            preisSchild.LineTo(-_preisWidth, 0);
            preisSchild.LineTo(-_preisWidth - 60, -60);
            preisSchild.LineTo(-_preisWidth, -120);
            preisSchild.LineTo(0, -120);
            preisSchild.LineTo(0, 0);

            Content = CanvasView;
        }

        internal void StartAnimation()
        {
            _animationOn = true;

            // Start resumes rather than resets, so the elapsed time, and with it the swing phase,
            // carries over across a stop and start.
            _stopwatch.Start();
            // Captured locally so this loop keeps checking its own token even after StopAnimation
            // swaps in a new one.
            var cts = _cancellation;
            Device.StartTimer(TimeSpan.FromSeconds(1f / 60), () =>
            {
                if (cts.IsCancellationRequested)
                {
                    // super important to do this in here - sometimes, after calling `Stop`
                    // the timer would still run one last time, causing a crash, so here
                    // we are actually flagging to stop the loop - that way it'll run
                    // one last time, but after that gracefully exit
                    return false;
                }

                CanvasView.InvalidateSurface();
                // Returning true keeps the timer repeating, about 60 times a second.
                return true;
            });
        }

        internal void StopAnimation()
        {
            _animationOn = false;

            _stopwatch.Stop();
            // Swapping in a fresh source before cancelling the old one leaves a live token for the
            // next StartAnimation, while the old loop sees the cancellation on its next tick.
            var cts = Interlocked.Exchange(ref _cancellation, new CancellationTokenSource());
            cts.Cancel();
        }

        void Handle_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvasView canvasView = CanvasView;
            SKCanvas canvas = e.Surface.Canvas;

            canvas.Clear(SKColors.Transparent);

            var width = e.Info.Width;
            var height = e.Info.Height;

            // Half the ratio of canvas pixels to view units; for example, 1080 px on a view 360
            // units wide gives 1.5.
            var scale = (float)(e.Info.Width / canvasView.Width) / 2;
            var middle = new SKPoint((float)canvasView.Width / 2, (float)canvasView.Height / 2);

            var tailMoveUp = 20 * scale * 0;
            var tailMoveLeft = 32 * scale * 0;

            // The offset set by SetTranslation is doubled and scaled to pixels; both tail offsets
            // are zero.
            canvas.Translate(_deltaX * 2 * scale - tailMoveUp, _deltaY * 2 * scale - tailMoveLeft);
            canvas.Scale(scale);

            var ts = _stopwatch.Elapsed;
            // The phase repeats every two seconds: the seconds component mod 2 plus the fraction
            // of a second runs from 0 to 2, and times π that gives 0 to 2π.
            var time = ((ts.Seconds % 2) + ts.Milliseconds / 1000.0) * Math.PI;

            var dx = (float)Math.Sin(time);
            var dy = (float)Math.Cos(time);

            catTailPath.Reset();
            catTailPath.MoveTo(0, 12);
            var y1 = new SKPoint(0, 12);
            var y2 = new SKPoint(25 * dx, 40);
            // At time π/2, dx = 1 and dy = 0, so the end point is (-30, 36); at 3π/2 it is (30,
            // 36), which gives the side-to-side swing.
            var y3 = new SKPoint(-30 * dx, (float)(30 * Math.Abs(dy)) + 36);
            catTailPath.CubicTo(y1, y2, y3);

            // Save and Restore confine the tag's translate, scale and rotate, so the tail below is
            // drawn with the outer transform only.
            canvas.Save();
            canvas.Translate(y3.X + (_preisWidth + 40) / 2, y3.Y + 30);
            canvas.Scale(0.5f, 0.5f);
            // The angle ranges from -45° (dx = -1) to 165° (dx = 1) and pivots near the tag's
            // point, at (-w - 40, -60).
            canvas.RotateDegrees(dx * 105f + 60, -_preisWidth - 40, -60);
            canvas.DrawPath(preisSchild, grayStrokePaint);
            // The text starts at the left edge of the tag's box, with its baseline half the text
            // height above the tag's bottom edge.
            canvas.DrawText(_text, -_preisWidth, -_textBounds.Height / 2, textPaint);
            canvas.Restore();

            // Drawn after the tag, so the tail appears on top of it.
            canvas.DrawPath(catTailPath, blackStrokePaint);
        }

        internal void SetTranslation(double w, double h)
        {
            // Rounded up to whole units; the offset takes effect on the next paint.
            _deltaX = (float)Math.Ceiling(w);
            _deltaY = (float)Math.Ceiling(h);
        }

        internal async Task ToggleAnimationAsync()
        {
            // Completes at once, so the toggle then runs synchronously.
            await Task.Delay(0);
            if (_animationOn)
            {
                StopAnimation();
            }
            else
            {
                StartAnimation();
            }
        }
    }
}
