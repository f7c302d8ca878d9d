/*
 * Turns scanner symbology codes into display names. The constructor fills one lookup table keyed
 * by the OPOS scanner constants, and the flag passed in changes the names given to two EAN-13
 * related codes. After construction nothing changes the table, and BarCodeName only reads it. Any
 * code the table lacks, including a raw integer that matches no enum member, comes back as
 * "UNKNOWN".
 */
using OPOSCONSTANTSLib;
using System.Collections.Generic;

namespace DualTest2
{
    class BarCodes
    {
        /// <summary>
        /// Filled only in the constructor and never changed afterwards. A name containing " | "
        /// lists two aliases for the same symbology.
        /// </summary>
        Dictionary<OPOSScannerConstants, string> idNameMap;

        /// <summary>
        /// The flag changes only the text stored for SCAN_SDT_JAN13 and SCAN_SDT_EAN13_S; every
        /// other entry is the same for both values. The indexer assignments overwrite rather than
        /// add, so assigning a key twice leaves the last text and never throws.
        /// </summary>
        public BarCodes(bool china_7_11)
        {
            idNameMap = new Dictionary<OPOSScannerConstants, string>();
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCA] = "UPCA";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCE] = "UPCE";
            idNameMap[OPOSScannerConstants.SCAN_SDT_JAN8] = "EAN8 | JAN8";
            // For example, with the flag set, an id equal to SCAN_SDT_JAN13 is shown as "UPCA |
            // EAN13"; without it, the same id is shown as "EAN13 | JAN13".
            if (china_7_11) idNameMap[OPOSScannerConstants.SCAN_SDT_JAN13] = "UPCA | EAN13";
            else idNameMap[OPOSScannerConstants.SCAN_SDT_JAN13] = "EAN13 | JAN13";
            idNameMap[OPOSScannerConstants.SCAN_SDT_TF] = "TF";
            idNameMap[OPOSScannerConstants.SCAN_SDT_ITF] = "ITF";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Codabar] = "Codabar";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code39] = "Code39";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code93] = "Code93";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code128] = "Code128";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCA_S] = "UPCA_S";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCE_S] = "UPCE_S";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCD1] = "UPCD1";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCD2] = "UPCD2";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCD3] = "UPCD3";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCD4] = "UPCD4";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPCD5] = "UPCD5";
            idNameMap[OPOSScannerConstants.SCAN_SDT_EAN8_S] = "EAN8_S";
            // This is the second entry that depends on the flag: "EAN13ADD" with the flag set,
            // "EAN13_S" without it.
            if (china_7_11) idNameMap[OPOSScannerConstants.SCAN_SDT_EAN13_S] = "EAN13ADD";
            else idNameMap[OPOSScannerConstants.SCAN_SDT_EAN13_S] = "EAN13_S";
            idNameMap[OPOSScannerConstants.SCAN_SDT_EAN128] = "EAN128";
            idNameMap[OPOSScannerConstants.SCAN_SDT_OCRA] = "OCRA";
            idNameMap[OPOSScannerConstants.SCAN_SDT_OCRB] = "OCRB";
            idNameMap[OPOSScannerConstants.SCAN_SDT_RSS14] = "GS1DATABAR | RSS14";
            idNameMap[OPOSScannerConstants.SCAN_SDT_RSS_EXPANDED] = "GS1DATABAR_E | RSS_EXPANDED";
            idNameMap[OPOSScannerConstants.SCAN_SDT_ITF_CK] = "ITF_CK";
            idNameMap[OPOSScannerConstants.SCAN_SDT_GS1DATABAR_TYPE2] = "GS1DATABAR_TYPE2";
            idNameMap[OPOSScannerConstants.SCAN_SDT_AMES] = "AMES";
            idNameMap[OPOSScannerConstants.SCAN_SDT_TFMAT] = "TFMAT";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code39_CK] = "Code39_CK";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code32] = "Code32";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CodeCIP] = "CodeCIP";
            idNameMap[OPOSScannerConstants.SCAN_SDT_TRIOPTIC39] = "TRIOPTIC39";
            idNameMap[OPOSScannerConstants.SCAN_SDT_ISBT128] = "ISBT128";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code11] = "Code11";
            idNameMap[OPOSScannerConstants.SCAN_SDT_MSI] = "MSI";
            idNameMap[OPOSScannerConstants.SCAN_SDT_PLESSEY] = "PLESSEY";
            idNameMap[OPOSScannerConstants.SCAN_SDT_TELEPEN] = "TELEPEN";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CCA] = "CCA";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CCB] = "CCB";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CCC] = "CCC";
            idNameMap[OPOSScannerConstants.SCAN_SDT_TLC39] = "TLC39";
            idNameMap[OPOSScannerConstants.SCAN_SDT_PDF417] = "PDF417";
            idNameMap[OPOSScannerConstants.SCAN_SDT_MAXICODE] = "MAXICODE";
            idNameMap[OPOSScannerConstants.SCAN_SDT_DATAMATRIX] = "DATAMATRIX";
            idNameMap[OPOSScannerConstants.SCAN_SDT_QRCODE] = "QRCODE";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UQRCODE] = "UQRCODE";
            idNameMap[OPOSScannerConstants.SCAN_SDT_AZTEC] = "AZTEC";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UPDF417] = "UPDF417";
            idNameMap[OPOSScannerConstants.SCAN_SDT_GS1DATAMATRIX] = "GS1DATAMATRIX";
            idNameMap[OPOSScannerConstants.SCAN_SDT_GS1QRCODE] = "GS1QRCODE";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code49] = "Code49";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Code16k] = "Code16k";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CodablockA] = "CodablockA";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CodablockF] = "CodablockF";
            idNameMap[OPOSScannerConstants.SCAN_SDT_Codablock256] = "Codablock256";
            idNameMap[OPOSScannerConstants.SCAN_SDT_HANXIN] = "HANXIN";
            idNameMap[OPOSScannerConstants.SCAN_SDT_AusPost] = "AusPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_CanPost] = "CanPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_ChinaPost] = "ChinaPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_DutchKix] = "DutchKix";
            idNameMap[OPOSScannerConstants.SCAN_SDT_InfoMail] = "InfoMail";
            idNameMap[OPOSScannerConstants.SCAN_SDT_JapanPost] = "JapanPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_KoreanPost] = "KoreanPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_SwedenPost] = "SwedenPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UkPost] = "UkPost";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UsIntelligent] = "UsIntelligent";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UsPlanet] = "UsPlanet";
            idNameMap[OPOSScannerConstants.SCAN_SDT_PostNet] = "PostNet";
            // OTHER and UNKNOWN get explicit entries, so a device that reports either one is named
            // directly and does not fall through to the default in BarCodeName.
            idNameMap[OPOSScannerConstants.SCAN_SDT_OTHER] = "OTHER";
            idNameMap[OPOSScannerConstants.SCAN_SDT_UNKNOWN] = "UNKNOWN";
        }

        /// <summary>
        /// Takes the raw integer reported by the scanner. It returns the mapped name, or "UNKNOWN"
        /// when the value has no entry. A real SCAN_SDT_UNKNOWN and an unmapped id therefore
        /// produce the same text.
        /// </summary>
        public string BarCodeName(int barCodeId)
        {
            // Casting an int to an enum never throws, even when the value matches no named member.
            // For that reason membership is checked in the table and not on the enum.
            OPOSScannerConstants barCodeType = (OPOSScannerConstants)barCodeId;
            // Checking first avoids the KeyNotFoundException that the indexer would throw for an
            // id the table lacks.
            if (!idNameMap.ContainsKey(barCodeType))
                return "UNKNOWN";
            return idNameMap[barCodeType];
        }
    }
}
