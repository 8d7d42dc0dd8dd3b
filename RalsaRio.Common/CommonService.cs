/*
 * Gathers stateless helpers that other parts reach through GlobalServices.CommonService: UTF-8 URL
 * encoding and HTML decoding, MD5 hex digests, a daily error log, text files, the machine's MAC
 * and IPv4 address, a DES cipher over base64 text, and JPEG scaling and saving. All cipher methods
 * go through Transform, so a string encrypted with a key comes back from DecryptString only with
 * that same key. The one-argument overloads and DecryptFile use DefaultKey. The class keeps no
 * state besides that constant, so its calls need no order.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.Common
{
    /// <summary>
    /// Helpers shared by the parts: URL and HTML coding, hashes, the log, files, images, and the wire
    /// cipher (DES on base64 text) that the remote server mirrors.
    /// </summary>
    public class CommonService : ICommonService
    {
        /// <summary>The program's own DES key, for the session id, the login file and downloaded files.</summary>
        private const string DefaultKey = "RalsaRio";

        public string MyUrlEnCode(string str)
        {
            // With UTF-8, each non-ASCII character becomes its UTF-8 bytes as %xx and a space
            // becomes '+', so "a b" gives "a+b".
            return HttpUtility.UrlEncode(str, Encoding.UTF8);
        }

        public string HtmlDecode(string str)
        {
            return HttpUtility.HtmlDecode(str);
        }

        public void WriteLog(Exception ex)
        {
            // Any failure while logging is swallowed, so WriteLog never throws back into the catch
            // block that called it.
            try
            {
                // Each day gets one file under Log beside the program, named yyyyMMdd.log, so
                // every exception of a day lands in the same file.
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
                // CreateDirectory does nothing when the folder already exists, so it can run on
                // every call.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Each entry is the time followed by ex.ToString(), which carries the type,
                // message, inner exceptions and stack trace.
                File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss ") + ex + Environment.NewLine, Encoding.UTF8);
            }
            catch
            {
            }
        }

        public void WriteTxt(string path, string text)
        {
            // GetDirectoryName gives an empty string for a bare file name such as "a.txt", which
            // means the current folder, so there is nothing to create.
            string folder = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Overwrites any existing file. Encoding.UTF8 makes WriteAllText start the file with a
            // UTF-8 byte order mark.
            File.WriteAllText(path, text, Encoding.UTF8);
        }

        public string GetMD5Hash(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                // The stream is hashed in chunks, so a large file is never held in memory whole.
                return ToHex(md5.ComputeHash(stream));
            }
        }

        public string MD5EncryptStr(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null string hashes the same as the empty string instead of throwing.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")));
            }
        }

        private static string ToHex(byte[] hash)
        {
            // "x2" gives two lowercase hex digits per byte, so byte 10 becomes "0a" and a 16-byte
            // MD5 gives 32 characters.
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        /// <summary>The MAC of the first working network card; today's long date when there is none.</summary>
        public string GetLocalMac()
        {
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string mac = nic.GetPhysicalAddress().ToString();
                    // Loopback cards are skipped, and so is any card whose address is empty or all
                    // zeros, because Trim('0') leaves nothing. The enumeration order decides which
                    // card wins.
                    if (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Trim('0').Length > 0)
                    {
                        return mac;
                    }
                }
            }
            catch
            {
            }
            // The fallback is never empty, but it changes from day to day and with the culture.
            return DateTime.Now.ToLongDateString();
        }

        public string GetLocalIP()
        {
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    // Only IPv4 addresses that are not loopback count; IPv6 addresses from the
                    // lookup are passed over.
                    if (address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address))
                    {
                        return address.ToString();
                    }
                }
            }
            catch
            {
            }
            return "127.0.0.1";
        }

        public byte[] DecryptFile(string filePath)
        {
            // The whole file is read and decrypted in memory. Unlike DecryptString, nothing is
            // caught here, so bad data or a failed read throws to the caller.
            return Transform(File.ReadAllBytes(filePath), DefaultKey, false);
        }

        public string EncryptString(string text)
        {
            return EncryptString(text, DefaultKey);
        }

        public string DecryptString(string text)
        {
            return DecryptString(text, DefaultKey);
        }

        public string EncryptString(string text, string key)
        {
            if (text == null)
            {
                return null;
            }
            // The UTF-8 bytes are padded to whole 8-byte blocks before base64. A 5-byte text pads
            // to 8 bytes and gives 12 characters; an 8-byte text gets a full pad block, so 16
            // bytes give 24 characters.
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text), key, true));
        }

        /// <summary>Null for a null text or one that this key does not decrypt.</summary>
        public string DecryptString(string text, string key)
        {
            try
            {
                // A null text makes FromBase64String throw, text that is not base64 throws
                // FormatException, and a wrong key usually fails the padding check. Each of these
                // ends in the catch below.
                return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(text), key, false));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>DES in CBC mode with PKCS7 padding; the key's first eight bytes are key and IV.</summary>
        private static byte[] Transform(byte[] data, string key, bool encrypt)
        {
            byte[] keyBytes = new byte[8];
            // Only the first eight UTF-8 bytes of the key count, and shorter keys are padded with
            // zero bytes. So "abcdefghij" and "abcdefgh" act as the same key, and a multibyte
            // character can be cut in half.
            Encoding.UTF8.GetBytes(key ?? "").Take(8).ToArray().CopyTo(keyBytes, 0);
            // CBC and PKCS7 are the defaults of DES.Create, which is why neither is set here.
            using (DES des = DES.Create())
            using (ICryptoTransform transform = encrypt ? des.CreateEncryptor(keyBytes, keyBytes) : des.CreateDecryptor(keyBytes, keyBytes))
            {
                // One TransformFinalBlock call handles all the data, adding padding when
                // encrypting and checking and stripping it when decrypting.
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>Scales the image by multiple, then cuts the rectangle at (x, y) of the given size.</summary>
        public Image ImgScaleCut(Image image, double multiple, int x, int y, int width, int height)
        {
            // The caller owns the returned bitmap and must dispose it.
            Bitmap result = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                // The source rectangle is the target divided by multiple, which maps it back to
                // the original's pixels. With multiple 2, x 100, y 50, width 200 and height 100,
                // the source is (50, 25, 100, 50), drawn twice as large. The casts truncate.
                g.DrawImage(image, new Rectangle(0, 0, width, height),
                    new Rectangle((int)(x / multiple), (int)(y / multiple), (int)(width / multiple), (int)(height / multiple)),
                    GraphicsUnit.Pixel);
            }
            return result;
        }

        /// <summary>Saves the image as a JPEG of the given quality (0-100).</summary>
        public void SaveImg(Image image, long quality, string path)
        {
            // First() throws InvalidOperationException if no JPEG encoder is installed.
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                // The Quality parameter is given as a long.
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                image.Save(path, jpeg, parameters);
            }
        }
    }
}
