/*
 * Image utilities: finding a MIME type from a decoded image, an ImageFormat or raw bytes;
 * detecting a format from a buffer's leading bytes; re-encoding images as PNG; fitting one size
 * inside another while keeping the aspect ratio; and producing fully transparent images. The
 * byte-based MIME lookup first calls GetContentType, which checks the buffer's first bytes against
 * a table of prefixes, then passes a short format name to FlowFunctions.GetMediaMimeType. The
 * ImageFormat-based lookup instead asks the installed GDI+ decoders.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;


namespace Flow.Common 
{
    public static class ImageHelper
    {
        public static string GetMimeType(this Image image)
        {
            // RawFormat is the format the image was decoded from, so an image loaded from JPEG
            // data reports the JPEG decoder's type.
            return GetMimeType(image.RawFormat);
        }

        public static string GetMimeType(this ImageFormat imageFormat)
        {
            var decoders = ImageCodecInfo.GetImageDecoders();
            // Decoders are matched by format GUID; a format with no installed decoder, such as
            // that of a bitmap created in memory, falls back to the bare string "image".
            var codec = decoders.FirstOrDefault(codec1 => codec1.FormatID == imageFormat.Guid);
            return codec != null ? codec.MimeType : "image";
        }

        public static string GetMimeType(byte[] imageBytes)
        {
            string mimeType = string.Empty;
            // For bytes that match no known prefix, GetContentType throws instead of returning
            // null, and the exception passes on to the caller of this method.
            ImageFormat imgFormat = ImageHelper.GetContentType(imageBytes);

            if (imgFormat != null)
            {
                // Each recognised format is turned into a short name, and
                // FlowFunctions.GetMediaMimeType supplies the actual MIME string.
                if (imgFormat == ImageFormat.Gif)
                {
                    mimeType = FlowFunctions.GetMediaMimeType("gif");
                }
                else if (imgFormat == ImageFormat.Png)
                {
                    mimeType = FlowFunctions.GetMediaMimeType("png");
                }
                else if (imgFormat == ImageFormat.Jpeg)
                {
                    mimeType = FlowFunctions.GetMediaMimeType("jpeg");
                }
                else if (imgFormat == ImageFormat.Tiff)
                {
                    mimeType = FlowFunctions.GetMediaMimeType("tiff");
                }
                else if (imgFormat == ImageFormat.Bmp)
                {
                    mimeType = FlowFunctions.GetMediaMimeType("bmp");
                }
            }
            return mimeType;
        }

        /// <summary>
        /// Maps leading byte sequences to formats, with several prefixes per format for some
        /// formats. Keys are arrays, so in this code they are compared element by element through
        /// StartsWith, never looked up by key.
        /// </summary>
        private static readonly Dictionary<byte[], ImageFormat> imageFormatDecoders = new Dictionary<byte[], ImageFormat>
                                                                                          {
                                                                                              
                                                                                                { new byte[]{0x42, 0x4D}, ImageFormat.Bmp },
                                                                                                { new byte[]{0x47, 0x49, 0x46, 0x38, 0x37, 0x61}, ImageFormat.Gif },
                                                                                                { new byte[]{0x47, 0x49, 0x46, 0x38, 0x39, 0x61}, ImageFormat.Gif },
                                                                                                { new byte[]{0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A}, ImageFormat.Png },
                                                                                                { new byte[]{0xff, 0xd8}, ImageFormat.Jpeg },
                                                                                                { new byte[]{0x49, 0x20, 0x49}, ImageFormat.Tiff },
                                                                                                { new byte[]{0x49, 0x49, 0x2A, 0x00}, ImageFormat.Tiff },
                                                                                                { new byte[]{0x4D, 0x4D, 0x00, 0x2A}, ImageFormat.Tiff },
                                                                                                { new byte[]{0x4D, 0x4D, 0x00, 0x2B}, ImageFormat.Tiff }
                                                      
                                                      };

        public static ImageFormat GetContentType(byte[] imageBytes)
        {
            using (var reader = new MemoryStream(imageBytes))
            {
                using (var binaryReader = new BinaryReader(reader))
                {
                    // The longest prefix sets the maximum number of bytes read. After each byte is
                    // read, every prefix is tested, so a two-byte prefix can match after the
                    // second read. A buffer shorter than the byte being read makes ReadByte throw
                    // EndOfStreamException instead of the ArgumentException below.
                    var maxMagicBytesLength = imageFormatDecoders.Keys.OrderByDescending(x => x.Length).First().Length;
                    var magicBytes = new byte[maxMagicBytesLength];
                    for (var i = 0; i < maxMagicBytesLength; i += 1)
                    {
                        magicBytes[i] = binaryReader.ReadByte();

                        foreach (var kvPair in imageFormatDecoders)
                        {
                            if (StartsWith(magicBytes, kvPair.Key))
                            {
                                return kvPair.Value;
                            }
                        }
                    }
                    // Reached only when every byte up to the longest prefix length has been read
                    // and no prefix matched.
                    throw new ArgumentException("Could not recognise image format", "binaryReader");
                }
            }
        }

        private static bool StartsWith(this byte[] thisBytes, byte[] thatBytes)
        {
            // Compares only as many bytes as the prefix holds; thisBytes must be at least that
            // long, which holds here because the buffer is sized to the longest key.
            for (int i = 0; i < thatBytes.Length; i += 1)
            {
                if (thisBytes[i] != thatBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static byte[] ConvertImageToByteArray(Image image, ImageFormat imgFormat = null)
        {

            using (var ms = new MemoryStream())
            {
                // A null format means PNG.
                image.Save(ms, imgFormat ?? ImageFormat.Png);
                return ms.ToArray();
            }
        }

        public static Size AdaptProportionalSize(Size szMax, Size szReal)
        {
            // Any zero or negative dimension in either size returns Size.Empty.
            if (szMax.Width < 1 || szMax.Height < 1 || szReal.Width < 1 || szReal.Height < 1) { return Size.Empty; }

            int width;
            int height;

            double maxRatio = (double)szMax.Width / (double)szMax.Height;
            double realRatio = (double)szReal.Width / (double)szReal.Height;

            // When the real image is relatively wider than the box, width limits the result;
            // otherwise height does. Math.Min keeps the result no larger than the real image, so
            // it is never enlarged. Example: box 200x100 with image 400x100 gives 200 by
            // round(200/4)=50; box 200x100 with image 100x100 gives 100x100.
            if (maxRatio < realRatio)
            {

                width = Math.Min(szMax.Width, szReal.Width);
                height = (int)Math.Round((double)width / realRatio);
            }
            else
            {
                height = Math.Min(szMax.Height, szReal.Height);
                width = (int)Math.Round((double)height * realRatio);
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Convert a byte array to a PNG keeping the dimensions of the source image. 
        /// </summary>
        /// <param name="logo">logo from client table</param>
        /// <returns>byte array that represents a PNG image of the client logo</returns>
        public static byte[] ConvertToPng(byte[] logo)
        {
            Image img = null;
            // Image.FromStream needs its stream to stay open while the image is in use, so the PNG
            // save happens inside this using block.
            using (MemoryStream stream = new MemoryStream(logo, 0, logo.Length))
            {
                stream.Write(logo, 0, logo.Length);
                stream.Position = 0;
                // The stream is fixed to the input bytes, so the write above overwrites them with
                // the same bytes; decoding reads the buffer from the start.
                img = Image.FromStream(stream);
                using (MemoryStream s = new MemoryStream())
                {
                    img.Save(s, System.Drawing.Imaging.ImageFormat.Png);
                    return s.ToArray();
                }
            }
        }

        /// <summary>
        /// Dimensions and 100% transparent background
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Bitmap CreateEmptyImg(int width, int height)
        {
            // new Bitmap(width, height) uses a 32-bit ARGB pixel format, which lets
            // Clear(Color.Transparent) make every pixel fully transparent; a non-positive size
            // makes the constructor throw ArgumentException.
            Bitmap bmp = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(bmp);

            g.Clear(Color.Transparent);
            g.Flush();

            return bmp;
        }

        /// <summary>
        /// Dimensions and 100% transparent background as PNG
        /// </summary>
        /// <param name="width">Pixels</param>
        /// <param name="height">Pixels</param>
        /// <param name="s">Output stream for image - use s.WriteTo() for async</param>
        public static void WriteEmptyImg(int width, int height, Stream s)
        {
            Bitmap bmp = CreateEmptyImg(width, height);

            using (MemoryStream mem = new MemoryStream())
            {
                // PNG keeps the alpha channel, so the transparent pixels survive. The image is
                // encoded into memory first and then copied to s in one WriteTo call.
                bmp.Save(mem, ImageFormat.Png);
                mem.WriteTo(s);
            }
        }

    }
}
