using System;
using System.Linq;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace OfficeLib
{
    public class WordClass
    {
        /// <summary>
        /// Attaches to a running Word or starts one, then applies a theme file to the active
        /// document, requiring version 12.0 or later.
        /// </summary>
        public void UseWordTemplate(string templatePath)
        {
            Microsoft.Office.Interop.Word.Application myWord = ActiveWord();
            myWord.ActiveDocument.ApplyDocumentTheme(templatePath);
            // A Word started here stays hidden by default, so it is made visible after the theme
            // is applied.
            myWord.Visible = true;
            myWord.Activate();

        }

        /// <summary>
        /// Attaches to a running Word or starts one, requiring version 12.0 or later, with a document open.
        /// </summary>
        private static Microsoft.Office.Interop.Word.Application ActiveWord()
        {
            Microsoft.Office.Interop.Word.Application myWord;
            try
            {
                myWord = (Microsoft.Office.Interop.Word.Application)Marshal.GetActiveObject("Word.Application");
            }
            catch (COMException ex)
            {

                try
                {
                    myWord = new Microsoft.Office.Interop.Word.Application();
                }
                catch (COMException ex2)
                {
                    throw new Exception("未完整安装Office");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("打开错误");
            }
            // Missing.Value lets the optional COM parameters of Documents.Add take their defaults.
            object missing = System.Reflection.Missing.Value;
            if (Convert.ToDouble(myWord.Version, System.Globalization.CultureInfo.InvariantCulture) < 12.0)
                throw new Exception("必须安装Office2007或Office2010");
            // A document is created when none is open, so ActiveDocument exists before the theme
            // is applied.
            if (myWord.Documents.Count < 1)
            {
                myWord.Documents.Add(ref missing, ref missing, ref missing, ref missing);
            }
            return myWord;
        }

        /// <summary>
        /// Attaches to a running Word or starts one, then inserts a cover file at the start of the
        /// active document, requiring version 12.0 or later.
        /// </summary>
        public void InsertWordCover(string coverPath)
        {
            Microsoft.Office.Interop.Word.Application myWord = ActiveWord();
            object missing = System.Reflection.Missing.Value;
            // A cover comes before the first page, so the file goes into the empty range at position 0.
            object start = 0;
            myWord.ActiveDocument.Range(ref start, ref start).InsertFile(coverPath, ref missing, ref missing, ref missing, ref missing);
            myWord.Visible = true;
            myWord.Activate();
        }
    }
}
