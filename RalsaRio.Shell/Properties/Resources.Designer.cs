using System.Drawing;
using System.Resources;

namespace RalsaRio.Shell.Properties
{
    /// <summary>The Shell's icons and images, read from Resources.resx (blank placeholders).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("RalsaRio.Shell.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static Icon onlinelogo { get { return (Icon)ResourceManager.GetObject("onlinelogo"); } }
        internal static Icon offlinelogo { get { return (Icon)ResourceManager.GetObject("offlinelogo"); } }
        internal static Icon Ralsario_Message2 { get { return (Icon)ResourceManager.GetObject("Ralsario_Message2"); } }
        internal static Icon msg { get { return (Icon)ResourceManager.GetObject("msg"); } }
        internal static Bitmap connect { get { return (Bitmap)ResourceManager.GetObject("connect"); } }
        internal static Bitmap disconnect { get { return (Bitmap)ResourceManager.GetObject("disconnect"); } }
        internal static Bitmap msgNew { get { return (Bitmap)ResourceManager.GetObject("msgNew"); } }
        internal static Bitmap StatusBar_Message { get { return (Bitmap)ResourceManager.GetObject("StatusBar_Message"); } }
        internal static Bitmap more_n { get { return (Bitmap)ResourceManager.GetObject("more_n"); } }
        internal static Bitmap more_m { get { return (Bitmap)ResourceManager.GetObject("more_m"); } }
        internal static Bitmap more_c { get { return (Bitmap)ResourceManager.GetObject("more_c"); } }
        internal static Bitmap Navigation_Min_RollOut { get { return (Bitmap)ResourceManager.GetObject("Navigation_Min_RollOut"); } }
        internal static Bitmap Navigation_Min_RollOver { get { return (Bitmap)ResourceManager.GetObject("Navigation_Min_RollOver"); } }
        internal static Bitmap Navigation_Min_Click { get { return (Bitmap)ResourceManager.GetObject("Navigation_Min_Click"); } }
        internal static Bitmap Navigation_Close_RollOut { get { return (Bitmap)ResourceManager.GetObject("Navigation_Close_RollOut"); } }
        internal static Bitmap Navigation_Close_RollOver { get { return (Bitmap)ResourceManager.GetObject("Navigation_Close_RollOver"); } }
        internal static Bitmap Navigation_Close_Click { get { return (Bitmap)ResourceManager.GetObject("Navigation_Close_Click"); } }
        internal static Bitmap Navigation_Module_Train_RollOut { get { return (Bitmap)ResourceManager.GetObject("Navigation_Module_Train_RollOut"); } }
        internal static Bitmap Navigation_Module_Train_RollOver { get { return (Bitmap)ResourceManager.GetObject("Navigation_Module_Train_RollOver"); } }
        internal static Bitmap Navigation_Module_Train_Avctivate { get { return (Bitmap)ResourceManager.GetObject("Navigation_Module_Train_Avctivate"); } }
        internal static Bitmap Navigation_Background { get { return (Bitmap)ResourceManager.GetObject("Navigation_Background"); } }
        internal static Bitmap home_n { get { return (Bitmap)ResourceManager.GetObject("home_n"); } }
        internal static Bitmap home_m { get { return (Bitmap)ResourceManager.GetObject("home_m"); } }
        internal static Bitmap home_c { get { return (Bitmap)ResourceManager.GetObject("home_c"); } }
        internal static Bitmap quiz_n { get { return (Bitmap)ResourceManager.GetObject("quiz_n"); } }
        internal static Bitmap quiz_m { get { return (Bitmap)ResourceManager.GetObject("quiz_m"); } }
        internal static Bitmap quiz_c { get { return (Bitmap)ResourceManager.GetObject("quiz_c"); } }
        internal static Bitmap case_n { get { return (Bitmap)ResourceManager.GetObject("case_n"); } }
        internal static Bitmap case_m { get { return (Bitmap)ResourceManager.GetObject("case_m"); } }
        internal static Bitmap case_c { get { return (Bitmap)ResourceManager.GetObject("case_c"); } }
        internal static Bitmap help_n { get { return (Bitmap)ResourceManager.GetObject("help_n"); } }
        internal static Bitmap help_m { get { return (Bitmap)ResourceManager.GetObject("help_m"); } }
        internal static Bitmap help_c { get { return (Bitmap)ResourceManager.GetObject("help_c"); } }
        internal static Bitmap material_n { get { return (Bitmap)ResourceManager.GetObject("material_n"); } }
        internal static Bitmap material_m { get { return (Bitmap)ResourceManager.GetObject("material_m"); } }
        internal static Bitmap material_c { get { return (Bitmap)ResourceManager.GetObject("material_c"); } }
        internal static Bitmap pattern_n { get { return (Bitmap)ResourceManager.GetObject("pattern_n"); } }
        internal static Bitmap pattern_m { get { return (Bitmap)ResourceManager.GetObject("pattern_m"); } }
        internal static Bitmap pattern_c { get { return (Bitmap)ResourceManager.GetObject("pattern_c"); } }
        internal static Bitmap toolbox_n { get { return (Bitmap)ResourceManager.GetObject("toolbox_n"); } }
        internal static Bitmap toolbox_m { get { return (Bitmap)ResourceManager.GetObject("toolbox_m"); } }
        internal static Bitmap toolbox_c { get { return (Bitmap)ResourceManager.GetObject("toolbox_c"); } }
        internal static Bitmap custom_n { get { return (Bitmap)ResourceManager.GetObject("custom_n"); } }
        internal static Bitmap custom_m { get { return (Bitmap)ResourceManager.GetObject("custom_m"); } }
        internal static Bitmap custom_c { get { return (Bitmap)ResourceManager.GetObject("custom_c"); } }
        internal static Bitmap share_n { get { return (Bitmap)ResourceManager.GetObject("share_n"); } }
        internal static Bitmap share_m { get { return (Bitmap)ResourceManager.GetObject("share_m"); } }
        internal static Bitmap share_c { get { return (Bitmap)ResourceManager.GetObject("share_c"); } }
        internal static Bitmap r { get { return (Bitmap)ResourceManager.GetObject("r"); } }
        internal static Bitmap l { get { return (Bitmap)ResourceManager.GetObject("l"); } }
        internal static Bitmap zoom { get { return (Bitmap)ResourceManager.GetObject("zoom"); } }
        internal static Bitmap MessageBox_Bottom_Background { get { return (Bitmap)ResourceManager.GetObject("MessageBox_Bottom_Background"); } }
        internal static Bitmap MessageCenter_Ico { get { return (Bitmap)ResourceManager.GetObject("MessageCenter_Ico"); } }
        internal static Bitmap MessageBox_Title_Background { get { return (Bitmap)ResourceManager.GetObject("MessageBox_Title_Background"); } }
    }
}
