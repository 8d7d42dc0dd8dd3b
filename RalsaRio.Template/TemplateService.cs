using System.IO;
using System.Linq;
using System.Text;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.Template
{
    /// <summary>
    /// The HTML snippets whose {placeholders} the pages fill in (Templates/*.html, shipped in this
    /// assembly), and the rules for case levels and attachments.
    /// </summary>
    public class TemplateService : ITemplateService
    {
        /// <summary>The attachments that may be uploaded: the types that the Shell's file dialog offers.</summary>
        private static readonly string[] PermitExts = { ".jpg", ".gif", ".bmp", ".png", ".jpeg", ".rar", ".zip", ".7z", ".pdf",
            ".doc", ".docx", ".dot", ".dotx", ".xls", ".xlsx", ".ppt", ".pptx", ".pps", ".ppsx", ".pot", ".potx",
            ".prj", ".prjx", ".mdb", ".mdbx", ".mda", ".mdax", ".avi", ".wmv", ".flv" };

        /// <summary>The attachments that play in the page's player, as 019's AttModule streams them.</summary>
        private static readonly string[] PlayExts = { "swf", "flv" };

        /// <summary>Each type with its extensions; any other extension is "other".</summary>
        private static readonly string[][] AttTypes =
        {
            new[] { "word", "doc", "docx", "dot", "dotx" },
            new[] { "excel", "xls", "xlsx" },
            new[] { "ppt", "ppt", "pptx", "pps", "ppsx", "pot", "potx" },
            new[] { "pdf", "pdf" },
            new[] { "image", "jpg", "jpeg", "gif", "bmp", "png" },
            new[] { "video", "swf", "flv", "avi", "wmv" },
            new[] { "zip", "zip", "rar", "7z" }
        };

        public string GetTemplate(string name)
        {
            using (Stream stream = typeof(TemplateService).Assembly.GetManifestResourceStream("RalsaRio.Template.Templates." + name + ".html"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd().TrimEnd();
            }
        }

        public string ConvertCaseLevel(int level)
        {
            switch (level)
            {
                case 1:
                    return "初级";
                case 2:
                    return "中级";
                case 3:
                    return "高级";
                default:
                    return level.ToString();
            }
        }

        public bool GetAttIsPlay(string fileExt)
        {
            return PlayExts.Contains(Normalize(fileExt));
        }

        public string GetAttType(string fileExt)
        {
            string ext = Normalize(fileExt);
            return AttTypes.FirstOrDefault(t => t.Skip(1).Contains(ext))?[0] ?? "other";
        }

        public bool GetIsPermitAtt(string fileExt)
        {
            return PermitExts.Contains("." + Normalize(fileExt));
        }

        /// <summary>The extension in lower case without its dot; callers pass it with or without.</summary>
        private static string Normalize(string fileExt)
        {
            return (fileExt ?? "").TrimStart('.').ToLowerInvariant();
        }
    }
}
