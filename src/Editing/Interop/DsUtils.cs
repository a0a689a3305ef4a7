/*
 * Helpers over the DirectShow interfaces: DsError turns a failed HRESULT into an exception, and
 * DsFindPin looks up a filter's pin by direction and index or by the major type it offers. Pins
 * that are enumerated but not returned are released at once; the returned pin is the caller's to
 * release.
 */
using System;
using System.Runtime.InteropServices;

namespace SelleVan.Editing.Interop
{
    public static class DsError
    {
        /// <summary>
        /// Throws the exception matching a failure HRESULT (negative); success codes return.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }
    }

    public static class DsFindPin
    {
        /// <summary>
        /// Returns the pin of the given direction at position iIndex among the filter's pins of
        /// that direction (0 is the first), or null when there is none.
        /// </summary>
        public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
        {
            return First(vSource, vDir, pin => iIndex-- == 0);
        }

        /// <summary>
        /// Returns the first pin of the given direction that offers a media type of the given
        /// major type, or null when there is none.
        /// </summary>
        public static IPin ByMediaType(IBaseFilter vSource, PinDirection vDir, Guid majorType)
        {
            return First(vSource, vDir, pin => OffersMajorType(pin, majorType));
        }

        /// <summary>
        /// Returns the first of the filter's pins of the given direction, in the filter's order,
        /// that the match accepts, or null when there is none.
        /// </summary>
        private static IPin First(IBaseFilter vSource, PinDirection vDir, Predicate<IPin> match)
        {
            IEnumPins ppEnum;
            if (vSource == null || vSource.EnumPins(out ppEnum) < 0 || ppEnum == null)
            {
                return null;
            }

            IPin found = null;
            IPin[] pins = new IPin[1];
            try
            {
                while (found == null && ppEnum.Next(1, pins, IntPtr.Zero) == 0)
                {
                    PinDirection dir;
                    if (pins[0].QueryDirection(out dir) == 0 && dir == vDir && match(pins[0]))
                    {
                        found = pins[0];
                    }
                    else
                    {
                        Release(pins[0]);
                    }
                    pins[0] = null;
                }
            }
            finally
            {
                Release(ppEnum);
            }

            return found;
        }

        private static bool OffersMajorType(IPin pin, Guid majorType)
        {
            IEnumMediaTypes mediaTypes;
            if (pin.EnumMediaTypes(out mediaTypes) < 0 || mediaTypes == null)
            {
                return false;
            }

            bool offered = false;
            IntPtr[] types = new IntPtr[1];
            try
            {
                while (!offered && mediaTypes.Next(1, types, IntPtr.Zero) == 0)
                {
                    var mediaType = (AMMediaType)Marshal.PtrToStructure(types[0], typeof(AMMediaType));
                    offered = mediaType.majorType == majorType;

                    // DeleteMediaType: the format block, the optional IUnknown, then the structure
                    if (mediaType.formatPtr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(mediaType.formatPtr);
                    }
                    if (mediaType.unkPtr != IntPtr.Zero)
                    {
                        Marshal.Release(mediaType.unkPtr);
                    }
                    Marshal.FreeCoTaskMem(types[0]);
                }
            }
            finally
            {
                Release(mediaTypes);
            }

            return offered;
        }

        private static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
