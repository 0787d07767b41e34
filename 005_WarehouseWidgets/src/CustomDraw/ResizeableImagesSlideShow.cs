/*
 * Cycles through several images on a timer, showing each change as a cross-fade, a fade-out then
 * fade-in, or a plain swap, depending on the effect passed to the constructor. Each draw method
 * arms one ComponentHelper.SafeTimeout of _speed milliseconds while _autoUpdateRunning is false,
 * and clears that flag when its transition ends, so the next draw arms the next change. Fades last
 * 500 ms, are timed against DateTime.Now, and keep themselves going by calling QueueDrawIdle on
 * each frame. Switching images means setting the inherited source, nulling pixbuf and calling
 * RecalculateWindowSizes, so the new image is scaled and centered.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Warehouse.Business;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Data.Utils;

namespace Warehouse.Widgets.CustomDraw
{
    public class ResizeableImagesSlideShow : ResizeableImage
    {
        /// <summary>
        /// Interval between changes in milliseconds, the unit that GetAllSpeeds offers.
        /// </summary>
        private readonly uint _speed;
        private readonly SlideShowEffect _effect;
        private readonly Pixbuf[] _sources;

        /// <summary>
        /// True from arming a timeout until the current transition ends; it stops each redraw from
        /// arming another timeout.
        /// </summary>
        private bool _autoUpdateRunning;
        private int _primaryImageIndex;
        private int _previousImageIndex;
        /// <summary>
        /// End of the running fade (change time + 500 ms), or null when idle;
        /// _afterCrossfadeSwitchTime marks the end of the fade-in phase of FadeOutFadeIn.
        /// </summary>
        private DateTime? _imageChangedTime;
        private DateTime? _afterCrossfadeSwitchTime;

        /// <summary>
        /// sources needs at least one image, because the first is handed to the base constructor
        /// and shown at start.
        /// </summary>
        public ResizeableImagesSlideShow(Gtk.Widget parent, int speed, SlideShowEffect effect, params Pixbuf[] sources)
            : base(parent, sources[0])
        {
            _speed = (uint) speed;
            _effect = effect;
            _sources = sources;
        }

        public override void OnDraw(CustomDrawContext context)
        {
            switch (_effect)
            {
                case SlideShowEffect.CrossFade:
                    DrawCrossFade(context);
                    break;
                case SlideShowEffect.FadeOutFadeIn:
                    DrawFadeOutFadeIn(context);
                    break;
                // Any other effect value swaps images without fading.
                default:
                    DrawNoSlideShow(context);
                    break;
            }
        }

        private void DrawCrossFade(CustomDrawContext context)
        {
            if (!_autoUpdateRunning)
            {
                _autoUpdateRunning = true;

                ComponentHelper.SafeTimeout(
                    () =>
                    {
                        _previousImageIndex = _primaryImageIndex;

                        // Wraps back to 0 after the last image, e.g. with 3 images the order is 0,
                        // 1, 2, 0.
                        _primaryImageIndex++;

                        if (_primaryImageIndex >= _sources.Length)
                        {
                            _primaryImageIndex = 0;
                        }

                        _imageChangedTime = DateTime.Now.AddMilliseconds(500);

                        QueueDrawIdle();
                    },
                    _speed
                );
            }

            // progress is the previous image's opacity and falls from 1 to 0 over the fade.
            double progress = 1;

            if (_imageChangedTime != null)
            {
                var now = DateTime.Now;

                if (_imageChangedTime <= now)
                {
                    _imageChangedTime = null;

                    _autoUpdateRunning = false;

                    QueueDrawIdle();
                }
                else
                {
                    // Example: 200 ms left gives 0.4, so the previous image paints at 40% and the
                    // new one at 60% on top of it.
                    progress = (_imageChangedTime - now).Value.TotalMilliseconds / 500;

                    source = _sources[_previousImageIndex];
                    // Nulling pixbuf forces RecalculateWindowSizes to rescale; both images are
                    // rescaled on every frame of the fade.
                    pixbuf = null;

                    RecalculateWindowSizes(context);

                    context.SetSourcePixbuf(pixbuf, pixbufPosition.X, pixbufPosition.Y);
                    context.Context.PaintWithAlpha(progress);

                    source = _sources[_primaryImageIndex];
                    pixbuf = null;

                    RecalculateWindowSizes(context);

                    context.SetSourcePixbuf(pixbuf, pixbufPosition.X, pixbufPosition.Y);
                    context.Context.PaintWithAlpha(1 - progress);

                    QueueDrawIdle();

                    return;
                }
            }

            // Outside a fade, the current image is drawn through the base path.
            base.OnDraw(context);
        }

        private void DrawFadeOutFadeIn(CustomDrawContext context)
        {
            if (!_autoUpdateRunning)
            {
                _autoUpdateRunning = true;

                ComponentHelper.SafeTimeout(
                    () =>
                    {
                        // Only sets the fade-out deadline; the index advances when the fade-out
                        // ends, in the draw code below.
                        _imageChangedTime = DateTime.Now.AddMilliseconds(500);

                        QueueDrawIdle();
                    },
                    _speed
                );
            }

            double progress = 1;

            if (_imageChangedTime != null)
            {
                var now = DateTime.Now;

                // Fade-out finished: switch to the next image and open a 500 ms fade-in window.
                // progress stays 1 here, but the block below sets it near 0 on the same call.
                if (_imageChangedTime <= now)
                {
                    _imageChangedTime = null;

                    _afterCrossfadeSwitchTime = now.AddMilliseconds(500);

                    _primaryImageIndex++;

                    if (_primaryImageIndex >= _sources.Length)
                    {
                        _primaryImageIndex = 0;
                    }

                    source = _sources[_primaryImageIndex];
                    pixbuf = null;

                    RecalculateWindowSizes(context);
                }
                else
                {
                    // Fade-out opacity: 1 at the start and 0 at the deadline.
                    progress = (_imageChangedTime - now).Value.TotalMilliseconds / 500;

                    QueueDrawIdle();
                }
            }

            if (_afterCrossfadeSwitchTime != null)
            {
                var now = DateTime.Now;

                if (_afterCrossfadeSwitchTime <= now)
                {
                    _afterCrossfadeSwitchTime = null;

                    _autoUpdateRunning = false;
                }
                else
                {
                    // Fade-in opacity rises from 0 to 1, e.g. 100 ms left gives 0.8.
                    progress = 1 - (_afterCrossfadeSwitchTime - now).Value.TotalMilliseconds / 500;
                }

                QueueDrawIdle();
            }

            // At full opacity, or with no transition running, drawing goes through the base, which
            // also checks Visible and any pending recalculation.
            if (progress >= 1)
            {
                base.OnDraw(context);
                return;
            }

            context.SetSourcePixbuf(pixbuf, pixbufPosition.X, pixbufPosition.Y);
            context.Context.PaintWithAlpha(progress);
        }

        private void DrawNoSlideShow(CustomDrawContext context)
        {
            if (!_autoUpdateRunning)
            {
                _autoUpdateRunning = true;

                ComponentHelper.SafeTimeout(
                    () =>
                    {
                        // Loads the image at the current index and then advances it, so the first
                        // tick reloads image 0 and each later tick moves on by one image.
                        source = _sources[_primaryImageIndex];
                        pixbuf = null;

                        RecalculateWindowSizes(context);

                        QueueDrawIdle();

                        _autoUpdateRunning = false;

                        _primaryImageIndex++;

                        if (_primaryImageIndex >= _sources.Length)
                        {
                            _primaryImageIndex = 0;
                        }
                    },
                    _speed
                );
            }

            base.OnDraw(context);
        }

        /// <summary>
        /// Effect choices for a list: each integer effect value paired with its translated display
        /// name.
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllEffectTypes()
        {
            return new[]
            {
                new KeyValuePair<int, string>(
                    (int) SlideShowEffect.FadeOutFadeIn,
                    Translator.GetString("SlideShowEffectFadeOutFadeInDisplayName", Constants.ScreenSaver)
                ),
                new KeyValuePair<int, string>(
                    (int) SlideShowEffect.CrossFade,
                    Translator.GetString("SlideShowEffectCrossFadeDisplayName", Constants.ScreenSaver)
                ),
                new KeyValuePair<int, string>(
                    (int) ImageTvEffect.None,
                    Translator.GetString("TVEffectNoneDisplayName", Constants.ScreenSaver)
                )
            };
        }

        /// <summary>
        /// Speed choices: each key is the interval in milliseconds that the constructor expects,
        /// and each label fills the translated template with seconds, e.g. 5000 and 5.
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllSpeeds()
        {
            return new[]
            {
                new KeyValuePair<int, string>(2 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 2)),
                new KeyValuePair<int, string>(3 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 3)),
                new KeyValuePair<int, string>(5 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 5)),
                new KeyValuePair<int, string>(10 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 10)),
                new KeyValuePair<int, string>(20 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 20)),
                new KeyValuePair<int, string>(30 * 1000,
                    string.Format(Translator.GetString("ScreenSaverSpeedTemplate"), 30))
            };
        }
    }
}
