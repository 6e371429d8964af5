/*
 * Copies the app-wide scan options into string properties for the Settings page. The constructor
 * reads each boolean entry of App.ScanOptions by its key and stores "true" or "false" in the
 * matching Tog property. The copy is taken once, when the view model is constructed, so later
 * changes to App.ScanOptions are not reflected here.
 */
namespace MidaDex.Decoder.ViewModels
{
    public class SettingViewModel : BaseViewModel
    {
        public SettingViewModel()
        {
            Title = "Settings";

            // Each key named here must resolve in App.ScanOptions to a bool, since the conditional
            // operator needs a bool test. The result is the lowercase string "true" or "false",
            // not the "True" or "False" that calling ToString on a bool would give.
            TogCODE39 = App.ScanOptions["CODE39"] ? "true" : "false";
            TogCODE128 = App.ScanOptions["CODE128"] ? "true" : "false";
            TogITF = App.ScanOptions["ITF"] ? "true" : "false";
            TogEAN13 = App.ScanOptions["EAN13"] ? "true" : "false";
            TogEAN8 = App.ScanOptions["EAN8"] ? "true" : "false";
            TogUPCA = App.ScanOptions["UPCA"] ? "true" : "false";
            TogUPCE = App.ScanOptions["UPCE"] ? "true" : "false";
            TogCODABAR = App.ScanOptions["CODABAR"] ? "true" : "false";
            TogPDF417 = App.ScanOptions["PDF417"] ? "true" : "false";
            TogDATAMATRIX = App.ScanOptions["DATAMATRIX"] ? "true" : "false";
            TogQRCODE = App.ScanOptions["QRCODE"] ? "true" : "false";
            TogMSI = App.ScanOptions["MSI"] ? "true" : "false";
            TogRSS = App.ScanOptions["RSS"] ? "true" : "false";
            TogMAXICODE = App.ScanOptions["MAXICODE"] ? "true" : "false";
            TogAZTEC = App.ScanOptions["AZTEC"] ? "true" : "false";
            TogSHOWSPECIAL = App.ScanOptions["SHOWSPECIAL"] ? "true" : "false";
            TogSHOWSPECIALVERBOSE = App.ScanOptions["SHOWSPECIALVERBOSE"] ? "true" : "false";
            // From here the keys hold decoding and display behaviour flags rather than barcode
            // symbologies, and they are converted in exactly the same way.
            TogTRYHARDER = App.ScanOptions["TRYHARDER"] ? "true" : "false";
            TogASSUMEGS1 = App.ScanOptions["ASSUMEGS1"] ? "true" : "false";
            TogAUTOROTATE = App.ScanOptions["AUTOROTATE"] ? "true" : "false";
            TogTRYINVERTED = App.ScanOptions["TRYINVERTED"] ? "true" : "false";
            TogNOAUTOFOCUS = App.ScanOptions["NOAUTOFOCUS"] ? "true" : "false";
            TogSOUND = App.ScanOptions["SOUND"] ? "true" : "false";
            TogBASE64 = App.ScanOptions["BASE64"] ? "true" : "false";
            TogTLV = App.ScanOptions["TLV"] ? "true" : "false";
            TogCHECKDIGIT = App.ScanOptions["CHECKDIGIT"] ? "true" : "false";
            TogOPTHISTORY = App.ScanOptions["OPTHISTORY"] ? "true" : "false";
            TogUSESEMICOLON = App.ScanOptions["USESEMICOLON"] ? "true" : "false";
            TogLARGETEXT = App.ScanOptions["LARGETEXT"] ? "true" : "false";
        }

        /// <summary>
        /// These are plain auto-properties, so setting one raises no change notification and writes
        /// nothing back to App.ScanOptions. A bound view shows only the values present when it
        /// reads them.
        /// </summary>
        public string TogCODE39 { get; set; }

        public string TogCODE128 { get; set; }

        public string TogITF { get; set; }

        public string TogEAN13 { get; set; }

        public string TogEAN8 { get; set; }

        public string TogUPCA { get; set; }

        public string TogUPCE { get; set; }

        public string TogCODABAR { get; set; }

        public string TogPDF417 { get; set; }

        public string TogDATAMATRIX { get; set; }

        public string TogQRCODE { get; set; }

        public string TogMSI { get; set; }

        public string TogRSS { get; set; }

        public string TogAZTEC { get; set; }

        public string TogMAXICODE { get; set; }

        public string TogSHOWSPECIAL { get; set; }

        public string TogSHOWSPECIALVERBOSE { get; set; }

        public string TogTRYHARDER { get; set; }

        public string TogASSUMEGS1 { get; set; }

        public string TogAUTOROTATE { get; set; }

        public string TogTRYINVERTED { get; set; }

        public string TogNOAUTOFOCUS { get; set; }

        public string TogSOUND { get; set; }

        public string TogBASE64 { get; set; }

        public string TogTLV { get; set; }

        public string TogCHECKDIGIT { get; set; }

        public string TogOPTHISTORY { get; set; }

        public string TogUSESEMICOLON { get; set; }

        /// <summary>
        /// Like the others, this holds only the lowercase text set by the constructor until
        /// something assigns it.
        /// </summary>
        public string TogLARGETEXT { get; set; }

    }
}
