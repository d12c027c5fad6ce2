/*
 * Displays an SVG in an Android view, loaded either from a string or from a raw resource id, with
 * an optional second drawable built with another color mapping for the pressed or selected state.
 * Every change of source or mapping goes through UpdateSvg or SetSvg into FinishInit, which
 * cancels any load still running, disposes the current drawables and builds new ones through
 * SvgFactory, either on a worker task or inline. Results arrive through the ImageSelectedDrawable
 * and ImageDrawable setters, which attach the drawable, cache its intrinsic size and post a layout
 * or a redraw. OnMeasure then fits the view to that size's aspect ratio, ConfigureBounds fits both
 * drawables inside the padding, and OnDraw picks one of them by state.
 */
#region

using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using Java.Lang;
using Math = System.Math;
using System.Threading.Tasks;

#endregion

namespace XamSvg
{
    /// <summary>
    /// An image view class that draws an .svg resource/string.
    /// - easily define svg path contents via xml attribute or setters
    /// - any color can be overridden by a color mapping string:
    /// 0xRRGGBB=0xRRGGBB[;0xRRGGBB=0xRRGGBB]*
    /// e.g.
    /// "0x000000=0xff0000;0x444444=0x00ff00"
    /// - extends basic image view features
    /// - has built in down/up / focus effect that can be disabled
    /// - state changes can be viewed through the adb log
    /// </summary>
    [Register("xamsvg.SvgImageView")]
    [DesignTimeVisible(true)]
    public class SvgImageView : View, IComponent, IDisposable
    {
        /// <summary>
        /// Tag for the error entries written with Android's Log, which are kept apart from the
        /// trace output that goes through logger.
        /// </summary>
        public const string LogTag = "svg";

        /// <summary>
        ///     Image shown when the svg could not be loaded.
        /// </summary>
        private const string NotFoundSvg =
            "string:\r<svg viewBox=\"0 0 16.002 16.002\">\r\n" +
            "\t<path fill=\"#ff0002\" d=\"m8 0c-3.1461-.043511-6.1794 1.9794-7.3713 4.887-1.2444 2.8567-.60001 6.4054 1.5804 8.6341 2.0982 2.2587 5.5554 3.0825 8.4502 2.0285 3.001-1.0192 5.2127-3.9676 5.3313-7.1378.199-3.0815-1.588-6.1609-4.348-7.5366-1.122-.57663-2.3819-.87752-3.643-.8756z\"/>\r\n" +
            "\t<path fill=\"#fff\" d=\"m12.99 10.677c-.772.771-1.543 1.542-2.315 2.313-.8913-.892-1.7827-1.784-2.674-2.676-.8917.892-1.7833 1.784-2.675 2.676-.7713-.771-1.5427-1.542-2.314-2.313.892-.8927 1.784-1.7853 2.676-2.678-.892-.8913-1.784-1.7827-2.676-2.674.7713-.771 1.5427-1.542 2.314-2.313.8917.8913 1.7833 1.7827 2.675 2.674l2.674-2.674c.77167.771 1.5433 1.542 2.315 2.313l-2.676 2.674c.892.89267 1.784 1.7853 2.676 2.678z\"/>\r\n" +
            "\t<g>\r\n" +
            "\t\t<path d=\"m4.0446 3.962.35742-.03125c.016927.14323.056315.26074.11816.35254.061848.091797.15788.16602.28809.22266.13021.056641.27669.084961.43945.084961.14453 3e-7.27213-.021484.38281-.064453.1106-.043.1929-.1019.247-.1768.054-.0748.081-.1565.081-.2451 0-.0898-.026-.1683-.0781-.2353-.0521-.0671-.138-.1234-.2578-.169-.0768-.0299-.2467-.0765-.5098-.1396-.263-.0632-.4472-.1227-.5527-.1787-.1367-.0716-.2386-.1605-.3057-.2666-.067-.1062-.1005-.225-.1005-.3565 0-.1445.041-.2796.123-.4053.082-.1256.2018-.221.3594-.2861.15755-.065101.33268-.097653.52539-.097656.21224.0000029.39941.034183.56152.10254.16211.068362.28678.16895.37402.30176.087237.13281.13411.28321.14062.45117l-.3632.0274c-.0196-.181-.0857-.3177-.1983-.4102-.1126-.0924-.279-.1387-.499-.1387-.2292 0-.3962.042-.501.126s-.1572.1852-.1572.3037c-7e-7.10287.037109.1875.11133.25391.072916.066408.26335.13444.57129.2041.30794.069663.5192.13054.63379.18262.16666.076824.28971.17415.36914.29199.079425.11784.11914.25358.11914.40723-.0000025.15234-.043622.2959-.13086.43066-.0871.1348-.2125.2396-.3759.3145s-.3473.1123-.5517.1123c-.2591 0-.4763-.0378-.6514-.1133s-.3125-.1891-.4121-.3408-.152-.3232-.1572-.5147z\"/>\r\n" +
            "\t\t<path d=\"m7.6637 4.882-1.1094-2.8633h.41016l.74414 2.0801c.059895.16667.11002.32292.15039.46875.044269-.15625.095702-.3125.1543-.46875l.77344-2.0801h.38672l-1.1211 2.8633z\"/>\r\n" +
            "\t\t<path d=\"m10.857 3.7589v-.33594l1.2129-.00195v1.0625c-.1862.14844-.37826.26009-.57617.33496-.19792.07487-.40104.1123-.60938.1123-.28125 0-.53678-.060221-.7666-.18066-.23-.1204-.4035-.2946-.5207-.5224-.1172-.2279-.1758-.4825-.1758-.7637-3e-7-.27864.058268-.53874.1748-.78027.11654-.24153.28418-.4209.50293-.53809.21875-.11718.4707-.17578.75586-.17578.20703.0000029.3942.033532.56152.10059.16732.06706.2985.16048.39355.28027s.16732.27604.2168.46875l-.3418.09375c-.04297-.14583-.09636-.26041-.16016-.34375-.0638-.083331-.15495-.15006-.27344-.2002-.11849-.050128-.25-.075193-.39453-.075195-.17318.0000026-.32292.02637-.44922.079102-.1263.052737-.22819.12207-.30566.20801-.07748.08594-.1377.18034-.18066.2832-.072917.17709-.10938.36914-.10938.57617-6e-7.25521.043945.46875.13184.64062.087889.17188.21582.29948.38379.38281.16797.083334.34635.125.53516.125.16406 3e-7.32422-.031575.48047-.094727.15625-.063151.27474-.13053.35547-.20215v-.5332z\"/>\r\n" +
            "\t\t<path d=\"m5.1456 8.9503v-2.0742h.31641v.29492c.1524-.2279.3724-.3418.6602-.3418.125.0000022.23991.022463.34473.067383.10482.044924.18327.10384.23535.17676.052081.072919.08854.15951.10938.25977.013019.065106.019529.17904.019531.3418v1.2754h-.35156v-1.2617c.0001-.1434-.0136-.2505-.0409-.3214-.0273-.071-.0758-.1276-.1455-.17-.0697-.0423-.1514-.0634-.2451-.0634-.1498 0-.279.0475-.3877.1425-.1087.0951-.1631.2754-.1631.5411v1.1328z\"/>\r\n" +
            "\t\t<path d=\"m7.2413 7.9132c0-.3842.1068-.6687.3204-.8536.1783-.1536.3958-.2304.6523-.2304.28515.0000022.51823.093427.69922.28027.18099.18685.27148.44499.27148.77441-.000002.26693-.040041.47689-.12012.62988-.0801.1529-.1966.2718-.3496.3564s-.32.1269-.501.1269c-.2904 0-.5251-.0931-.7041-.2793-.179-.1861-.2686-.4544-.2686-.8046zm.36133 0c-5e-7.26563.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448 2e-7.31966-.066406.43555-.19922.116-.1328.174-.3353.174-.6075 0-.2565-.0583-.4508-.1748-.583-.1166-.1321-.2614-.1982-.4346-.1982-.17578.0000019-.32162.065757-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n" +
            "\t\t<path d=\"m10.366 8.6358.05078.31055c-.09896.020833-.1875.03125-.26562.03125-.1276 0-.22656-.020182-.29688-.060547-.0698-.0404-.1193-.0935-.1479-.1592-.0287-.0658-.043-.2041-.043-.4151v-1.1934h-.25781v-.27344h.25781v-.51367l.34961-.21094v.72461h.35352v.27344h-.35352v1.2129c-.000001.10026.0062.16471.01856.19336.01237.028646.03255.051433.06055.068359.02799.016927.06803.025391.12012.025391.03906 3e-7.09049-.00456.1543-.013672z\"/>\r\n" +
            "\t\t<path d=\"m3.1955 13.086v-1.8008h-.31055v-.27344h.31055v-.2207c-4e-7-.13932.012369-.24284.037109-.31055.033854-.09114.093424-.16504.17871-.22168s.20475-.08496.3584-.08496c.098957.000003.20833.01172.32812.03516l-.052734.30664c-.072918-.01302-.14193-.01953-.20703-.01953-.10677.000003-.18229.02279-.22656.06836-.044272.04557-.066407.13086-.066406.25586v.19141h.4043v.27344h-.4043v1.8008z\"/>\r\n" +
            "\t\t<path d=\"m4.09 12.049c-1e-7-.38411.10677-.66862.32031-.85352.17838-.15364.39583-.23047.65234-.23047.28515.000002.51823.09343.69922.28027.18099.18685.27148.44499.27148.77441-.0000021.26693-.040041.47689-.12012.62988-.08008.153-.19662.27181-.34961.35644-.153.08463-.31999.12695-.50098.12695-.29037 0-.52507-.0931-.7041-.2793-.179-.185-.2685-.453-.2685-.804zm.36133 0c-4e-7.26562.057942.46452.17383.59668.11588.13216.26172.19824.4375.19824.17448.000001.31966-.06641.43555-.19922.11588-.13281.17383-.33529.17383-.60742-.0000017-.25651-.05827-.45084-.1748-.58301-.11654-.13216-.26139-.19824-.43457-.19824-.17578.000002-.32162.06576-.4375.19727-.11589.13151-.17383.33008-.17383.5957z\"/>\r\n" +
            "\t\t<path d=\"m7.8068 13.086v-.30469c-.16146.23438-.38086.35156-.6582.35156-.1224 0-.23665-.02344-.34277-.07031s-.1849-.10579-.23633-.17676c-.051433-.07096-.087565-.15788-.1084-.26074-.014323-.06901-.021485-.17838-.021484-.32812v-1.2852h.35156v1.1504c-6e-7.18359.00716.30729.021484.37109.022135.09245.06901.16504.14062.21777.071614.05274.16016.0791.26562.0791.10547 0 .20443-.02702.29688-.08106.092446-.05404.15788-.1276.19629-.2207s.057616-.22819.057617-.40527v-1.1113h.35156v2.0742z\"/>\r\n" +
            "\t\t<path d=\"m8.674 13.086v-2.0742h.31641v.29492c.15234-.22786.37239-.3418.66016-.3418.125.000002.23991.02246.34473.06738s.18327.10384.23535.17676.08854.15951.10938.25977c.01302.06511.01953.17904.01953.3418v1.2754h-.35156v-1.2617c-.000002-.14323-.013673-.25032-.041016-.32129-.027345-.07096-.075848-.1276-.14551-.16992-.069663-.04232-.15137-.06347-.24512-.06348-.14974.000002-.27897.04753-.3877.14258-.10872.09505-.16309.27539-.16309.54102v1.1328z\"/>\r\n" +
            "\t\t<path d=\"m12.246 13.086v-.26172c-.13151.20573-.32487.30859-.58008.30859-.16537 0-.31738-.04557-.45606-.13672-.13867-.09114-.24609-.21842-.32227-.38184-.07617-.16341-.11426-.35124-.11426-.56348 0-.20703.03451-.39486.10352-.56348s.17253-.29785.31055-.3877c.13802-.08984.29232-.13476.46289-.13477.125.000002.23633.02637.33398.0791.09765.05274.17708.12142.23828.20606v-1.0273h.34961v2.8633zm-1.1113-1.0352c-.000001.26563.05599.46419.16797.5957s.24414.19727.39648.19726c.15364.000001.28418-.06283.3916-.18848s.16113-.31738.16113-.5752c-.000001-.28385-.05469-.49219-.16406-.625-.10938-.13281-.24414-.19922-.4043-.19922-.15625.000002-.28678.0638-.3916.19141s-.15723.32878-.15723.60352z\"/>\r\n" +
            "\t</g>\r\n" +
            "</svg>\r\n";

        /// <summary>
        /// Each instance takes the next number as svgId is initialized, so the first view gets 1,
        /// the next 2, and so on. The id only labels log lines and the trace overlay in OnDraw.
        /// </summary>
        private static int lastSvgId = 1;
        private readonly int svgId = lastSvgId++;

        /// <summary>
        /// Handed to each drawable when SvgFactory creates it, and pushed into existing
        /// SvgPictureDrawable instances whenever FillMode changes.
        /// </summary>
        private SvgFillMode fillMode;

        /// <summary>
        ///     Drawable we use to draw the image.
        /// </summary>
        private Drawable imageDrawable;

        /// <summary>
        /// Trace messages are passed as lambdas together with this view's traceEnabled flag.
        /// PreInit also takes the flag's starting value from this logger.
        /// </summary>
        private ILogger logger = Config.NativeLogger;

        /// <summary>
        /// A Handler built without a Looper argument binds to the looper of the thread that runs
        /// the static constructor. The ImageDrawable setter and InvalidateDrawable post their
        /// layout and redraw work to it.
        /// </summary>
        private static readonly Handler MainThreadHandler;

        private ISite site;

        private bool traceEnabled;

        /// <summary>
        /// FinishInit cancels this source and replaces it on every call, so each load watches its
        /// own token and a load that has been superseded drops its results. Dispose cancels the
        /// current one.
        /// </summary>
        private CancellationTokenSource cancelSource = new CancellationTokenSource();

        private string colorMapping;

        private string colorMappingSelected;
        /// <summary>
        /// Kept exclusive with svg by the setters: Svg resets this to 0 and SetSvg sets svg to
        /// null. A value of 0 means there is no resource.
        /// </summary>
        private int svgRawResourceId;

        private string svg;

        static SvgImageView()
        {
            MainThreadHandler = new Handler();
#pragma warning disable 618
            // Warning 618 flags use of an obsolete member. It is silenced only around this library
            // setup call, which runs once, before the first instance is built.
            Setup.InitSvgLib();
#pragma warning restore 618
        }

        /// <summary>
        /// The Xamarin runtime uses this constructor to wrap an existing Java object. It applies
        /// the defaults but reads no XML attributes and starts no load.
        /// </summary>
        public SvgImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            PreInit();
        }

        public SvgImageView(Context context)
            : base(context)
        {
            PreInit();
        }

        /// <summary>
        /// The inflation constructors apply the defaults first and then read the XML attributes,
        /// and the attribute reading ends with a load.
        /// </summary>
        public SvgImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            PreInit();
            Init(context, attrs);
        }

        public SvgImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            PreInit();
            Init(context, attrs);
        }

        public SvgImageView(Context context, IAttributeSet attrs, int defStyle, int defStyleRes)
            : base(context, attrs, defStyle, defStyleRes)
        {
            PreInit();
            Init(context, attrs);
        }

        public SvgImageView(Context context, string svgString, string colorMappingString = null,
            string colorMappingSelectedString = null)
            : base(context)
        {
            PreInit();
            // The fields are assigned directly so that nothing reloads yet. The Svg setter then
            // starts a single load with both mappings already in place.
            colorMapping = colorMappingString;
            colorMappingSelected = colorMappingSelectedString;
            Svg = svgString;
        }

        /// <summary>
        /// When false, or while the view is hosted in design mode, FinishInit loads on the calling
        /// thread. Views inflated from XML default to true through Init.
        /// </summary>
        [Browsable(true)]
        public bool IsLoadAsync { get; set; }

        /// <summary>
        ///     Gets the intrinsic width of the currently drawable image. This returns the width the view should
        ///     have to draw all of the image in its original form.
        /// </summary>
        [Browsable(true)]
        public int DrawableWidth { get; private set; }

        /// <summary>
        ///     Gets the intrinsic height of the currently drawable image. This returns the height the view should
        ///     have to draw all of the image in its original form.
        /// </summary>
        [Browsable(true)]
        public int DrawableHeight { get; private set; }

        /// <summary>
        ///     Gets/Sets a value indicating whether the selected drawable is shown while the view is pressed.
        /// </summary>
        [Browsable(true)]
        public bool IsHighlightOnPressedEnabled { get; set; }

        /// <summary>
        ///     Gets/Sets whether this view is selectable.
        /// </summary>
        [Browsable(true)]
        public bool IsSelectionEnabled { get; set; }

        /// <summary>
        /// Setting the site only stores it and logs it. FinishInit and FinishInitInternal later
        /// read Site.DesignMode to choose a synchronous load and the designer fallback renderer.
        /// </summary>
        public ISite Site
        {
            get { return site; }
            set
            {
                site = value;
                logger.Trace(() => $"ISite set. DesignMode:{value?.DesignMode}");
            }
        }

        /// <summary>
        ///     Verbose logging of svg events
        /// </summary>
        [Browsable(true)]
        public bool TraceEnabled
        {
            get { return traceEnabled; }
            set
            {
                // Pushes the flag into both current drawables when they are SvgPictureDrawable
                // instances. Drawables built later receive it in FinishInitInternal.
                traceEnabled = value;
                if (imageDrawable is SvgPictureDrawable)
                    (imageDrawable as SvgPictureDrawable).TraceEnabled = value;
                if (ImageSelectedDrawable is SvgPictureDrawable)
                    (ImageSelectedDrawable as SvgPictureDrawable).TraceEnabled = value;
            }
        }

        /// <summary>
        /// Fill mode
        /// </summary>
        [Browsable(true)]
        public SvgFillMode FillMode
        {
            get { return fillMode; }
            set
            {
                // Changes the existing drawables in place and redraws without reloading. Unlike
                // the color mappings, it does not go through UpdateSvg.
                fillMode = value;
                if (imageDrawable is SvgPictureDrawable)
                    (imageDrawable as SvgPictureDrawable).FillMode = value;
                if (ImageSelectedDrawable is SvgPictureDrawable)
                    (ImageSelectedDrawable as SvgPictureDrawable).FillMode = value;
                Invalidate();
            }
        }

        /// <summary>
        ///     Colors contained in the image will be replaced by
        ///     colors contained in this string [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*
        /// </summary>
        [Browsable(true)]
        public string ColorMapping
        {
            get { return colorMapping; }
            set
            {
                // Any assignment, even of the same value, rebuilds both drawables from the source,
                // because the view passes a mapper to SvgFactory only when it creates drawables.
                colorMapping = value;
                UpdateSvg();
            }
        }

        /// <summary>
        ///     Colors contained in the image will be replaced by
        ///     colors contained in this string [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*
        ///     when this view is selected and selection is enabled
        /// </summary>
        [Browsable(true)]
        public string ColorMappingSelected
        {
            get { return colorMappingSelected; }
            set
            {
                // Also rebuilds the normal drawable, since UpdateSvg always reloads both.
                colorMappingSelected = value;
                UpdateSvg();
            }
        }

        /// <summary>
        ///     Svg string
        /// </summary>
        [Browsable(true)]
        public string Svg
        {
            get { return svg; }
            set
            {
                svg = value;
                // Resetting the resource id makes the string the only source. A null value then
                // leads UpdateSvg to clear the drawables.
                svgRawResourceId = 0;
                UpdateSvg();
            }
        }

        private void UpdateSvg()
        {
            // When a source is set, the full load runs. Otherwise FinishInit cancels a running load,
            // detaches and disposes both drawables and leaves the view empty.
            FinishInit(Context);
        }

        public Drawable ImageDrawable
        {
            get { return imageDrawable; }
            private set
            {
                // Assigning the same instance does nothing, so no redundant layout pass gets
                // posted.
                if (imageDrawable != value)
                {
                    // The size is captured before UpdateDrawable overwrites DrawableWidth and
                    // DrawableHeight.
                    int oldWidth = DrawableWidth;
                    int oldHeight = DrawableHeight;
                    UpdateDrawable(value);
                    // create a post so that other height/width events are handled first
                    MainThreadHandler.PostAtFrontOfQueue(() =>
                    {
                        // Reads the cached size at the time the post runs. Layout is requested
                        // when a non-null drawable's width differs from the old width, or when the
                        // height differs; otherwise the view only redraws. For example, replacing
                        // a 24x24 image with a 48x48 one relayouts, while replacing it with
                        // another 24x24 one only redraws.
                        if (value != null && oldWidth != DrawableWidth || oldHeight != DrawableHeight)
                            RequestLayout();
                        else
                            Invalidate();
                    });
                }
            }
        }

        /// <summary>
        /// The public setter only stores the reference. This drawable gets no callback, and only
        /// ConfigureBounds gives it bounds.
        /// </summary>
        public Drawable ImageSelectedDrawable { get; set; }

        /// <summary>
        ///     Sets the source resource to use for this
        /// </summary>
        public bool SetSvg(Context context, int svgRawResourceId, string colorMappingString = null,
            string colorMappingSelectedString = null)
        {
            // Null mappings clear any earlier ones, and clearing svg makes the resource id the
            // source. The method always returns true and loads with the given context rather than
            // the view's own.
            colorMapping = colorMappingString;
            colorMappingSelected = colorMappingSelectedString;
            svg = null;
            this.svgRawResourceId = svgRawResourceId;
            FinishInit(context);
            return true;
        }

        private void PreInit()
        {
            IsHighlightOnPressedEnabled = true;
            IsSelectionEnabled = true;
            // These defaults run before any XML attributes are read, so Init can still override
            // trace, load mode and fill mode.
            traceEnabled = logger.TraceEnabled;
            SetLayerType(Android.Views.LayerType.Software, null);
        }

        private void Init(Context context, IAttributeSet attrs)
        {
            // The same svg attribute is read both as a resource id and as a string.
            // FinishInitInternal loads from the string whenever it is not blank and falls back to
            // the id otherwise.
            using (TypedArray a = context.ObtainStyledAttributes(attrs, Resource.Styleable.SvgImageView))
            {
                svgRawResourceId = a.GetResourceId(Resource.Styleable.SvgImageView_svg, 0);
                svg = a.GetString(Resource.Styleable.SvgImageView_svg);
                colorMapping = a.GetString(Resource.Styleable.SvgImageView_colorMapping);
                colorMappingSelected = a.GetString(Resource.Styleable.SvgImageView_colorMappingSelected);
                // TraceEnabled and FillMode are set through their properties. With no drawables
                // yet, the setters only store the values, and FillMode also invalidates.
                TraceEnabled = a.GetBoolean(Resource.Styleable.SvgImageView_traceEnabled, false);
                IsLoadAsync = a.GetBoolean(Resource.Styleable.SvgImageView_loadAsync, true);
                // The integer attribute is cast straight to SvgFillMode and is 0 when the
                // attribute is absent.
                FillMode = (SvgFillMode) a.GetInteger(Resource.Styleable.SvgImageView_fillMode, 0);
                a.Recycle();
            }
            // Runs even when both sources are empty. FinishInit then only invalidates.
            FinishInit(context);
        }

        private void FinishInit(Context context)
        {
            logger.Trace(() =>
            $"svg{svgId} FinishInit load from {(!string.IsNullOrWhiteSpace(svg) ? "string" : "resource")}. {svg} {svgRawResourceId}", traceEnabled);


            // Cancelling first makes any running load see its token as cancelled and skip
            // assigning drawables, so only the newest request shows. The new source is kept in a
            // local so the lambda keeps this load's token even after a later call replaces the
            // field.
            cancelSource.Cancel();
            var myCancelSource = cancelSource = new CancellationTokenSource();
            var cancel = myCancelSource.Token;

            // Each old drawable is detached through its setter before it is disposed, so neither
            // field still refers to it at the time of disposal.
            var d = imageDrawable;
            if (d != null)
            {
                ImageDrawable = null;
                d.Dispose();
            }
            d = ImageSelectedDrawable;
            if (d != null)
            {
                ImageSelectedDrawable = null;
                d.Dispose();
            }

            // With no source the view stays empty.
            if (svg == null && svgRawResourceId == 0)
            {
                Invalidate();
                return;
            }

            Action loadAction = () =>
            {
                // Runs on a worker thread when the load is async, so the setters below can be
                // reached off the UI thread. The ImageDrawable setter hands its layout work to
                // MainThreadHandler.
                var drawables = FinishInitInternal(context, cancel);
                if (!cancel.IsCancellationRequested)
                    if (drawables != null)
                    {
                        // The selected drawable is assigned first because the ImageDrawable setter
                        // calls ConfigureBounds, which sizes ImageSelectedDrawable too. In the
                        // reverse order, the selected image would keep empty bounds until the next
                        // size change.
                        ImageSelectedDrawable = drawables.Item2;
                        ImageDrawable = drawables.Item1;
                    }
                    else
                    {
                        // A null result from FinishInitInternal (exception, null drawable or
                        // invalid source) falls back to the built-in NotFoundSvg, rendered with no
                        // context and no color mapper. If the normal factory returns null, the
                        // designer renderer tries at the view's current size. Both state slots
                        // then share this one drawable.
                        var notFound = SvgFactory.GetDrawable(null, NotFoundSvg, cancel, (ISvgColorMapper) null, fillMode)
                                       ?? SvgFactory.GetDrawableForDesigner(null, NotFoundSvg, Width, Height, cancel, null,
                                           fillMode);
                        if (!cancel.IsCancellationRequested && notFound != null)
                        {
                            ImageSelectedDrawable = notFound;
                            ImageDrawable = notFound;
                        }
                    }
            };
            // Design mode always loads inline. The continuation runs on the synchronization
            // context captured here and redraws only if this load has not been superseded.
            if (IsLoadAsync && Site?.DesignMode != true)
                Task.Run(() => loadAction()).ContinueWith(t =>
                {
                    if (!cancel.IsCancellationRequested)
                        Invalidate();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            else
            {
                // The synchronous path loads and redraws on the caller's thread.
                loadAction();
                Invalidate();
            }
        }

        /// <summary>
        /// Builds the normal drawable and, only when a selected mapping parses, a second one from
        /// the same source. It returns null on failure or cancellation, and the caller tells the
        /// two apart by checking the token.
        /// </summary>
        private Tuple<Drawable, Drawable> FinishInitInternal(Context context, CancellationToken cancel)
        {
            logger.Trace(() => $"svg{svgId} FinishInitInternal {svg} {svgRawResourceId}", traceEnabled);

            Drawable image = null;
            Drawable imageSelected = null;
            ISvgColorMapper colorMapper = null;
            // A malformed mapping is logged and treated as absent: the normal image loads with a
            // null mapper, and the selected image is not built at all.
            if (colorMapping != null)
            {
                try
                {
                    colorMapper = SvgColorMapperFactory.FromString(colorMapping);
                }
                catch
                {
                    Log.Error(LogTag,
                        $"svg{svgId} Invalid colorMapper. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {colorMapping}");
                }
            }
            ISvgColorMapper colorMapperForSelected = null;
            if (colorMappingSelected != null)
            {
                try
                {
                    colorMapperForSelected = SvgColorMapperFactory.FromString(colorMappingSelected);
                }
                catch
                {
                    Log.Error(LogTag,
                        $"svg{svgId} Invalid colorMapperSelected. Should be [(old)AARRGGBB=(new)AARRGGBB][;AARRGGBB=AARRGGBB]*. Is {colorMappingSelected}");
                }
            }

            try
            {
                image = !string.IsNullOrWhiteSpace(svg)
                    ? SvgFactory.GetDrawable(context, svg, cancel, colorMapper, fillMode)
                    : SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMapper, fillMode);
                // The designer fallback exists only for string sources in design mode. Resource
                // ids have no second renderer.
                if (image == null)
                    if (Site?.DesignMode == true && !string.IsNullOrWhiteSpace(svg) && !cancel.IsCancellationRequested)
                        image = SvgFactory.GetDrawableForDesigner(context, svg, Width, Height, cancel, colorMapper,
                            fillMode);
                // Checked again after the factory calls, so a superseded load returns before
                // building the selected drawable.
                if (image == null || cancel.IsCancellationRequested)
                    return null;
                // Tagging with svgId lets traces from the drawable be matched to this view.
                if (image is SvgPictureDrawable)
                {
                    var img = image as SvgPictureDrawable;
                    img.TraceEnabled = TraceEnabled;
                    img.SvgId = svgId;
                }
                // When the selected mapping is missing or invalid, or the factory returns null for
                // it, imageSelected stays null and OnDraw uses the normal drawable in every state.
                if (colorMapperForSelected != null)
                {
                    imageSelected = !string.IsNullOrWhiteSpace(svg)
                        ? SvgFactory.GetDrawable(context, svg, cancel, colorMapperForSelected, fillMode)
                        : SvgFactory.GetDrawable(context, svgRawResourceId, cancel, colorMapperForSelected, fillMode);
                    if (cancel.IsCancellationRequested)
                        return null;
                    if (imageSelected is SvgPictureDrawable)
                    {
                        var img = imageSelected as SvgPictureDrawable;
                        img.TraceEnabled = TraceEnabled;
                        img.SvgId = svgId;
                    }
                }
            }
            catch (System.Exception x)
            {
                // Any exception thrown while loading is logged with both sources and becomes a
                // null result, which makes the caller show NotFoundSvg.
                Log.Error(LogTag,
                    $"svg{svgId} Exception parsing content of id={svgRawResourceId}, svg={svg}: {x.Message}: {x.StackTrace}");
                return null;
            }

            return Tuple.Create(image, imageSelected);
        }

        /// <summary>
        /// Claims both drawables for this view, so the View machinery accepts invalidation and
        /// scheduling requests from either one.
        /// </summary>
        protected override bool VerifyDrawable(Drawable who)
        {
            return imageDrawable == who || ImageSelectedDrawable == who || base.VerifyDrawable(who);
        }

        public override void InvalidateDrawable(Drawable drawable)
        {
            // only touch our drawable from the thread running the event loop
            if (imageDrawable == drawable || ImageSelectedDrawable == drawable)
            {
                // For the view's own drawables, the redraw is posted to MainThreadHandler when the
                // view's Handler is a different object. Drawables that are not this view's go to
                // the base implementation.
                if (Handler != MainThreadHandler)
                    MainThreadHandler.Post(Invalidate);
            }
            else
                base.InvalidateDrawable(drawable);
        }

        /// <summary>
        /// Disposal is left to callers. This method only moves the callback and any scheduled work
        /// from the old drawable to the new one.
        /// </summary>
        private void UpdateDrawable(Drawable d)
        {
            if (imageDrawable != null)
            {
                imageDrawable.SetCallback(null);
                UnscheduleDrawable(imageDrawable);
            }

            imageDrawable = d;

            if (d != null)
            {
                d.SetCallback(this);
                // A stateful drawable receives the view's current pressed and selected state at
                // once instead of waiting for the next state change.
                if (d.IsStateful)
                    d.SetState(GetDrawableState());
                // The cached size drives OnMeasure and the relayout check posted by the
                // ImageDrawable setter.
                DrawableWidth = d.IntrinsicWidth;
                DrawableHeight = d.IntrinsicHeight;

                // Bounds are applied at once when the view already has a size. Before layout,
                // ConfigureBounds returns early and OnSizeChanged sets the bounds later.
                ConfigureBounds(Width, Height);
            }
            else
            {
                // -1 marks that no drawable is set. OnMeasure writes the same value when it finds
                // none.
                DrawableWidth = DrawableHeight = -1;
            }
        }

        /// <summary>
        ///     When an image is attached, we try to scale it to match the dimensions
        ///     of the SvgImageView, while maintaining the intrinsic image aspect ratio.
        ///     Still, if the SvgImageView has 1:1 aspect ratio and image is super wide,
        ///     image must be clipped in order to maintain the ratio.
        ///     This method aligns SvgImageView aspect ratio to that of an image, so that once
        ///     this method finished the SvgImageView size matches perfectly with the actual image.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int widthSize;
            int heightSize;

            int w;
            int h;

            // Desired aspect ratio of the view's contents (not including padding)
            float desiredAspect = float.NaN;

            // We are allowed to change the view's width
            bool resizeWidth = false;

            // We are allowed to change the view's height
            bool resizeHeight = false;

            if (imageDrawable == null)
            {
                // If no image, can't do anything. Use intrinsic size to apply minimum and maximum criterias.
                DrawableWidth = DrawableHeight = -1;
                w = h = 0;
            }
            else
            {
                // Get image intrinsic dimensions
                w = DrawableWidth;
                h = DrawableHeight;
                // An intrinsic size of 0 or -1 becomes 1 so the ratio below never divides by zero.
                // For example, a drawable reporting -1 x 50 gets an aspect of 1/50.
                if (w <= 0)
                    w = 1;
                if (h <= 0)
                    h = 1;

                // We are supposed to adjust view bounds to match the aspect
                // ratio of our drawable. See if that is possible.
                MeasureSpecMode widthMeasureSpecMode = MeasureSpec.GetMode(widthMeasureSpec);
                MeasureSpecMode heightMeasureSpecMode = MeasureSpec.GetMode(heightMeasureSpec);

                // Only an Exactly spec pins a dimension. AtMost and Unspecified leave room to
                // adjust that dimension to the aspect ratio.
                resizeWidth = widthMeasureSpecMode != MeasureSpecMode.Exactly;
                resizeHeight = heightMeasureSpecMode != MeasureSpecMode.Exactly;

                desiredAspect = (float) w/h;
            }

            int pleft = PaddingLeft;
            int pright = PaddingRight;
            int ptop = PaddingTop;
            int pbottom = PaddingBottom;

            bool done = false;

            if (resizeWidth || resizeHeight)
            {
                // See what our actual dimensions are. If we have no image, we have no padding, and we'll
                // use the requested min/max dimensions
                widthSize = ResolveAdjustedSize(w + pleft + pright, int.MaxValue, widthMeasureSpec);
                // Starts from the intrinsic size plus padding, clamped by each spec.
                heightSize = ResolveAdjustedSize(h + ptop + pbottom, int.MaxValue, heightMeasureSpec);

                // Adjusts only when the content ratio differs from the drawable's. Width is tried
                // first, and height is tried only if the width attempt did not fit.
                if (!float.IsNaN(desiredAspect) &&
                    Math.Abs((float) (widthSize - pleft - pright)/(heightSize - ptop - pbottom) - desiredAspect) >
                    float.Epsilon)
                {
                    // Try adjusting width to be proportional to height
                    if (resizeWidth)
                    {
                        // Example: a drawable of 100x50 (aspect 2), width AtMost 300, height
                        // Exactly 200, no padding. The sizes start at 100x200, newWidth = 2*200 =
                        // 400 is re-resolved to 300, and since 400 is more than 300 the view ends
                        // up 300x200.
                        int newWidth = (int) (desiredAspect*(heightSize - ptop - pbottom)) + pleft + pright;
                        // Allow the width to outgrow its original estimate if height is fixed.
                        if (!resizeHeight)
                            widthSize = ResolveAdjustedSize(newWidth, int.MaxValue, widthMeasureSpec);

                        if (newWidth <= widthSize)
                        {
                            widthSize = newWidth;
                            done = true;
                        }
                    }

                    // Try adjusting height to be proportional to width
                    if (!done && resizeHeight)
                    {
                        // Example: width Exactly 300 and height AtMost 1000 give starting sizes of
                        // 300x50. Then newHeight = 300/2 = 150, it resolves to 150, and the view
                        // becomes 300x150.
                        int newHeight = (int) ((widthSize - pleft - pright)/desiredAspect) + ptop + pbottom;
                        // Allow the height to outgrow its original estimate if width is fixed.
                        if (!resizeWidth)
                            heightSize = ResolveAdjustedSize(newHeight, int.MaxValue, heightMeasureSpec);

                        if (newHeight <= heightSize)
                            heightSize = newHeight;
                    }
                }
            }
            else
            {
                /* We are either don't want to preserve the drawables aspect ratio,
                 or we are not allowed to change view dimensions. Just measure in
                 the normal way.*/
                w += pleft + pright;
                // This branch is also taken when no drawable is set, since both resize flags stay
                // false. The size then comes only from padding, the suggested minimum and the
                // spec.
                h += ptop + pbottom;

                w = Math.Max(w, SuggestedMinimumWidth);
                h = Math.Max(h, SuggestedMinimumHeight);

                widthSize = ResolveSize(w, widthMeasureSpec);
                heightSize = ResolveSize(h, heightMeasureSpec);
            }

            logger.Trace(() => $"svg{svgId} MeasuredDimension : w={widthSize}, h={heightSize}", traceEnabled);

            SetMeasuredDimension(widthSize, heightSize);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            logger.Trace(() => $"svg{svgId} SvgImageView OnSizeChanged {w} x {h}", traceEnabled);
            ConfigureBounds(w, h);
        }

        /// <summary>
        /// Example: a desired 400 under AtMost 300 gives 300, under Exactly 200 gives 200, and
        /// under Unspecified stays 400. Every call site passes int.MaxValue as maxSize, so the
        /// first Min changes nothing there.
        /// </summary>
        private int ResolveAdjustedSize(int desiredSize, int maxSize, int measureSpec)
        {
            desiredSize = Math.Min(desiredSize, maxSize);

            int result = desiredSize;
            MeasureSpecMode specMode = MeasureSpec.GetMode(measureSpec);
            int specSize = MeasureSpec.GetSize(measureSpec);

            switch (specMode)
            {
                case MeasureSpecMode.Exactly:
                    result = specSize;
                    break;
                case MeasureSpecMode.AtMost:
                    result = Math.Min(desiredSize, specSize);
                    break;
                case MeasureSpecMode.Unspecified:
                    result = desiredSize;
                    break;
            }

            return result;
        }

        private void ConfigureBounds(int w, int h)
        {
            // A width or height of zero means the view has not been laid out yet. OnSizeChanged
            // calls this again once it has a size.
            if (imageDrawable == null || w == 0 || h == 0)
                return;
            
            var vwidth = w 
                - PaddingLeft 
                - PaddingRight;
            var vheight = h 
                - PaddingTop 
                - PaddingBottom;
            // Both drawables fill the content box inside the padding. For example, a 200x100 view
            // with 10px padding on each side gets bounds (10,10)-(190,90).
            imageDrawable.SetBounds(PaddingLeft, PaddingTop, PaddingLeft + vwidth, PaddingTop + vheight);
            ImageSelectedDrawable?.SetBounds(PaddingLeft, PaddingTop, PaddingLeft + vwidth, PaddingTop + vheight);
            logger.Trace(() => $"svg{svgId} ConfigureBounds {vwidth}x{vheight}", traceEnabled);
        }

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // On hardware-accelerated windows below API level 23, the software layer type set in
            // PreInit is applied again after attach.
            if (IsHardwareAccelerated && (int) Android.OS.Build.VERSION.SdkInt < 23)
                SetLayerType(Android.Views.LayerType.Software, null);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The selected drawable is used only if it exists and the view is either pressed with
            // highlighting enabled or selected with selection enabled. Otherwise the normal
            // drawable is drawn.
            Drawable img = ImageSelectedDrawable != null
                           && ((Pressed && IsHighlightOnPressedEnabled)
                               || (Selected && IsSelectionEnabled))
                ? ImageSelectedDrawable
                : imageDrawable;

            logger.Trace(
                () =>
                    $"svg{svgId} Draw bounds:{img?.Bounds.Width()}x{img?.Bounds.Height()}, view size:{Width}x{Height}, {DrawableWidth}x{DrawableHeight} {svg} {svgRawResourceId}", traceEnabled);
            // A drawable reporting zero intrinsic width or height is not drawn. The value -1,
            // meaning no drawable, passes this check, and the null-conditional call then draws
            // nothing.
            if (DrawableWidth != 0 && DrawableHeight != 0)
            {
                canvas.DrawColor(Color.Transparent);
                img?.Draw(canvas);
            }
            // The trace overlay paints svgId near the top-left of the clip so log lines can be
            // matched to the view on screen. Save and Restore keep the translation out of any
            // later drawing on the canvas.
            if (TraceEnabled)
            {
                var idText = $"{svgId}";
                var paint = new TextPaint
                {
                    Color = Color.Wheat,
                    TextSize = 24f,
                    StrokeWidth = 4f,
                };
                var textLayout = new StaticLayout(idText, paint, canvas.Width, Layout.Alignment.AlignNormal,
                    1f, 0f, false);
                canvas.Save();
                Rect clipBounds = new Rect();
                canvas.GetClipBounds(clipBounds);
                canvas.Translate(clipBounds.Left + 10, clipBounds.Top + 20);
                textLayout.Draw(canvas);
                canvas.Restore();
            }
        }

        /// <summary>
        /// Returning -1 tells layouts that this view has no text baseline to align on.
        /// </summary>
        public override int Baseline => -1;

        #region ViewGroup and View overridden methods

        /// <summary>
        ///     Gets/Sets whether the view is currently pressed or not.
        ///     <p />
        ///     Note, for an explanation about the camelCasing refer:
        ///     http://developer.android.com/reference/android/view/View.html#isPressed%28%29
        /// </summary>
        public override bool Pressed
        {
            get { return base.Pressed; }
            set
            {
                // Only a real change logs and redraws. OnDraw reads Pressed to pick the drawable.
                if (base.Pressed != value)
                {
                    logger.Trace(() => $"svg{svgId} Pressed {value}", traceEnabled);
                    base.Pressed = value;
                    Invalidate();
                }
            }
        }

        public override bool Activated
        {
            get { return base.Activated; }
            set
            {
                // Redraws on every assignment, even when the value is unchanged, although OnDraw's
                // drawable choice does not look at Activated.
                base.Activated = value;
                Invalidate();
            }
        }

        /// <summary>
        ///     Get/Sets whether the view is currently selected or not.
        ///     Used by events, for an explanation about the camelCasing refer:
        ///     http://developer.android.com/reference/android/view/View.html#isSelected%28%29
        /// </summary>
        public override bool Selected
        {
            get { return base.Selected; }
            set
            {
                // Only a real change logs and redraws, so OnDraw can switch to or from the
                // selected drawable.
                if (base.Selected != value)
                {
                    logger.Trace(() => $"svg{svgId} Selected {value}", traceEnabled);
                    base.Selected = value;
                    Invalidate();
                }
            }
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Raised from Dispose(true) before the pending load is cancelled.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        ///     Clean up all resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var d = Disposed;
                if (d != null) d(this, EventArgs.Empty);
                // Cancelling keeps a background load that is still running from assigning
                // drawables to the disposed view.
                cancelSource.Cancel();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
