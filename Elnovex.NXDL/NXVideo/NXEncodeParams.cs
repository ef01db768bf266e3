using System.Runtime.CompilerServices;

namespace Elnovex.NXDL.NXVideo
{
	public class XEncodeVideoParam
	{
		/// <summary>
		/// Default -1.
		/// </summary>
		public int StreamID;

		/// <summary>
		/// Frames per second.
		/// </summary>
		public int viFPS;
		/// <summary>
		/// Video frame width.
		/// </summary>
		public int viFrameWidth;
		/// <summary>
		/// Video frame height.
		/// </summary>
		public int viFrameHeight;
		/// <summary>
		/// The averaged bit rate.
		/// </summary>
		public int viBitRate;

		/// <summary>
		/// Default 30.
		/// </summary>
		public int viGOPSize;
		/// <summary>
		/// Maximum B-frames.
		/// </summary>
		public int viMaxBFrames;
		/// <summary>
		///	Default eVideoPixFmt.YUV420P.
		/// </summary>
		public eVideoPixFmt viInputPixFmt;

		/// <summary>
		/// Default eVideoCodec.MPEG2VIDEO.
		/// </summary>
		public eVideoCodec viCodec;

		public XEncodeVideoParam()
		{
			StreamID = -1;

			viFPS = 30;
			viFrameWidth = 1920;
			viFrameHeight = 1080;
			// 6220800 equals 1920 * 1080 * 3, the default bit rate tied to the default frame size.
			viBitRate = 6220800;

			viGOPSize = 30;
			viMaxBFrames = 0;
			viInputPixFmt = eVideoPixFmt.YUV420P;
			viCodec = eVideoCodec.MPEG2VIDEO;
		}
	}
	public class XEncodeAudioParam
	{
		/// <summary>
		/// Default -1.
		/// </summary>
		public int StreamID;

		/// <summary>
		/// Averaged bit rate.
		/// </summary>
		public int adBitRate;
		/// <summary>
		/// Audio sample rate.
		/// </summary>
		public int adSampleRate;
		public eAudioSampleFormat adInputSmpFmt;
		/// <summary>
		/// True: two channels.
		/// </summary>
		public bool adStereo;

		public XEncodeAudioParam()
		{
			StreamID = -1;

			adInputSmpFmt = eAudioSampleFormat.S16;
			adBitRate = 96000;
			adSampleRate = 22050;
			adStereo = false;
		}
	}
	public class XEncodeMetadParam
	{
		/// <summary>
		/// Default -1.
		/// </summary>
		public int StreamID;

		public eMetadataType mdType;
		public XVideoMetadUserCodec UserCodec;

		public XEncodeMetadParam()
		{
			StreamID = -1;

			mdType = eMetadataType.KLV;
			UserCodec = null;
		}
	}

	public class XEncodeProgramParam
	{
		/// <summary>
		/// The same as XVideoProgramInfo.ProgramID.
		/// </summary>
		public int ProgramID;
		/// <summary>
		/// If the derived program doesn't support video, this member
		/// will be NULL.
		/// </summary>
		public XEncodeVideoParam viParam;

		/// <summary>
		/// True: supports 1+ audio streams.
		/// </summary>
		public bool SupportAudio;
		/// <summary>
		/// 1st audio stream parameter.
		/// </summary>
		public XEncodeAudioParam adParam;
		/// <summary>
		/// 2nd+ audio stream parameters.
		/// </summary>
		public XEncodeAudioParam[] adMoreParams;

		/// <summary>
		/// true: supports 1+ metadata stream.
		/// </summary>
		public bool SupportMetad;
		/// <summary>
		/// 1st metadata stream parameter.
		/// </summary>
		public XEncodeMetadParam mdParam;
		/// <summary>
		/// 2nd+ metadata stream parameters. It may be NULL.
		/// </summary>
		public XEncodeMetadParam[] mdMoreParams;

		/// <summary>
		/// killAudio: ignore all audios.
		/// killMetad: ignore all metadata.
		/// </summary>
		public XEncodeProgramParam(XVideoProgramInfo info, bool killAudio,
			bool killMetad)
		{
			this.ProgramID = 0;
			this.viParam = null;
			this.SupportAudio = false;
			this.adParam = null;
			this.adMoreParams = null;
			this.SupportMetad = false;
			this.mdParam = null;
			this.mdMoreParams = null;

			if (info != null)
			{
				this.ProgramID = info.ProgramID;

				if (info.VideoStreamID >= 0)
				{
					// The stream indexer is keyed by the stream ID reported by the program info.
					XStreamInfo stream = info[info.VideoStreamID];

					this.viParam = new XEncodeVideoParam();
					this.viParam.StreamID = info.VideoStreamID;
					// Codec value is cast across enums, so eVideoCodec must share numbering with
					// the stream's CodecType.
					this.viParam.viCodec = (eVideoCodec)stream.CodecType;
				}

				// With killAudio true, SupportAudio stays false and all audio lookups return null.
				if (killAudio == false && info.AudioStreamID >= 0)
				{
					this.adParam = new XEncodeAudioParam();
					this.adParam.StreamID = info.AudioStreamID;

					this.SupportAudio = true;
				}

				if (killMetad == false)
				{
					int idx = info.MetadStreamID;
					if (idx >= 0)
					{
						XStreamInfo stream = info[idx];

						this.mdParam = new XEncodeMetadParam();
						this.mdParam.StreamID = info.MetadStreamID;
						// Same enum-numbering rule applies between eMetadataType and CodecType.
						this.mdParam.mdType = (eMetadataType)stream.CodecType;

						this.SupportMetad = true;
					}
				}
			}
		}
		public XEncodeProgramParam(int progID,
			XEncodeVideoParam viParam,
			XEncodeAudioParam adParam,
			XEncodeMetadParam mdParam)
		{
			this.ProgramID = progID;
			this.viParam = viParam;
			this.adParam = adParam;
			this.mdParam = mdParam;

			// SupportAudio follows adParam being non-null; setting adParam later leaves the flag
			// stale unless it is updated too.
			this.SupportAudio = adParam != null ? true : false;
			this.adMoreParams = null;

			this.SupportMetad = mdParam != null ? true : false;
			this.mdMoreParams = null;
		}

		public XEncodeProgramParam()
		{
			this.ProgramID = 0;
			this.viParam = null;
			this.SupportAudio = false;
			this.adParam = null;
			this.adMoreParams = null;
			this.SupportMetad = false;
			this.mdParam = null;
			this.mdMoreParams = null;
		}

		/// <summary>
		/// Index 0 is adParam, index n &gt;= 1 is adMoreParams[n - 1]; e.g. with two extra streams,
		/// valid indexes are 0 to 2. Out of range, negative, or audio unsupported gives null.
		/// </summary>
		public XEncodeAudioParam get_AudioParam(int index)
		{
			XEncodeAudioParam r = null;
			if (this.SupportAudio == true)
			{
				if (index == 0)
				{
					r = this.adParam;
				}
				else if (index >= 1)
				{
					if (this.adMoreParams != null)
					{
						if (index <= this.adMoreParams.Length)
						{
							r = this.adMoreParams[index - 1];
						}
					}
				}
			}
			return r;
		}

		/// <summary>
		/// Same indexing as get_AudioParam, for metadata; SupportMetad must be true or every index
		/// returns null.
		/// </summary>
		[IndexerName("MetadParam")]
		public XEncodeMetadParam this[int index]
		{
			get
			{
				XEncodeMetadParam r = null;
				if (this.SupportMetad == true)
				{
					if (index == 0)
					{
						r = this.mdParam;
					}
					else if (index >= 1)
					{
						if (this.mdMoreParams != null)
						{
							if (index <= this.mdMoreParams.Length)
							{
								r = this.mdMoreParams[index - 1];
							}
						}
					}
				}
				return r;
			}
		}
	}

	public class XEncodeParam
	{
		/// <summary>
		/// URL.
		/// </summary>
		public string URL;
		public eVideoFormatType Format;

		/// <summary>
		/// Default program.
		/// </summary>
		public XEncodeProgramParam Program;
		/// <summary>
		/// More programs. It may be NULL.
		/// </summary>
		public XEncodeProgramParam[] MorePrograms;

		public bool RealTimeMode;
		public bool CopyPts;

		public XEncodeParam(XEncodeProgramParam program)
		{
			this.URL = null;
			this.Format = eVideoFormatType.MPEG2TS;
			this.Program = program;
			this.MorePrograms = null;
			this.RealTimeMode = false;
			this.CopyPts = false;
		}

		public XEncodeParam()
		{
			this.URL = null;
			this.Format = eVideoFormatType.MPEG2TS;
			this.Program = null;
			this.MorePrograms = null;
			this.RealTimeMode = false;
			this.CopyPts = false;
		}

		public int NumOfPrograms
		{
			get
			{
				// Counts only a non-null Program; MorePrograms entries are counted even if null,
				// e.g. Program null with three extras gives 3.
				int c0 = (int)(this.Program != null ? 1 : 0);
				int c = c0;
				if (this.MorePrograms != null)
				{
					c = (int)(this.MorePrograms.Length + c0);
				}
				return c;
			}
		}
		/// <summary>
		/// Index 0 is Program and n &gt;= 1 is MorePrograms[n - 1]; unlike the program-level
		/// lookups, no support flag gates it, and bad indexes return null.
		/// </summary>
		public XEncodeProgramParam this[int index]
		{
			get
			{
				XEncodeProgramParam r = null;
				if (index == 0)
				{
					r = this.Program;
				}
				else if (index >= 1)
				{
					if (this.MorePrograms != null)
					{
						if (index <= this.MorePrograms.Length)
						{
							r = this.MorePrograms[index - 1];
						}
					}
				}
				return r;
			}
		}
	}
}
