// Stand-in for the Office interop assemblies (Microsoft.Office.Interop.Word): only the types and members
// that OfficeLib calls. Word itself, the host program, is not on this machine, so starting one fails as it
// does where Office is not installed.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Application()
        {
            throw new COMException("Word is not installed on this machine", unchecked((int)0x80040154));
        }

        public string Version { get; }
        public Documents Documents { get; }
        public Document ActiveDocument { get; }
        public bool Visible { get; set; }

        public void Activate()
        {
        }
    }

    public interface Documents
    {
        int Count { get; }
        void Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible);
    }

    public interface Document
    {
        void ApplyDocumentTheme(string FileName);
        Range Range(ref object Start, ref object End);
    }

    public interface Range
    {
        void InsertFile(string FileName, ref object Range, ref object ConfirmConversions, ref object Link, ref object Attachment);
    }
}
