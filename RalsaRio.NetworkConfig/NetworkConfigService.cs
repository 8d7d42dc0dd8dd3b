/*
 * Reads and edits the proxy setting, kept as one address string in a text file beside the program.
 * LoadWebProxy turns the file into a WebProxy, or null when the file is missing or blank.
 * ShowNetworkConfigForm opens a small modal dialog filled from that setting. On OK it sets
 * GlobalStates.Proxy first, then saves the file and tells RequestService, so an address that
 * cannot be parsed changes neither the state nor the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using RalsaRio.Interfaces;
using RalsaRio.Interfaces.Services;

namespace RalsaRio.NetworkConfig
{
    /// <summary>
    /// The proxy setting: one proxy address (e.g. http://host:8080) kept in NetworkConfig.txt beside
    /// the program; none means a direct connection.
    /// </summary>
    public class NetworkConfigService : INetworkConfigService
    {
        /// <summary>
        /// Fixed when the type is first used, from the program's base folder.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetworkConfig.txt");

        public IWebProxy LoadWebProxy()
        {
            string address = File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile).Trim() : "";
            // An address that cannot be parsed makes the WebProxy constructor throw, and this
            // method does not catch it.
            return address.Length == 0 ? null : new WebProxy(address);
        }

        public void ShowNetworkConfigForm(Form owner)
        {
            using (Form form = new Form())
            {
                WebProxy proxy = LoadWebProxy() as WebProxy;
                TextBox txtAddress = new TextBox { Left = 12, Top = 32, Width = 300, Text = proxy == null ? "" : proxy.Address.ToString() };
                // Setting DialogResult on a button makes a click close the dialog with that
                // result, with no handler needed.
                Button btnOK = new Button { Text = "确定", Left = 156, Top = 64, DialogResult = DialogResult.OK };
                Button btnCancel = new Button { Text = "取消", Left = 237, Top = 64, DialogResult = DialogResult.Cancel };
                form.Text = "网络设置";
                form.ClientSize = new Size(324, 100);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MaximizeBox = form.MinimizeBox = false;
                form.AcceptButton = btnOK;
                form.CancelButton = btnCancel;
                form.Controls.Add(new Label { Text = "代理服务器地址（留空则直接连接）：", Left = 12, Top = 10, Width = 300 });
                form.Controls.AddRange(new Control[] { txtAddress, btnOK, btnCancel });
                // The dialog is modal to owner; the using block disposes the form and its controls
                // once it closes.
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    string address = txtAddress.Text.Trim();
                    try
                    {
                        GlobalStates.Proxy = address.Length == 0 ? null : new WebProxy(address);
                    }
                    catch (UriFormatException)
                    {
                        // Returning here leaves both the file and RequestService untouched.
                        MessageBox.Show(owner, "无法识别代理服务器地址：" + address + "，仍用原来的设置。", "网络设置");
                        return;
                    }
                    // A blank address is saved as an empty file, which LoadWebProxy reads as no
                    // proxy.
                    File.WriteAllText(ConfigFile, address);
                    GlobalServices.RequestService.UpdateProxy();
                }
            }
        }
    }
}
