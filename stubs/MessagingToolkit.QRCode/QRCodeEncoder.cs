// Stand-in for MessagingToolkit.QRCode (MessagingToolkit.QRCode.Codec): encodes a QR code image, handing the encoding on to ZXing.Net.
using System.Drawing;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace MessagingToolkit.QRCode.Codec
{
    public class QRCodeEncoder
    {
        public enum ENCODE_MODE
        {
            BYTE
        }

        public enum ERROR_CORRECTION
        {
            L,
            M,
            Q,
            H
        }

        public string CharacterSet { get; set; } = "UTF-8";

        /// <summary>
        /// Encode never reads this mode and leaves the choice of mode to ZXing, unlike
        /// MessagingToolkit, which encodes in the chosen mode.
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        public int QRCodeScale { get; set; } = 4;

        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; } = ERROR_CORRECTION.M;

        public Bitmap Encode(string content)
        {
            var opcoes = new QrCodeEncodingOptions
            {
                CharacterSet = CharacterSet,
                ErrorCorrection = new[] { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H }[(int)QRCodeErrorCorrect],
                Margin = 1
            };
            var escritor = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = opcoes };
            var modulos = escritor.Encode(content).Width;
            opcoes.Width = opcoes.Height = modulos * QRCodeScale;
            return escritor.Write(content);
        }
    }
}
