/*
 * Looks up objects, streams and strings in the assembly's embedded resources through the generated
 * Properties.Resources.ResourceManager, optionally for a given culture, and shows message boxes.
 * Every lookup catches any exception, so failures reach callers as null for objects and streams,
 * or as string.Empty for strings.
 */
using System.Globalization;
using System.Windows.Forms;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.MessageResource
{
    public class MessageResourceService : IMessageResourceService
    {
        public object GetResourceObject(string name)
        {
            try
            {
                // Uses the current UI culture; a name that is absent yields null from
                // ResourceManager rather than an exception.
                return Properties.Resources.ResourceManager.GetObject(name);
            }
            catch
            {
                return null;
            }
        }

        public object GetResourceObject(string name, CultureInfo culture)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetObject(name, culture);
            }
            catch
            {
                return null;
            }
        }

        public System.IO.Stream GetResourceStream(string name)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetStream(name);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Declared as object, so callers need a cast to reach the Stream.
        /// </summary>
        public object GetResourceStream(string name, CultureInfo culture)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetStream(name, culture);
            }
            catch
            {
                return null;
            }
        }

        public string GetResourceString(string name)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetString(name);
            }
            catch
            {
                // Only reached on an exception; a missing name returns null from GetString, not
                // this empty string.
                return string.Empty;
            }
        }

        public object GetResourceString(string name, CultureInfo culture)
        {
            try
            {
                return Properties.Resources.ResourceManager.GetString(name, culture);
            }
            catch
            {
                return string.Empty;
            }
        }

        public void ShowMessageByRes(string name)
        {
            // A failed lookup shows an empty box; no icon is set, unlike ShowMessageByText.
            MessageBox.Show(GetResourceString(name), "提示");
        }

        public void ShowMessageByText(string msg)
        {
            MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
