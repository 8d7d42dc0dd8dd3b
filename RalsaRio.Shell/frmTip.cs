/*
 * Shows a topmost popup that pages through the shared global message list one entry at a time,
 * marking each shown message read both locally and through a request to the account web service.
 * The cur index points into that list and total caches its count; InitMessageInfo resets both and
 * has to run again whenever the list changes, because the arrow handlers rely on total. Viewing a
 * message's target or opening the message center removes entries and closes the form once none
 * remain. Closing the form drops read messages and pushes the remaining count to the shell's main
 * form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalsaRio.Shell
{
 public partial class frmTip : RalsaRio.UI.Controls.RalsaRioForm
 {
   /// <summary>
   /// Zero-based index into GlobalStates.Messages of the message on screen; total is the list count
   /// as last read by InitMessageInfo.
   /// </summary>
   private int cur;
   private int total;
   public frmTip()
   {
     this.InitializeComponent();
     this.Icon = RalsaRio.Shell.Properties.Resources.msg;
     // The first message is shown and marked read here, before the form is displayed.
     this.InitMessageInfo();
   }

   private void frmTip_Load(object sender, EventArgs e)
   {
   }

  private void frmTip_Move(object sender, EventArgs e)
  {
   // Edges within 15 pixels of the working area snap flush to it. For example, with the area at
   // Y=0 and Top=10, 10 < 15 gives Top=0; with area height 1040, form height 170 and Top=860, 1030
   // > 1025 gives Top=870.
   Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
   int snap = 15;
   if (base.Top < workingArea.Y + snap)
   {
    base.Top = workingArea.Y;
   }
   if (base.Left < workingArea.X + snap)
   {
    base.Left = workingArea.X;
   }
   if ((base.Left + base.Width) > ((workingArea.X + workingArea.Width) - snap))
   {
    base.Left = workingArea.Right - base.Width;
   }
   if ((base.Top + base.Height) > ((workingArea.Y + workingArea.Height) - snap))
   {
    base.Top = workingArea.Bottom - base.Height;
   }
  }

  private void RefreshCountView()
  {
   // The index is shown one-based, so cur 0 with total 3 reads "1/3".
   this.lblCount.Text = (this.cur + 1) + "/" + this.total.ToString();
  }

  private void ClearMessage()
  {
   // FindAll collects the read messages first, so the loop does not enumerate the list it removes
   // from.
   foreach (RalsaRio.Interfaces.Message message in RalsaRio.Interfaces.GlobalStates.Messages.FindAll(delegate(RalsaRio.Interfaces.Message c)
   {
    return c.IsRead;
   }))
   {
    RalsaRio.Interfaces.GlobalStates.Messages.Remove(message);
   }
   ((ShellForm)RalsaRio.Interfaces.GlobalServices.UIService.MainForm).MsgCount = RalsaRio.Interfaces.GlobalStates.Messages.Count;
  }

  public void InitMessageInfo()
  {
   this.cur = 0;
   this.total = RalsaRio.Interfaces.GlobalStates.Messages.Count;
   // With an empty list nothing is redrawn and the labels keep their old text; callers check total
   // and close the form.
   if (this.total > 0)
   {
    this.RefreshTipForm();
    // Display restarts at the first message, so Prev is hidden and Next appears only when more
    // follow.
    if (this.total > 1)
    {
     this.liNext.Visible = true;
     this.liPrev.Visible = false;
    }
    else
    {
     this.liNext.Visible = false;
     this.liPrev.Visible = false;
    }
    // Pending window messages are processed so the new label text paints before the caller
    // continues.
    System.Windows.Forms.Application.DoEvents();
   }
  }

  private void RefreshTipForm()
  {
   this.RefreshCountView();
   this.liSubject.Text = RalsaRio.Interfaces.GlobalStates.Messages[this.cur].Subject;
   this.txtContent.Text = RalsaRio.Interfaces.GlobalStates.Messages[this.cur].Content;
      this.lblSendTime.Text = RalsaRio.Interfaces.GlobalStates.Messages[this.cur].SendTime.ToShortDateString() + " " + RalsaRio.Interfaces.GlobalStates.Messages[this.cur].SendTime.ToShortTimeString();
      this.lbCategory.Text = RalsaRio.Interfaces.GlobalStates.Messages[this.cur].Category;

      // Messages whose MsgType is 8 get no View link.
      if (RalsaRio.Interfaces.GlobalStates.Messages[this.cur].MsgType == 8)
          this.liView.Visible = false;
      else
          this.liView.Visible = true;
   // Every display, including revisits with the arrows, sends the read flag again and sets it
   // locally.
   RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Account, 1, "User", "UpdateUserMessageRead", new string[]
   {
    "{\"msgid\":" + RalsaRio.Interfaces.GlobalStates.Messages[this.cur].MsgID + ",\"readed\":true}"
   });
   RalsaRio.Interfaces.GlobalStates.Messages[this.cur].IsRead = true;
  }

  private void OpenTargetUrl()
  {
   RalsaRio.Interfaces.GlobalServices.EventService.PublishEvent("OpenUrlByMsg", new object[]
   {
    RalsaRio.Interfaces.GlobalStates.Messages[this.cur].TargetUrl
   });
   RalsaRio.Interfaces.GlobalServices.RequestService.RequestData(RalsaRio.Interfaces.WebService.Account, 1, "User", "UpdateUserMessageRead", new string[]
   {
    "{\"msgid\":" + RalsaRio.Interfaces.GlobalStates.Messages[this.cur].MsgID + ",\"readed\":true}"
   });
   // Removal shifts later entries down; InitMessageInfo then recounts and goes back to the first
   // message, not the same position.
   RalsaRio.Interfaces.GlobalStates.Messages.RemoveAt(this.cur);
   this.InitMessageInfo();
   if (total == 0)
    this.Close();
  }

  private void frmTip_FormClosed(object sender, FormClosedEventArgs e)
  {
   this.ClearMessage();
  }

  private void liNext_Click(object sender, EventArgs e)
  {
   // At the last index the click only hides the link. Otherwise, for example, total 3 and cur 1
   // moves to cur 2, hides Next and shows Prev.
   if (this.cur == (this.total - 1))
   {
    this.liNext.Visible = false;
   }
   else
   {
    this.cur++;
    this.RefreshTipForm();
    if (this.cur == (this.total - 1))
    {
     this.liNext.Visible = false;
    }
    if (this.cur < (this.total - 1))
    {
     this.liNext.Visible = true;
    }
    this.liPrev.Visible = true;
   }
  }

  private void liPrev_Click(object sender, EventArgs e)
  {
   if (this.cur == 0)
   {
    this.liPrev.Visible = false;
   }
   else
   {
    this.cur--;
    this.RefreshTipForm();
    if (this.cur == 0)
    {
     this.liPrev.Visible = false;
    }
    if (this.cur > 0)
    {
     this.liPrev.Visible = true;
    }
    this.liNext.Visible = true;
   }
  }

  private void liView_Click(object sender, EventArgs e)
  {
   this.OpenTargetUrl();
  }

  private void pbClose_Click(object sender, EventArgs e)
  {
   this.Close();
  }

  private void liMessageCenter_Click(object sender, EventArgs e)
  {
   RalsaRio.Interfaces.GlobalServices.EventService.PublishEvent("OpenUrlByMsg", new object[]
   {
    "/user/messagelist"
   });
   // With every message dropped, InitMessageInfo sets total to 0, so the form closes.
   RalsaRio.Interfaces.GlobalStates.Messages.Clear();
   this.InitMessageInfo();
   if (total == 0)
    this.Close();
  }

  /// <summary>
  /// The close picture swaps its background image for hover, press and release.
  /// </summary>
  private void pbClose_MouseEnter(object sender, EventArgs e)
  {
   this.pbClose.BackgroundImage = RalsaRio.Shell.Properties.Resources.Navigation_Close_RollOver;
  }

  private void pbClose_MouseLeave(object sender, EventArgs e)
  {
   this.pbClose.BackgroundImage = RalsaRio.Shell.Properties.Resources.Navigation_Close_RollOut;
  }

  private void pbClose_MouseDown(object sender, MouseEventArgs e)
  {
   this.pbClose.BackgroundImage = RalsaRio.Shell.Properties.Resources.Navigation_Close_Click;
  }

  private void pbClose_MouseUp(object sender, MouseEventArgs e)
  {
   this.pbClose.BackgroundImage = RalsaRio.Shell.Properties.Resources.Navigation_Close_RollOut;
  }
 }
}
