/*
 * Builds and owns DirectShow playback graphs for a media file, feeding a video renderer created
 * beforehand and, in one path, an audio renderer. CreateVMR9Render makes the shared renderer once,
 * according to RenderMode. Both build methods then add that same renderer to a new graph, so it
 * has to exist before either is called. SetWindowSize stores the output size that both builds
 * read: BuildFileGraph passes it to the source filter's resize and rate interfaces and can
 * restrict loading to one major type, while BuildGraph passes it to an optional resize filter.
 * Each build reports success or failure through NotifyMediaOpened or NotifyMediaFailed instead of
 * throwing, and releases its local pin and filter references in a finally block.
 */
using Ellemex.EditingEngine;
using SelleVan.Assets.Interface;
using SelleVan.Editing.Interface;
using SelleVan.Editing.Interop;
using SelleVan.Utilities;
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using MediaType = SelleVan.Editing.Interop.MediaType;

namespace SelleVan.Editing
{
    /// <summary>
    /// Describes a DirectShow-based media file playback object.
    /// </summary>
    internal class MediaFilePlayer : DirectShowPlayer
    {
        /// <summary>
        /// When true, BuildGraph leaves out the resize filter and connects colour conversion
        /// straight to the renderer; BuildFileGraph never reads this flag.
        /// </summary>
        bool isNoResize = false;

        public bool IsNoResize
        {
            get { return isNoResize; }
            set { isNoResize = value; }
        }

        /// <summary>
        /// Renderer filter shared by every graph this player builds; it is kept across builds, so
        /// CreateVMR9Render creates it at most once while it is non-null.
        /// </summary>
        private IBaseFilter _vmr9Render;

        /// <summary>
        /// Create VMR9 render filter for video playback.
        /// </summary>
        public void CreateVMR9Render()
        {
            VerifyAccess();

            // Repeat calls return here, so the renderer type chosen by the first successful call
            // stays even if RenderMode changes later.
            if (_vmr9Render != null)
            {
                return;
            }

            try
            {
                // Any other RenderMode leaves _vmr9Render null.
                if (RenderMode == RenderMode.D3DImage)
                {
                    _vmr9Render = CreateVideoMixingRenderer9();
                }
                else if (RenderMode == RenderMode.HWnd)
                {
                    _vmr9Render = CreateVideoMixingRenderer();
                }
            }
            catch (Exception ex)
            {
                // A creation failure is reported as a media failure rather than thrown, and
                // _vmr9Render stays null, so a later call tries again.
                NotifyMediaFailed(ex);
            }
        }

        /// <summary>
        /// Default output size of 480 by 360, used until SetWindowSize supplies positive values.
        /// </summary>
        private int outputWidth = 480;
        private int outputHeight = 360;
        public void SetWindowSize(int width, int height)
        {
            // Both sizes must be positive or nothing changes; for example SetWindowSize(0, 720)
            // keeps 480 by 360, so a new width is never paired with an old height.
            if (width > 0 && height > 0)
            {
                outputWidth = width;
                outputHeight = height;
            }
        }

        /// <summary>
        /// Build internal filter graph for playback.
        /// </summary>
        /// <param name="filePath">The media file path.</param>
        public void BuildFileGraph(string filePath, AssetType assetType, int aspectX, int aspectY, double speedRatio)
        {
            //access the verify
            VerifyAccess();

            //clear resource
            Close();

            // Every COM reference is declared before the try so the finally block can release
            // whatever was obtained before a failure.
            int hr = 0;
            IPin srcAudioOutputPin = null;
            IPin srcVideoOutputPin = null;
            IPin colorConvertInputPin = null;
            IPin colorConvertOutputPin = null;
            IPin resizeInputPin = null;
            IPin resizeOutputPin = null;
            IPin vmr9InputPin = null;
            IBaseFilter srcFilter = null;
            IBaseFilter colorConvertFilter = null;
            IBaseFilter audioRender = null;
            IPin vmrAudioInputPin = null;

            try
            {
                //fitler graph
                _graph = new FilterGraph() as IGraphBuilder;
                //src filter
                srcFilter = new NeFileSrcFilterX() as IBaseFilter;
                // Each HRESULT is turned into an exception, which the catch at the end reports
                // through NotifyMediaFailed.
                hr = _graph.AddFilter(srcFilter, NEFILESOURCEFILTERNAME);
                DsError.ThrowExceptionForHR(hr);
                //color convert
                colorConvertFilter = new NeColorConvertFilter() as IBaseFilter;
                hr = _graph.AddFilter(colorConvertFilter, NECOLORCONVERTFILTERNAME);
                DsError.ThrowExceptionForHR(hr);
                //vmr9 filter
                hr = _graph.AddFilter(_vmr9Render, VIDEORENDERNAME);
                // The renderer from CreateVMR9Render is added even for audio-only assets; it is
                // removed later if no video pin gets connected.
                DsError.ThrowExceptionForHR(hr);

                // audio checker

                bool hasVideoStream = true;
                // Audio starts false and becomes true only after an audio renderer has been added
                // to the graph.
                bool hasAudioStream = false;
                try
                {
                    audioRender = new NeAudioRender() as IBaseFilter;

                    // Falls back to the second audio renderer class when the first cannot be
                    // obtained as an IBaseFilter.
                    if (audioRender == null)
                    {
                        audioRender = new AudioRender() as IBaseFilter;
                    }

                    hr = _graph.AddFilter(audioRender, AUDIORENDERNAME);
                    DsError.ThrowExceptionForHR(hr);
                    hasAudioStream = true;
                }
                catch (Exception ex)
                {
                    // A failed audio renderer is only logged; hasAudioStream stays false, so the
                    // file is later loaded for video alone.
                    NVTrace.ExceptionOutput(ex);
                }

                // The asset flags can only turn streams off. Trace: Video without Audio gives
                // video true and audio false; Audio without Video gives video false and keeps
                // audio from the renderer step; both flags leave both values as they are.
                if ((assetType & AssetType.Video) == 0)
                {
                    hasVideoStream = false;
                }
                else if ((assetType & AssetType.Audio) == 0)
                {
                    hasAudioStream = false;
                }

                if (hasVideoStream)
                {
                    // Width, height and display aspect are all set to the output size, so 640 by
                    // 360 gives a 16:9 display ratio; aspectX and aspectY are not used in this
                    // method.
                    INeVideoFileSrcResizeCtrl nesrc = srcFilter as INeVideoFileSrcResizeCtrl;
                    if (nesrc != null)
                    {
                        nesrc.Width = (uint)outputWidth;
                        nesrc.Height = (uint)outputHeight;
                        nesrc.DisplayARX = (uint)outputWidth;
                        nesrc.DisplayARY = (uint)outputHeight;
                    }

                    // The speed ratio reaches the source only when video is wanted, so an
                    // audio-only load keeps the source's own rate.
                    INeVideoFileSrcRateCtrl neSrcRateControl = srcFilter as INeVideoFileSrcRateCtrl;
                    if (neSrcRateControl != null)
                    {
                        neSrcRateControl.PlayingRate = speedRatio;
                    }
                }

                IFileSourceFilter srcFile = srcFilter as IFileSourceFilter;
                AMMediaType majorType = new AMMediaType();
                // A null media type lets the source expose every stream; otherwise the major type
                // limits it to one, for example an audio-only asset loads with MediaType.Audio.
                if (hasVideoStream && hasAudioStream)
                {
                    hr = srcFile.Load(filePath, null);
                }
                else if (!hasAudioStream)
                {
                    majorType.majorType = Interop.MediaType.Video;
                    hr = srcFile.Load(filePath, majorType);
                }
                else if (!hasVideoStream)
                {
                    majorType.majorType = Interop.MediaType.Audio;
                    hr = srcFile.Load(filePath, majorType);
                }

                DsError.ThrowExceptionForHR(hr);
                // If the loaded file has no video output pin, it is treated as audio-only from
                // here on, and the video filters are removed below instead of the build failing.
                if (hasVideoStream)
                {
                    //src video output
                    srcVideoOutputPin = DsFindPin.ByMediaType(srcFilter, PinDirection.Output, Interop.MediaType.Video);

                    if (srcVideoOutputPin == null)
                    {
                        //disable dispaly video
                        hasVideoStream = false;
                    }
                }

                if (hasAudioStream)
                {
                    //src audio out
                    srcAudioOutputPin = DsFindPin.ByMediaType(srcFilter, PinDirection.Output, Interop.MediaType.Audio);
                    // Likewise a missing audio pin drops the audio branch, and its renderer is
                    // removed further down.
                    if (srcAudioOutputPin == null)
                    {
                        hasAudioStream = false;
                    }
                }

                // The video chain runs source, colour conversion, renderer, using the first input
                // and output pin of each filter found by direction.
                if (hasVideoStream)
                {
                    //colorconvert input
                    colorConvertInputPin = DsFindPin.ByDirection(colorConvertFilter, PinDirection.Input, 0);
                    //colorconvert output
                    colorConvertOutputPin = DsFindPin.ByDirection(colorConvertFilter, PinDirection.Output, 0);
                    //vmr9 input
                    vmr9InputPin = DsFindPin.ByDirection(_vmr9Render, PinDirection.Input, 0);
                    //set vmr9 window
                    SetVideoWindow((object)_graph as IVideoWindow);

                    //connect video pin
                    hr = _graph.ConnectDirect(srcVideoOutputPin, colorConvertInputPin, null);
                    DsError.ThrowExceptionForHR(hr);

                    hr = _graph.ConnectDirect(colorConvertOutputPin, vmr9InputPin, null);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    //remove graph
                    if (colorConvertFilter != null)
                    {
                        // Unused filters leave the graph so it holds only connected ones; the
                        // renderer itself stays in _vmr9Render for later builds.
                        _graph.RemoveFilter(colorConvertFilter);
                    }

                    if (_vmr9Render != null)
                    {
                        _graph.RemoveFilter(_vmr9Render);
                    }
                }

                if (hasAudioStream)
                {
                    //audio render input
                    vmrAudioInputPin = DsFindPin.ByDirection(audioRender, PinDirection.Input, 0);
                    //connect audio pin
                    hr = _graph.ConnectDirect(srcAudioOutputPin, vmrAudioInputPin, null);
                    DsError.ThrowExceptionForHR(hr);
                }
                else if (audioRender != null)
                {
                    // The audio renderer is dropped when the asset excludes audio or the source
                    // offered no audio pin.
                    _graph.RemoveFilter(audioRender);
                }

                // Graph setup, clearing pending seeks and the opened notification run only after
                // every connection succeeded; any earlier failure goes straight to
                // NotifyMediaFailed.
                SetupFilterGraph();

                ClearPendingSeeks();

                NotifyMediaOpened();
            }
            catch (Exception ex)
            {
                NotifyMediaFailed(ex);
            }
            finally
            {
                //remove the references of Pins
                if (srcAudioOutputPin != null)
                {
                    // Releases only the local runtime-callable wrappers; the graph keeps its own
                    // references to the filters added to it, so they remain in use.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(srcAudioOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(srcAudioOutputPin);
                    srcAudioOutputPin = null;
                }

                if (srcVideoOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(srcVideoOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(srcVideoOutputPin);
                    srcVideoOutputPin = null;
                }

                if (colorConvertInputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertInputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertInputPin);
                    colorConvertInputPin = null;
                }

                if (colorConvertOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertOutputPin);
                    colorConvertOutputPin = null;
                }

                if (resizeInputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(resizeInputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(resizeInputPin);
                    resizeInputPin = null;
                }

                if (resizeOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(resizeOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(resizeOutputPin);
                    resizeOutputPin = null;
                }

                if (vmr9InputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(vmr9InputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(vmr9InputPin);
                    vmr9InputPin = null;
                }

                // The source and colour conversion filters are released here for the same reason;
                // the graph still holds them.
                if (srcFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(srcFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(srcFilter);
                    srcFilter = null;
                }

                if (colorConvertFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertFilter);
                    colorConvertFilter = null;
                }

                if (vmrAudioInputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(vmrAudioInputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(vmrAudioInputPin);
                    vmrAudioInputPin = null;
                }
            }
        }


        /// <summary>
        /// Build filter graph.
        /// </summary>
        /// <param name="filePath">The media file path.</param>
        public void BuildGraph(string filePath, int aspectX, int aspectY)
        {
            //access the verify
            VerifyAccess();

            //clear resource
            Close();

            //object var
            int hr = 0;
            // Same cleanup pattern as BuildFileGraph, with an optional resize filter in place of
            // the audio branch.
            IPin srcVideoOutputPin = null;
            IPin colorConvertInputPin = null;
            IPin colorConvertOutputPin = null;
            IPin resizeInputPin = null;
            IPin resizeOutputPin = null;
            IPin vmr9InputPin = null;
            IBaseFilter srcFilter = null;
            IBaseFilter colorConvertFilter = null;
            IBaseFilter resizeFilter = null;

            try
            {
                //fitler graph
                _graph = new FilterGraph() as IGraphBuilder;
                //src filter
                srcFilter = new NeMediaSourceFilterClass() as IBaseFilter;
                // This path uses a different source filter, loads with no media type, connects
                // only the source's first output pin through the video chain, and adds no audio
                // renderer.
                hr = _graph.AddFilter(srcFilter, NEMEDIASOURCEFILTERNAME);
                DsError.ThrowExceptionForHR(hr);
                //color convert
                colorConvertFilter = new NeColorConvertFilter() as IBaseFilter;
                hr = _graph.AddFilter(colorConvertFilter, NECOLORCONVERTFILTERNAME);
                DsError.ThrowExceptionForHR(hr);
                //resize filter
                if (IsNoResize == false)
                {
                    resizeFilter = new NeResizeFilter() as IBaseFilter;
                    hr = _graph.AddFilter(resizeFilter, NERESIZEFILTERNAME);
                    DsError.ThrowExceptionForHR(hr);
                }

                //vmr9 filter
                hr = _graph.AddFilter(_vmr9Render, VIDEORENDERNAME);
                DsError.ThrowExceptionForHR(hr);
                //file source filter interface
                IFileSourceFilter srcFile = srcFilter as IFileSourceFilter;
                // Load runs after all filters are added, and the source pin is looked up only
                // after it.
                hr = srcFile.Load(filePath, null);
                DsError.ThrowExceptionForHR(hr);

                if (IsNoResize == false)
                {
                    //resize target
                    INeResize neResize = resizeFilter as INeResize;
                    // The target is the stored output size with the caller's aspect pair, using
                    // bilinear scaling and letterbox placement; it is set after Load and before
                    // any pin is connected.
                    hr = neResize.SetTarget(outputWidth, outputHeight, aspectX, aspectY, NeResizeMethod.NeResizeMethod_SimpleBilinear, NeFramePlacement.NeFramePlacement_Letterbox);
                    DsError.ThrowExceptionForHR(hr);
                }

                //src output
                srcVideoOutputPin = DsFindPin.ByDirection(srcFilter, PinDirection.Output, 0);
                //colorconvert input
                colorConvertInputPin = DsFindPin.ByDirection(colorConvertFilter, PinDirection.Input, 0);
                //colorconvert output
                colorConvertOutputPin = DsFindPin.ByDirection(colorConvertFilter, PinDirection.Output, 0);
                if (IsNoResize == false)
                {
                    //resize input
                    resizeInputPin = DsFindPin.ByDirection(resizeFilter, PinDirection.Input, 0);
                    //resize output
                    resizeOutputPin = DsFindPin.ByDirection(resizeFilter, PinDirection.Output, 0);
                }

                //vmr9 input
                vmr9InputPin = DsFindPin.ByDirection(_vmr9Render, PinDirection.Input, 0);
                //set vmr9 window
                SetVideoWindow((object)_graph as IVideoWindow);

                //connect pins
                hr = _graph.ConnectDirect(srcVideoOutputPin, colorConvertInputPin, null);
                DsError.ThrowExceptionForHR(hr);

                // With resizing the chain is conversion to resize to renderer; without it,
                // conversion connects directly to the renderer.
                if (IsNoResize == false)
                {
                    hr = _graph.ConnectDirect(colorConvertOutputPin, resizeInputPin, null);
                    DsError.ThrowExceptionForHR(hr);
                    hr = _graph.ConnectDirect(resizeOutputPin, vmr9InputPin, null);
                    DsError.ThrowExceptionForHR(hr);
                }
                else
                {
                    hr = _graph.ConnectDirect(colorConvertOutputPin, vmr9InputPin, null);
                    DsError.ThrowExceptionForHR(hr);
                }

                SetupFilterGraph();

                // Pending seeks are cleared only for a graph that built completely, as in
                // BuildFileGraph.
                ClearPendingSeeks();

                NotifyMediaOpened();
            }
            catch (Exception ex)
            {
                // Any failed step ends up here, and the partly built graph stays in _graph.
                NotifyMediaFailed(ex);
            }
            finally
            {
                //remove the references of Pins
                if (srcVideoOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(srcVideoOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(srcVideoOutputPin);
                    srcVideoOutputPin = null;
                }

                if (colorConvertInputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertInputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertInputPin);
                    colorConvertInputPin = null;
                }

                if (colorConvertOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertOutputPin);
                    colorConvertOutputPin = null;
                }

                if (resizeInputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(resizeInputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(resizeInputPin);
                    resizeInputPin = null;
                }

                if (resizeOutputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(resizeOutputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(resizeOutputPin);
                    resizeOutputPin = null;
                }

                if (vmr9InputPin != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(vmr9InputPin)) System.Runtime.InteropServices.Marshal.ReleaseComObject(vmr9InputPin);
                    vmr9InputPin = null;
                }

                if (srcFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(srcFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(srcFilter);
                    srcFilter = null;
                }

                if (colorConvertFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(colorConvertFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(colorConvertFilter);
                    colorConvertFilter = null;
                }

                // The resize filter reference is null when IsNoResize was set, so this release is
                // skipped in that case.
                if (resizeFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(resizeFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(resizeFilter);
                    resizeFilter = null;
                }
            }
        }

        /// <summary>
        /// Playback is stopped through the base class first, so the graph is no longer running when
        /// its local resources are reset.
        /// </summary>
        protected override void FreeResources()
        {
            base.StopInternal();

            ResetLocalGraphResources();
        }
    }
}
