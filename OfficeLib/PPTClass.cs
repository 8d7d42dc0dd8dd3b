/*
 * Each public method attaches to a running PowerPoint through the COM running object table, or
 * starts a new one if none is registered, and stops unless its version parses to 12.0 or higher.
 * It then makes sure a presentation is open before changing the active presentation. The slide and
 * image inserts both pick a target slide from the active window's selection and fall back to the
 * last slide when that lookup throws. Slides from another file are placed after that slide, while
 * a picture is added onto it. Nothing is kept between calls, so each method repeats the attach and
 * version check on its own.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace OfficeLib
{
    public class PPTClass
    {
        /// <summary>
        /// Version exactly 12.0 copies and pastes source slides one at a time through the
        /// clipboard, and later versions use InsertFromFile instead.
        /// </summary>
        public void InsertPPTPageToActivePPT(string insertFilePath)
        {
            Microsoft.Office.Interop.PowerPoint.Application my_PPT;
            try
            {
                // A COMException here means no instance is registered and falls through to
                // creating one, while any other exception is rethrown with a generic message.
                my_PPT = (Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetActiveObject("PowerPoint.Application");
            }
            catch (COMException ex)
            {

                try
                {
                    my_PPT = new Microsoft.Office.Interop.PowerPoint.Application();
                }
                catch (COMException ex2)
                {
                    // A COMException while creating the Application means PowerPoint cannot be
                    // started, so the method ends here with its own message.
                    throw new Exception("没有完整安装Office");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("打开错误");
            }

            // Version is a string, and parsing it with the invariant culture keeps the dot read as
            // a decimal separator whatever the thread's locale.
            if (Convert.ToDouble(my_PPT.Version, System.Globalization.CultureInfo.InvariantCulture) < 12.0)
                throw new Exception("必须安装Office2007或Office2010");
            else
                if (Convert.ToDouble(my_PPT.Version, System.Globalization.CultureInfo.InvariantCulture) == 12.0)
                {
                    // currentPresentation is captured before the source file is opened, so pasting
                    // targets it even if the opened file takes focus.
                    Microsoft.Office.Interop.PowerPoint.Presentation currentPresentation = null;
                    int afterSlideIndex = 0;
                    Microsoft.Office.Interop.PowerPoint.Presentation insertPresentation = null;
                    my_PPT.Activate();
                    if (my_PPT.Presentations.Count < 1)
                    {
                        // Adding with msoTrue gives the new presentation a window, which
                        // ActiveWindow and ActivePresentation below rely on.
                        currentPresentation = my_PPT.Presentations.Add(MsoTriState.msoTrue);
  
                    }
                    else
                    {
                        currentPresentation = my_PPT.ActivePresentation;
                    }

                    if (my_PPT.ActivePresentation.Slides.Count == 0)
                    {
                        afterSlideIndex = 0;
                    }
                    else
                    {
                        try
                        {
                            // When the selection holds no slide range, reading SlideIndex throws
                            // and the catch falls back to the last slide, so the new slides go to
                            // the end.
                            afterSlideIndex = my_PPT.ActiveWindow.Selection.SlideRange.SlideIndex;
                        }
                        catch (Exception ex)
                        {
                            afterSlideIndex = my_PPT.ActivePresentation.Slides.Count;
                        }
                    }
        
                    // The arguments are ReadOnly false, Untitled false and WithWindow true. The
                    // source is closed in the finally block below.
                    insertPresentation = my_PPT.Presentations.Open(insertFilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                    try
                    {
                        for (int i = 1; i <= insertPresentation.Slides.Count; i++)
                        {
                            insertPresentation.Slides[i].Copy();
                            // Pasting at afterSlideIndex + i keeps the source order; with
                            // afterSlideIndex 3 and two source slides, they land at positions 4
                            // and 5.
                            currentPresentation.Slides.Paste(afterSlideIndex + i);
                        }
                    }
                    finally
                    {
                        // The copied source is closed once every slide is pasted, or when the copy
                        // loop throws.
                        insertPresentation.Close();
                    }
                
                }
                else
                {
                    if (my_PPT.Presentations.Count < 1)
                    {
                        my_PPT.Presentations.Add(MsoTriState.msoTrue);
                    }
                    // The same target rule as the 12.0 branch applies: 0 for an empty
                    // presentation, otherwise the selected or last slide.
                    int afterSlideIndex = 0;
                    if (my_PPT.ActivePresentation.Slides.Count == 0)
                    {
                        
                        afterSlideIndex = 0;
                    }
                    else
                    {
                        try
                        {
                            afterSlideIndex = my_PPT.ActiveWindow.Selection.SlideRange.SlideIndex;
                        }
                        catch (Exception ex)
                        {
                            afterSlideIndex = my_PPT.ActivePresentation.Slides.Count;
                        }
                    }

                    // SlideStart 1 and SlideEnd -1 take every slide of the file and insert them
                    // after slide afterSlideIndex, or at the front when it is 0.
                    my_PPT.ActivePresentation.Slides.InsertFromFile(insertFilePath, afterSlideIndex, 1, -1);
                    // The first inserted slide sits at afterSlideIndex + 1; with afterSlideIndex 0
                    // that is slide 1.
                    my_PPT.ActivePresentation.Slides[afterSlideIndex + 1].Select();
    
   
            
                    my_PPT.Activate();
                }
        }
        /// <summary>
        /// Applies a design file to the active presentation, creating a presentation first if none
        /// is open.
        /// </summary>
        public void UsePptTemplate(string templatePath)
        {
            Microsoft.Office.Interop.PowerPoint.Application my_PPT;
            try
            {
                my_PPT = (Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetActiveObject("PowerPoint.Application");
            }
            catch (COMException ex)
            {

                try
                {
                    my_PPT = new Microsoft.Office.Interop.PowerPoint.Application();
                }
                catch (COMException ex2)
                {
                    throw new Exception("没有完整安装Office");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("打开错误");
            }
            if (Convert.ToDouble(my_PPT.Version, System.Globalization.CultureInfo.InvariantCulture) < 12.0)
                throw new Exception("必须安装Office2007或Office2010");

                my_PPT.Activate();
                if (my_PPT.Presentations.Count < 1)
                {
                    my_PPT.Presentations.Add(MsoTriState.msoTrue);
                }
                // An empty presentation first receives all of the template's slides, so applying
                // the design leaves it with content rather than no slides.
                if (my_PPT.ActivePresentation.Slides.Count == 0)
                {
                    my_PPT.ActivePresentation.Slides.InsertFromFile(templatePath, 0, 1, -1);
                    
                }
                my_PPT.ActivePresentation.ApplyTemplate(templatePath);

               
        }
        /// <summary>
        /// Adds a picture to the selected slide, or to a newly added first slide when the
        /// presentation has none.
        /// </summary>
        public void InsertImageToActivePPT(string insertFilePath)
        {
            
            Microsoft.Office.Interop.PowerPoint.Application my_PPT;
            try
            {
                my_PPT = (Microsoft.Office.Interop.PowerPoint.Application)Marshal.GetActiveObject("PowerPoint.Application");
            }
            catch (COMException ex)
            {

                try
                {
                    my_PPT = new Microsoft.Office.Interop.PowerPoint.Application();
                }
                catch (COMException ex2)
                {
                    throw new Exception("没有完整安装Office");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("打开错误");
            }
            int slideIndex;
            if (Convert.ToDouble(my_PPT.Version, System.Globalization.CultureInfo.InvariantCulture) < 12.0)
                throw new Exception("必须安装Office2007或Office2010");
            if (my_PPT.Presentations.Count < 1)
            {
                my_PPT.Presentations.Add(MsoTriState.msoTrue);
            }
            if (my_PPT.ActivePresentation.Slides.Count == 0)
            {
                slideIndex = 1;
                // The new slide uses the master's first custom layout, and slideIndex 1 points the
                // picture at it.
                my_PPT.ActivePresentation.Slides.AddSlide(1, my_PPT.ActivePresentation.SlideMaster.CustomLayouts[1]);
            }
            else
            {
                 try
                 {
                     // This falls back to the last slide when the selection has no slide range,
                     // the same way as the slide insert.
                     slideIndex = my_PPT.ActiveWindow.Selection.SlideRange.SlideIndex;
                 }
                 catch (Exception ex)
                 {
                     slideIndex = my_PPT.ActivePresentation.Slides.Count;
                 }
            }
    
            // The picture is linked to the file and also saved with the document, placed at the
            // top-left corner, and sizes of -1 keep the image's own width and height.
            my_PPT.ActivePresentation.Slides[slideIndex].Shapes.AddPicture(insertFilePath, MsoTriState.msoTrue,
                                                                                   MsoTriState.msoTrue, 0.0F,
                                                                                   0.0F, -1.0F, -1.0F);

            my_PPT.Activate();
        }
        
    }
}
