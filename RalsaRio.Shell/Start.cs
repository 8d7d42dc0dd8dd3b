/*
 * Creates the main ShellForm and runs it as the application's UI: ConstructWorkItem must be called
 * first, since it registers this object as GlobalServices.UIService and builds the form that
 * MainForm, ShowShellForm and DestroyWorkItem use.
 */
using System.Windows.Forms;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;


namespace RalsaRio.Shell
{
    public class Start : ApplicationContext, IWorkItem, IUIService
    {
        ShellForm _shellForm;

        public void ConstructWorkItem()
        {
            GlobalServices.UIService = this;
            _shellForm = new ShellForm();
        }
        public void DestroyWorkItem()
        {
            _shellForm.Close();
        }

        public Form MainForm
        {
            get { return _shellForm; }
        }

        public void ShowShellForm()
        {
            // Application.Run blocks the calling thread until the form closes.
            Application.Run(_shellForm);
        }
    }
}
