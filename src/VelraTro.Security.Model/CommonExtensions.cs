/*
 * Small helpers shared by the providers: value checks, lenient integer parsing, lower-case MD5
 * hex, turning stored file names into absolute image URLs, and scaling and re-encoding images. It
 * also holds a Newtonsoft converter for a fixed date-time text form. ImageBaseUri is process-wide
 * state and must be set at start-up, before ImageAbsoluteUri is used.
 */
using Newtonsoft.Json.Converters;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VelraTro.Security.Model
{
    public static class CommonExtensions
    {
        /// <summary>Where the platform's image files are served from.</summary>
        public static Uri ImageBaseUri { get; set; }

        /// <summary>
        /// Strings count only if they hold a non-white-space character; any other value counts when
        /// it is not null, so 0 and false count as values.
        /// </summary>
        public static Boolean HasVal( this Object value ) => value is String text ? text.HasText() : value != null;

        public static Boolean HasText( this String value ) => !String.IsNullOrWhiteSpace(value);

        /// <summary>
        /// Never throws: null, "" and "12a" give 0, and so does a number outside the Int32 range.
        /// </summary>
        public static Int32 ToInt( this String value ) => Int32.TryParse(value, out var result) ? result : 0;

        /// <summary>
        /// Convert.ToInt32 throws OverflowException for an enum whose value does not fit an Int32.
        /// </summary>
        public static Int32 ToInt( this Enum value ) => Convert.ToInt32(value);

        /// <summary>
        /// Takes the MD5 of the UTF-8 bytes and gives it as 32 lower-case hex characters; a null
        /// string makes GetBytes throw.
        /// </summary>
        public static String MD5_32( this String value ) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(value))).ToLower();

        public static String ImageAbsoluteUri( this String fileName ) => fileName.HasText() ? new Uri(ImageBaseUri, fileName).ToString() : null;

        public static Image Zoom( this Image image, Size size, Boolean keepRatio )
        {
            if (keepRatio)
            {
                // Fits the image inside the box. A 300×400 image into 16×16 gives ratio min(0.053,
                // 0.04) = 0.04, and so 12×16. Max keeps each side at least 1 pixel. Without
                // keepRatio the image is stretched to the exact size.
                var ratio = Math.Min((Double)size.Width / image.Width, (Double)size.Height / image.Height);
                size = new Size(Math.Max(1, (Int32)(image.Width * ratio)), Math.Max(1, (Int32)(image.Height * ratio)));
            }

            // Returns a new Bitmap and leaves the source unchanged; the caller must dispose both.
            return new Bitmap(image, size);
        }

        public static Byte[] ToBytes( this Image image, ImageFormat format, Int32 quality )
        {
            using (var stream = new MemoryStream())
            using (var parameters = new EncoderParameters(1))
            {
                // The Quality encoder parameter takes a long; for JPEG it runs from 0 to 100.
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (Int64)quality);
                // First throws InvalidOperationException when no installed encoder matches the
                // format, as with MemoryBmp.
                image.Save(stream, ImageCodecInfo.GetImageEncoders().First(p => p.FormatID == format.Guid), parameters);
                return stream.ToArray();
            }
        }
    }

    public class JsonDateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Gives 24-hour time to the second, with no fraction and no time zone.
        /// </summary>
        public JsonDateTimeConverter() => DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
