/*
 * Plays one GIF animation at a time, centred in a given rectangle on a Cairo context.
 * StartAnimation creates a frame iterator. RunAnimation, called on each draw pass, advances frames
 * by elapsed time, asks for another redraw through queueDraw while frames are timed, and paints
 * the current frame. ShutdownAnimation releases the iterator. All three lock syncRoot to guard
 * iterator and nextFrameTime.
 */
using System;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Data;
using static Warehouse.Widgets.CustomDraw.Animations.AnimationResources;

namespace Warehouse.Widgets.CustomDraw
{
    public class Animator
    {
        private readonly Action queueDraw;
        private readonly object syncRoot = new object();
        private PixbufAnimationIter iterator;
        private DateTime? nextFrameTime;        
        public Animator(Action queueDraw)
        {
            this.queueDraw = queueDraw;
            // Reads Loading only to trigger the AnimationResources static constructor, which loads
            // every animation.
            DataHelper.FireAndForget(() => _ = Loading);
        }
        /// <summary>
        /// Static, so one failure in any Animator turns animations off for every instance for the
        /// rest of the process.
        /// </summary>
        private static bool animationsEnabled = true;
        public bool AnimationIsRunning => iterator != null;
        public void StartAnimation(PixbufAnimation animation)
        {
            if (!animationsEnabled || animation == null) { return; }
            lock (syncRoot)
            {
                // A start while another animation is running is ignored, and the current one keeps
                // playing.
                if (iterator == null)
                {
                    try
                    {
                        iterator = animation.GetIter(IntPtr.Zero);
                    }
                    catch (Exception exc)
                    {
                        animationsEnabled = false;
                        ErrorHandling.LogException(exc, "Error while drawing an animation.");
                    }
                    nextFrameTime = null;
                }
            }
        }
        public void RunAnimation(Cairo.Context context, RectangleD allocation)
        {
            lock (syncRoot)
            {
                if (iterator == null) { return; }
                try
                {
                    var now = DateTime.Now;
                    // A negative DelayTime means the frame stays forever, so no timing or redraw
                    // is scheduled and the frame is just painted.
                    if (iterator.DelayTime >= 0)
                    {
                        if (nextFrameTime == null)
                        {
                            // The first draw only records when the next frame is due.
                            nextFrameTime = now.AddMilliseconds(iterator.DelayTime);
                        }
                        else
                        {
                            // Skips every frame whose due time has passed, counting from the
                            // previous due time so the pace stays steady; with 100 ms delays and a
                            // draw 250 ms after the due time, three frames advance.
                            while (nextFrameTime <= now && iterator.DelayTime >= 0)
                            {
                                iterator.Pixbuf.Dispose();
                                iterator.Advance(IntPtr.Zero);
                                nextFrameTime = nextFrameTime.Value.AddMilliseconds(iterator.DelayTime);
                            }
                        }
                        // Asks for another draw so frames keep advancing without outside calls.
                        queueDraw();
                    }
                    // Centres the frame: a 100-wide allocation at X 10 and a 40-wide frame give X
                    // = 10 + 30 = 40.
                    Gdk.CairoHelper.SetSourcePixbuf(context, iterator.Pixbuf, allocation.X +
                        (allocation.Width - iterator.Pixbuf.Width) / 2, allocation.Y +
                        (allocation.Height - iterator.Pixbuf.Height) / 2);
                    context.Paint();
                }
                catch (Exception exc)
                {
                    animationsEnabled = false;
                    ErrorHandling.LogException(exc, "Error while drawing an animation.");
                    // ShutdownAnimation takes the same lock again; C# locks are reentrant on one
                    // thread, so this does not block.
                    ShutdownAnimation();
                }
            }            
        }
        public void ShutdownAnimation()
        {
            lock (syncRoot)
            {
                iterator?.Pixbuf.Dispose();
                iterator?.Dispose();
                iterator = null;
            }
        }
    }
}
