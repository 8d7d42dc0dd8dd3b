using System.Configuration;
using System.ComponentModel;

namespace RalsaRio.Shell.Properties
{
  // This class allows you to handle specific events on the settings class:
  // The SettingChanging event is raised before a setting's value is changed.
  // The PropertyChanged event is raised after a setting's value is changed.
  // The SettingsLoaded event is raised after the setting values are loaded.
  // The SettingsSaving event is raised before the setting values are saved.
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
    /// <summary>
    /// Synchronized wraps the one shared instance so that setting reads and writes from several
    /// threads are serialised.
    /// </summary>
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    /// <summary>
    /// Always returns that same wrapped instance, created once when the type is initialised.
    /// </summary>
    public static Settings Default 
    {
      get {
        return defaultInstance;
      }
    }

    private void SettingChangingEventHandler(object sender, System.Configuration.SettingChangingEventArgs e)
    {
    }

    private void SettingsSavingEventHandler(object sender, CancelEventArgs e)
    {
    }
  }
}
