// Stand-in for the Office interop assemblies (Microsoft.Office.Interop.PowerPoint): only the types and
// members that OfficeLib calls. PowerPoint itself, the host program, is not on this machine, so starting
// one fails as it does where Office is not installed.
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Unlike the real Application, which starts PowerPoint through COM when it is constructed,
    /// this constructor always throws a COMException; the interfaces below only declare the members
    /// OfficeLib calls.
    /// </summary>
    public class Application
    {
        public Application()
        {
            throw new COMException("PowerPoint is not installed on this machine", unchecked((int)0x80040154));
        }

        public string Version { get; }
        public Presentations Presentations { get; }
        public Presentation ActivePresentation { get; }
        public DocumentWindow ActiveWindow { get; }

        public void Activate()
        {
        }
    }

    public interface Presentations
    {
        int Count { get; }
        Presentation Add(MsoTriState WithWindow);
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    public interface Presentation
    {
        Slides Slides { get; }
        Master SlideMaster { get; }
        void Close();
        void ApplyTemplate(string FileName);
    }

    public interface Slides
    {
        int Count { get; }
        Slide this[int index] { get; }
        void Paste(int Index);
        void InsertFromFile(string FileName, int Index, int SlideStart, int SlideEnd);
        void AddSlide(int Index, CustomLayout pCustomLayout);
    }

    public interface Slide
    {
        Shapes Shapes { get; }
        void Copy();
        void Select();
    }

    public interface Shapes
    {
        void AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height);
    }

    public interface DocumentWindow
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        SlideRange SlideRange { get; }
    }

    public interface SlideRange
    {
        int SlideIndex { get; }
    }

    public interface Master
    {
        CustomLayouts CustomLayouts { get; }
    }

    public interface CustomLayouts
    {
        CustomLayout this[int index] { get; }
    }

    public interface CustomLayout
    {
    }
}
