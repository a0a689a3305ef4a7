/*
 * Collects DirectShow category and class identifiers as shared read-only Guid values in holder
 * classes that cannot be instantiated or derived from. Nothing here reads or changes them. Each
 * value is built from the parts of its braces form in order: one 32-bit group, two 16-bit groups,
 * then eight bytes, the first two of which make the fourth group. For example,
 * VideoCompressorCategory's {33D9A760-90C8-11D0-BD43-00A0C911CE86} is written as 0x33D9A760,
 * 0x90C8, 0x11D0, 0xBD, 0x43, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86.
 */
using System;

namespace SelleVan.Editing.Interop
{

	/// <summary>A class representing the Windows default services categories.</summary>
	/// <remarks>
	/// See <see href="http://msdn2.microsoft.com/en-us/library/aa904814.aspx">Filter Categories</see> for further reference.
	/// </remarks>
	public sealed class FilterCategory
	{
		/// <summary>
		/// The private constructor and the sealed modifier leave the class as a set of static
		/// fields. The fields are static readonly rather than const because C# allows const only
		/// for built-in types, not Guid; each field is built once when the class is first used.
		/// </summary>
		private FilterCategory() { /* no instances of this class are possible */ }

		// CPCA filters category
		public static readonly Guid CPCAFiltersCategory = new Guid(0xC4C4C4FC, 0x0049, 0x4E2B, 0x98, 0xFB, 0x95, 0x37, 0xF6, 0xCE, 0x51, 0x6D);

		// Media Encoder Category
		public static readonly Guid MediaEncoderCategory = new Guid(0x7D22E920, 0x5CA9, 0x4787, 0x8C, 0x2B, 0xA6, 0x77, 0x9B, 0xD1, 0x17, 0x81);

		// Media Multiplexer category
		public static readonly Guid MediaMultiplexerCategory = new Guid(0x236C9559, 0xADCE, 0x4736, 0xBF, 0x72, 0xBA, 0xB3, 0x4E, 0x39, 0x21, 0x96);

		// DMO wrapper filter clsid
		public static readonly Guid DMOFilterCategory = new Guid(0xBCD5796C, 0xBD52, 0x4D30, 0xAB, 0x76, 0x70, 0xF9, 0x75, 0xB8, 0x91, 0x99);

		// Audio input devices category
		///<summary>CLASS_AUDIORECORD {33D9A762-90C8-11D0-BD43-00A0C911CE86}</summary>
		public static readonly Guid AudioInputDevice = new Guid(0x33D9A762, 0x90C8, 0x11D0, 0xBD, 0x43, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// Video input devices category
		public static readonly Guid VideoInputDevice = new Guid(0x860BB310, 0x5D01, 0x11D0, 0xBD, 0x3B, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// Video compressor filters category
		///<summary>CLSID_VideoCompressorCategory {33D9A760-90C8-11D0-BD43-00A0C911CE86}</summary>
		public static readonly Guid VideoCompressorCategory = new Guid(0x33D9A760, 0x90C8, 0x11D0, 0xBD, 0x43, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// Audio compressors filter category
		///<summary>CLSID_AudioCompressorCategory {33D9A761-90C8-11D0-BD43-00A0C911CE86}</summary>
		public static readonly Guid AudioCompressorCategory = new Guid(0x33D9A761, 0x90C8, 0x11D0, 0xBD, 0x43, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// Additional DirectShow filters category
		public static readonly Guid LegacyAmFilterCategory = new Guid(0x083863F1, 0x70DE, 0x11D0, 0xBD, 0x40, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// Rendering filters category
		public static readonly Guid AudioRendererCategory = new Guid(0xE0F158E1, 0xCB04, 0x11D0, 0xBD, 0x4E, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		// BDA Receiver category - rasabdairecvfilter.dll
		///<summary>CLSID_BDAReceiverComponentCategory {FD0A5AF4-B41D-11d2-9C95-00C04F7971E0}</summary>
		public static readonly Guid BDAReceiverComponentsCategory = new Guid(0xFD0A5AF4, 0xB41D, 0x11D2, 0x9C, 0x95, 0x00, 0xC0, 0x4F, 0x79, 0x71, 0xE0);

		// FilterClasses category - IBDA_RawDataInterface* drivers
		///<summary>CLSID_BDASourceFiltersCategory {71985F48-1CA1-11D3-9CC8-00C04F7971E0}</summary>
		public static readonly Guid BDASourceFiltersCategory = new Guid(0x71985F48, 0x1CA1, 0x11D3, 0x9C, 0xC8, 0x00, 0xC0, 0x4F, 0x79, 0x71, 0xE0);

		// Interleaved filter category
		///<summary>CLSID_BDARenderingFiltersCategory {71985F4A-1CA1-11d3-9CC8-00C04F7971E0}</summary>
		public static readonly Guid BDARenderingFiltersCategory = new Guid(0x71985F4A, 0x1CA1, 0x11D3, 0x9C, 0xC8, 0x00, 0xC0, 0x4F, 0x79, 0x71, 0xE0);

		// Networking filters category
		///<summary>CLSID_BDANetworkProvidersCategory {71985F4B-1CA1-11d3-9CC8-00C04F7971E0}</summary>
		public static readonly Guid BDANetworkProvidersCategory = new Guid(0x71985F4B, 0x1CA1, 0x11D3, 0x9C, 0xC8, 0x00, 0xC0, 0x4F, 0x79, 0x71, 0xE0);

		// MPE filters category
		public static readonly Guid BDATransportInformationRenderersCategory = new Guid(0xA2E3074F, 0x6C3D, 0x11d3, 0xB6, 0x53, 0x00, 0xC0, 0x4F, 0x79, 0x49, 0x8E);

		// MIDI renderers category
		///<summary>CLSID_MidiRendererCategory {4EFE2452-168A-11D1-BC76-00C04FB9453B}</summary>
		public static readonly Guid MidiRendererCategory = new Guid(0x4EFE2452, 0x168A, 0x11D1, 0xBC, 0x76, 0x00, 0xC0, 0x4F, 0xB9, 0x45, 0x3B);

		// Transmit Category
		///<summary>CLSID_TransmitCategory {CC7BFB41-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid TransmitCategory = new Guid(0xCC7BFB41, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		// Device control filters category
		///<summary>CLSID_DeviceControlCategory {CC7BFB46-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid DeviceControlCategory = new Guid(0xCC7BFB46, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		// Video effects categories
		///<summary>CLSID_VideoEffects1Category {CC7BFB42-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid VideoEffects1Category = new Guid(0xCC7BFB42, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		///<summary>CLSID_VideoEffects2Category {CC7BFB43-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid VideoEffects2Category = new Guid(0xCC7BFB43, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		// Audio effects categories
		///<summary>CLSID_AudioEffects1Category {CC7BFB44-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid AudioEffects1Category = new Guid(0xCC7BFB44, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		///<summary>CLSID_AudioEffects2Category {CC7BFB45-F175-11D1-A392-00E0291F3959}</summary>
		public static readonly Guid AudioEffects2Category = new Guid(0xCC7BFB45, 0xF175, 0x11D1, 0xA3, 0x92, 0x00, 0xE0, 0x29, 0x1F, 0x39, 0x59);

		// KSProxy CLSIDs

		///<summary>CLSID_KSDataDecompressorProperties {2721AE20-7E70-11D0-A5D6-28DB04C10000}</summary>
		public static readonly Guid KSDataDecompressor = new Guid(0x2721AE20, 0x7E70, 0x11D0, 0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00);

		///<summary>CLSID_KSCommunicationsTransformProperties {CF1DDA2C-9743-11D0-A3EE-00A0C9223196}</summary>
		public static readonly Guid KSCommunicationsTransform = new Guid(0xCF1DDA2C, 0x9743, 0x11D0, 0xA3, 0xEE, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		///<summary>CLSID_KSDataTransformProperties {2EB07EA0-7E70-11D0-A5D6-28DB04C10000}</summary>
		public static readonly Guid KSDataTransform = new Guid(0x2EB07EA0, 0x7E70, 0x11D0, 0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00);

		///<summary>CLSID_KSInterfaceTransformProperties {CF1DDA2D-9743-11D0-A3EE-00A0C9223196}</summary>
		public static readonly Guid KSInterfaceTransform = new Guid(0xCF1DDA2D, 0x9743, 0x11D0, 0xA3, 0xEE, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		/// <summary>
		/// In braces form this is {AD809C00-7B88-11D0-A5D6-28DB04C10000}. Its last eight bytes are
		/// the same as those of KSDataDecompressor, KSDataTransform, AMKSDataCompressor and
		/// AMKSSplitter, so only the first three groups tell these apart.
		/// </summary>
		public static readonly Guid KSMixer = new Guid(0xAD809C00, 0x7B88, 0x11D0, 0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00);

		/// <summary>
		/// In braces form this is {FBF6F530-07B9-11D2-A71E-0000F8004788}.
		/// </summary>
		public static readonly Guid KSAudioDevice = new Guid(0xFBF6F530, 0x07B9, 0x11D2, 0xA7, 0x1E, 0x00, 0x00, 0xF8, 0x00, 0x47, 0x88);

		// AM filter categories

		///<summary>CLSID_ActiveMovieCategories {DA4E3DA0-D07D-11D0-BD50-00A0C911CE86}</summary>
		public static readonly Guid ActiveMovieCategories = new Guid(0xDA4E3DA0, 0xD07D, 0x11D0, 0xBD, 0x50, 0x00, 0xA0, 0xC9, 0x11, 0xCE, 0x86);

		/// <summary>
		/// AMKSCapture and AMKSRender differ only in the last digit of the first group, 0x65E8773D
		/// against 0x65E8773E, so a one-digit slip silently gives the other identifier.
		/// </summary>
		public static readonly Guid AMKSCapture = new Guid(0x65E8773D, 0x8F56, 0x11D0, 0xA3, 0xB9, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		/// <summary>
		/// In braces form this is {65E8773E-8F56-11D0-A3B9-00A0C9223196}.
		/// </summary>
		public static readonly Guid AMKSRender = new Guid(0x65E8773E, 0x8F56, 0x11D0, 0xA3, 0xB9, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		/// <summary>
		/// In braces form this is {1E84C900-7E70-11D0-A5D6-28DB04C10000}. It differs from
		/// AMKSSplitter, KSDataDecompressor and KSDataTransform only in its first group.
		/// </summary>
		public static readonly Guid AMKSDataCompressor = new Guid(0x1E84C900, 0x7E70, 0x11D0, 0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00);

		/// <summary>
		/// AMKSAudio and AMKSVideo share everything except the last byte of the first group, 0x04
		/// against 0x05.
		/// </summary>
		public static readonly Guid AMKSAudio = new Guid(0x6994AD04, 0x93EF, 0x11D0, 0xA3, 0xCC, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		/// <summary>
		/// In braces form this is {6994AD05-93EF-11D0-A3CC-00A0C9223196}.
		/// </summary>
		public static readonly Guid AMKSVideo = new Guid(0x6994AD05, 0x93EF, 0x11D0, 0xA3, 0xCC, 0x00, 0xA0, 0xC9, 0x22, 0x31, 0x96);

		///<summary>CLSID_AMKSTVTuner {a799a800-a46d-11d0-a18c-00a02401dcd4}</summary>
		public static readonly Guid AMKSTVTuner = new Guid(0xA799A800, 0xA46D, 0x11D0, 0xA1, 0x8C, 0x00, 0xA0, 0x24, 0x01, 0xDC, 0xD4);

		///<summary>CLSID_AMKSCrossbar {a799a801-a46d-11d0-a18c-00a02401dcd4}</summary>
		public static readonly Guid AMKSCrossbar = new Guid(0xA799A801, 0xA46D, 0x11D0, 0xA1, 0x8C, 0x00, 0xA0, 0x24, 0x01, 0xDC, 0xD4);

		///<summary>CLSID_AMKSTVAudio {a799a802-a46d-11d0-a18c-00a02401dcd4}</summary>
		public static readonly Guid AMKSTVAudio = new Guid(0xA799A802, 0xA46D, 0x11D0, 0xA1, 0x8C, 0x00, 0xA0, 0x24, 0x01, 0xDC, 0xD4);

		/// <summary>
		/// In braces form this is {07DAD660-22F1-11D1-A9F4-00C04FBBDE8F}.
		/// </summary>
		public static readonly Guid AMKSVBICodec = new Guid(0x07DAD660, 0x22F1, 0x11D1, 0xA9, 0xF4, 0x00, 0xC0, 0x4F, 0xBB, 0xDE, 0x8F);

		///<summary>CLSID_AMKSSplitter {0A4252A0-7E70-11D0-A5D6-28DB04C10000}</summary>
		public static readonly Guid AMKSSplitter = new Guid(0x0A4252A0, 0x7E70, 0x11D0, 0xA5, 0xD6, 0x28, 0xDB, 0x04, 0xC1, 0x00, 0x00);

		// WDM driver graph building
		///<summary>KSCATEGORY_WDMSTREAMING_ENCODER_DEVICES</summary>
		public static readonly Guid WDMStreamingEncoderDevices = new Guid(0x19689BF6, 0xC384, 0x48FD, 0xAD, 0x51, 0x90, 0xE5, 0x8C, 0x79, 0xF7, 0x0B);

		///<summary>KSCATEGORY_WDMSTREAMING_MULTIPLEXER_DEVICES</summary>
		public static readonly Guid WDMStreamingMultiplexerDevices = new Guid(0x7A5DE1D3, 0x01A1, 0x452C, 0xB4, 0x81, 0x4F, 0xA2, 0xB9, 0x62, 0x71, 0xE8);

		/// <summary>
		/// In braces form this is {E526D606-22E7-494C-B81E-AC0A94BFE603}.
		/// </summary>
		public static readonly Guid LTMMVideoProcessors = new Guid(0xE526D606, 0x22E7, 0x494C, 0xB8, 0x1E, 0xAC, 0x0A, 0x94, 0xBF, 0xE6, 0x03);
	}

	/// <summary>
	/// A class representing the Video Mixing Renderer CLSIDs defined in the DS SDK.
	/// </summary>
	/// <remarks>
	/// See <see href="http://msdn2.microsoft.com/en-us/library/aa922486.aspx">Video Mixing Renderer Component Object Model (COM) Interfaces</see>
	/// and <see href="http://msdn2.microsoft.com/en-us/library/aa915181.aspx">Selecting the Renderer Mode</see> for further reference.
	/// </remarks>
	public sealed class VMRClsId
	{
		/// <summary>
		/// Follows the same non-instantiable pattern as FilterCategory. The lowercase hex in
		/// AllocPresenterDDXclMode makes no difference because the literals are numbers, not text:
		/// 0x4444ac9e equals 0x4444AC9E.
		/// </summary>
		private VMRClsId() { /* no instances of this class are possible */ }

		/// <summary>Represents the cLsId for the VMR "AllocatePresenter" renderer filter.</summary>
		public static readonly Guid AllocPresenter = new Guid(0x99D54F63, 0x1A69, 0x41AE, 0xAA, 0x4D, 0xC9, 0x76, 0xEB, 0x3F, 0x07, 0x13);

		/// <summary>Represents the cLsId for the unofficial VMR "AllocatePresenter" renderer filter designed to work with Direct Draw.</summary>
		public static readonly Guid AllocPresenterDDXclMode = new Guid(0x4444ac9e, 0x242e, 0x471b, 0xa3, 0xc7, 0x45, 0xdc, 0xd4, 0x63, 0x52, 0xbc);
	}

	/// <summary>
	/// A non-instantiable holder for four identifiers whose first groups run from 0x05500280 to
	/// 0x05500283 and whose other fields are all the same.
	/// </summary>
	public sealed class TVEClsId
	{
		private TVEClsId() { /* no instances of this class are possible */ }

		/// <summary>
		/// In braces form this is {05500280-FAA5-4DF9-8246-BFC23AC5CEA8}; the three fields below
		/// count up by one in the last digit of the first group.
		/// </summary>
		public static readonly Guid DShowTVEFilter = new Guid(0x05500280, 0xFAA5, 0x4DF9, 0x82, 0x46, 0xBF, 0xC2, 0x3A, 0xC5, 0xCE, 0xA8);

		public static readonly Guid TVEFilterTuneProperties = new Guid(0x05500281, 0xFAA5, 0x4DF9, 0x82, 0x46, 0xBF, 0xC2, 0x3A, 0xC5, 0xCE, 0xA8);

		public static readonly Guid TVEFilterCCProperties = new Guid(0x05500282, 0xFAA5, 0x4DF9, 0x82, 0x46, 0xBF, 0xC2, 0x3A, 0xC5, 0xCE, 0xA8);

		public static readonly Guid TVEFilterStatsProperties = new Guid(0x05500283, 0xFAA5, 0x4DF9, 0x82, 0x46, 0xBF, 0xC2, 0x3A, 0xC5, 0xCE, 0xA8);

	}

	/// <summary>
	/// A class representing the Encoder API CLSIDs defined in the DS SDK.
	/// </summary>
	/// <remarks>
	/// See <see href="http://msdn2.microsoft.com/en-us/library/aa371231.aspx">Encoder API</see> for further reference.
	/// </remarks>
	public sealed class ENCAPIClsId
	{
		/// <summary>
		/// Follows the same sealed, private-constructor pattern and holds three plain Guid values.
		/// </summary>
		private ENCAPIClsId() { /* no instances of this class are possible */ }

		/// <summary>
		/// In braces form this is {B43C4EEC-8C32-4791-9102-508ADA5EE8E7}.
		/// </summary>
		public static readonly Guid IVideoEncoderProxy = new Guid(0xB43C4EEC, 0x8C32, 0x4791, 0x91, 0x02, 0x50, 0x8A, 0xDA, 0x5E, 0xE8, 0xE7);

		/// <summary>
		/// In braces form this is {7FF0997A-1999-4286-A73C-622B8814E7EB}.
		/// </summary>
		public static readonly Guid ICodecAPIProxy = new Guid(0x7FF0997A, 0x1999, 0x4286, 0xA7, 0x3C, 0x62, 0x2B, 0x88, 0x14, 0xE7, 0xEB);

		/// <summary>
		/// In braces form this is {B05DABD9-56E5-4FDC-AFA4-8A47E91F1C9C}.
		/// </summary>
		public static readonly Guid IVideoEncoderCodecAPIProxy = new Guid(0xB05DABD9, 0x56E5, 0x4FDC, 0xAF, 0xA4, 0x8A, 0x47, 0xE9, 0x1F, 0x1C, 0x9C);
	}
}
