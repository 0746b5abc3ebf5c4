/*
 * Supplies a fixed UPnP/DLNA protocolInfo list of playable media formats as one comma-separated
 * string, exposed through a single static read-only property. The getter assigns one concatenated
 * literal expression to a local and returns it; it takes no input, touches no shared state and has
 * no side effects, so every call yields the same text. Each entry has four colon-separated fields:
 * transport protocol, network, MIME content format and additional info. The list runs from entries
 * that name a DLNA profile through DLNA.ORG_PN, to entries accepting any additional info for a
 * MIME type, to entries using the rtsp-rtp-udp transport instead of http-get.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace MediaController.Formats.DeviceSpecific
{
  /// <summary>
  /// Holds no instance state and declares no constructor, so all use goes through the static
  /// property and an instance would carry nothing. With no access modifier the class is internal,
  /// visible only inside its own assembly.
  /// </summary>
  class AllShareLocalPlayer
  {

    /// <summary>
    /// Returns the whole list as one string; callers that need single entries must split it
    /// themselves, first on ',' and then on ':'. No entry holds a comma, and each holds exactly
    /// three colons, so that split gives four fields per entry. Example: splitting
    /// "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3" on ':' yields protocol "http-get", network "*",
    /// content format "audio/mpeg" and additional info "DLNA.ORG_PN=MP3". Every entry uses "*" as
    /// its network field.
    /// </summary>
    public static string DefaultProtocolInfo
    {
      // There is no setter, backing field or cache; the getter's only work is building the local
      // from literals and returning it. Strings are immutable in .NET, so no caller can change the
      // text another caller later receives.
      get
      {
        #region Original DLNA protocols
        // Every literal except the last ends with a comma, so the joined text has separators only
        // between entries; a new entry appended at the end needs a comma added to the literal
        // before it, or the two run together into one malformed entry. Most transport-stream
        // profiles come in triples: the plain and _T names use video/vnd.dlna.mpeg-tts while the
        // _ISO name uses video/mpeg, as in AVC_TS_MP_HD_AC3, AVC_TS_MP_HD_AC3_ISO and
        // AVC_TS_MP_HD_AC3_T. Apart from the ADTS ones, each AAC and HE-AAC audio profile appears
        // twice, once under audio/mp4 and once under audio/3gpp.
        string ProtocolInfo = "" +
          "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPML_MP3," +
          "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS_192," +
          "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_ADTS_320," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPML_BASE," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVSPLL_BASE," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO_192," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO_192," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_ISO_320," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_ISO_320," +
          "http-get:*:audio/vnd.dlna.adts:DLNA.ORG_PN=AAC_MULT5_ADTS," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=AAC_MULT5_ISO," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=AAC_MULT5_ISO," +
          "http-get:*:video/3gpp:DLNA.ORG_PN=AVC_3GPP_BL_QCIF15_AAC," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_PRO," +
          "http-get:*:video/3gpp:DLNA.ORG_PN=AVC_3GPP_BL_QCIF15_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_FULL," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC_350," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC_520," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_HEAAC_350," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_AAC_940," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_AAC_MULT5," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_HEAAC_L2," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF30_MPEG1_L3," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAACv2," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L12_CIF15_HEAACv2_350," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L1B_QCIF15_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L1B_QCIF15_HEAACv2," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L2_CIF30_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L31_HD_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L32_HD_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3L_SD_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3L_SD_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_L3_SD_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_LC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_MULT5," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_HEAAC_L2," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_HEAAC_L4," +
          "http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_MPEG1_L3," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVMED_BASE," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540_ISO," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHM_BASE," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_540_T," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF15_AAC_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_940_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AAC_MULT5_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_AC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_BL_CIF30_MPEG1_L3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_JP_AAC_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AAC_MULT5_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_AC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_AC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_HD_MPEG1_L3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AAC_MULT5_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_AC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_AC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=AVC_TS_MP_SD_MPEG1_L3_T," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2_128," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2_128," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L2_320," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L2_320," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L3," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L3," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_L4," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_L4," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAACv2_MULT5," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAACv2_MULT5," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO_128," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO_128," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L2_ISO_320," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L2_ISO_320," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_L3_ISO," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_L3_ISO," +
          "http-get:*:audio/mp4:DLNA.ORG_PN=HEAAC_MULT5_ISO," +
          "http-get:*:audio/3gpp:DLNA.ORG_PN=HEAAC_MULT5_ISO," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHIGH_PRO," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_LRG_ICO," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_MED," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_SM_ICO," +
          "http-get:*:image/jpeg:DLNA.ORG_PN=JPEG_TN," +
          "http-get:*:audio/L16:DLNA.ORG_PN=LPCM," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMVHIGH_FULL," +
          "http-get:*:audio/L16:DLNA.ORG_PN=LPCM_low," +
          "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPML_MP3," +
          "http-get:*:audio/mpeg:DLNA.ORG_PN=MP3X," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG1," +
          "http-get:*:video/3gpp:DLNA.ORG_PN=MPEG4_P2_3GPP_SP_L0B_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_ASP_HEAAC_MULT5," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_HEAAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_L2_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_VGA_AAC," +
          "http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_VGA_HEAAC," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_AC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG1_L3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG4_P2_TS_SP_MPEG2_L2_T," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_NTSC," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_NTSC_XAC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_PS_PAL_XAC3," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_KO_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_KO_XAC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_NA_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_HD_NA_XAC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_JP_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_MP_LL_AAC_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_EU," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_EU_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_EU_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_KO_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_KO_XAC3_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_NA_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_T," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3," +
          "http-get:*:video/mpeg:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3_ISO," +
          "http-get:*:video/vnd.dlna.mpeg-tts:DLNA.ORG_PN=MPEG_TS_SD_NA_XAC3_T," +
          "http-get:*:image/png:DLNA.ORG_PN=PNG_LRG," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPML_BASE," +
          "http-get:*:image/png:DLNA.ORG_PN=PNG_LRG_ICO," +
          "http-get:*:image/png:DLNA.ORG_PN=PNG_TN," +
          "http-get:*:video/x-ms-asf:DLNA.ORG_PN=VC1_ASF_AP_L1_WMA," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVSPLL_BASE," +
          "http-get:*:video/x-ms-asf:DLNA.ORG_PN=VC1_ASF_AP_L2_WMA," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMABASE," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_PRO," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMAFULL," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMALSL," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMALSL_MULT5," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMAPRO," +
          "http-get:*:video/x-ms-asf:DLNA.ORG_PN=WMDRM_VC1_ASF_AP_L1_WMA," +
          "http-get:*:video/x-ms-asf:DLNA.ORG_PN=WMDRM_VC1_ASF_AP_L2_WMA," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMABASE," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMAFULL," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMALSL," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMALSL_MULT5," +
          "http-get:*:audio/x-ms-wma:DLNA.ORG_PN=WMDRM_WMAPRO," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHIGH_FULL," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_FULL," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHIGH_PRO," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVHM_BASE," +
          "http-get:*:video/x-ms-wmv:DLNA.ORG_PN=WMDRM_WMVMED_BASE," +
          // Alternative <All> formats
          "http-get:*:video/x-ms-wmv:*," +
          "http-get:*:audio/x-ms-wma:*," +
          "http-get:*:video/x-ms-asf:*," +
          "http-get:*:image/png:*," +
          "http-get:*:audio/mpeg:*," +
          "http-get:*:audio/L16:*," +
          "http-get:*:image/jpeg:*," +
          "http-get:*:video/mpeg:*," +
          "http-get:*:video/vnd.dlna.mpeg-tts:*," +
          "http-get:*:video/mp4:*," +
          "http-get:*:video/3gpp:*," +
          "http-get:*:audio/3gpp:*," +
          "http-get:*:audio/mp4:*," +
          "http-get:*:audio/vnd.dlna.adts:*," +
          "http-get:*:application/vnd.ms-search:*," +
          "http-get:*:application/vnd.ms-wpl:*," +
          "http-get:*:application/x-ms-wmd:*," +
          "http-get:*:application/x-ms-wmz:*," +
          "http-get:*:application/x-shockwave-flash:*," +
          "http-get:*:audio/3gpp2:*," +
          "http-get:*:audio/aiff:*," +
          "http-get:*:audio/basic:*," +
          "http-get:*:audio/l8:*," +
          "http-get:*:audio/mid:*," +
          "http-get:*:audio/wav:*," +
          "http-get:*:audio/x-mpegurl:*," +
          "http-get:*:audio/x-ms-wax:*," +
          "http-get:*:image/bmp:*," +
          "http-get:*:image/gif:*," +
          "http-get:*:image/vnd.ms-photo:*," +
          "http-get:*:video/3gpp2:*," +
          "http-get:*:video/avi:*," +
          "http-get:*:video/quicktime:*," +
          "http-get:*:video/x-ms-wm:*," +
          "http-get:*:video/x-ms-wmx:*," +
          "http-get:*:video/x-ms-wvx:*," +
          "http-get:*:video/x-msvideo:*," +
          "rtsp-rtp-udp:*:audio/L16:*," +
          "rtsp-rtp-udp:*:audio/L8:*," +
          "rtsp-rtp-udp:*:audio/mpeg:*," +
          "rtsp-rtp-udp:*:audio/x-ms-wma:*," +
          "rtsp-rtp-udp:*:video/x-ms-wmv:*," +
          "rtsp-rtp-udp:*:audio/x-asf-pf:*";
        #endregion
        // The returned text ends with the last rtsp-rtp-udp entry and carries no trailing comma,
        // so splitting it on ',' produces no empty final element. Entries whose additional info is
        // "*" repeat MIME types already listed with profiles, such as video/mp4, and add others,
        // such as image/gif, with no profile restriction.
        return ProtocolInfo;
      }
    }

  }
}
