namespace RalsaRio.Shell
{
 partial class frmTip
 {
  private System.ComponentModel.IContainer components = null;

  protected override void Dispose(bool disposing)
  {
   if (disposing && (components != null))
   {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
   this.components = new System.ComponentModel.Container();
   System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmTip));
   this.lblCount = new System.Windows.Forms.Label();
   this.liNext = new System.Windows.Forms.LinkLabel();
   this.liPrev = new System.Windows.Forms.LinkLabel();
   this.liView = new System.Windows.Forms.LinkLabel();
   this.lblSendTime = new System.Windows.Forms.Label();
   this.txtContent = new System.Windows.Forms.Label();
   this.panel1 = new System.Windows.Forms.Panel();
   this.lbCategory = new System.Windows.Forms.Label();
   this.liSubject = new System.Windows.Forms.Label();
   this.panel2 = new System.Windows.Forms.Panel();
   this.liMessageCenter = new System.Windows.Forms.LinkLabel();
   this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
   this.pbClose = new System.Windows.Forms.PictureBox();
   this.panel1.SuspendLayout();
   this.panel2.SuspendLayout();
   ((System.ComponentModel.ISupportInitialize)(this.pbClose)).BeginInit();
   this.SuspendLayout();
   // 
   // lblCount
   // 
   this.lblCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
   this.lblCount.BackColor = System.Drawing.Color.Transparent;
   this.lblCount.ForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
   this.lblCount.Location = new System.Drawing.Point(25, 9);
   this.lblCount.Name = "lblCount";
   this.lblCount.Size = new System.Drawing.Size(48, 12);
   this.lblCount.TabIndex = 7;
   this.lblCount.Text = "0/0";
   this.lblCount.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
   // 
   // liNext
   // 
   this.liNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
   this.liNext.BackColor = System.Drawing.Color.Transparent;
   this.liNext.Image = RalsaRio.Shell.Properties.Resources.r;
   this.liNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.liNext.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
   this.liNext.LinkColor = System.Drawing.Color.Black;
   this.liNext.Location = new System.Drawing.Point(74, 9);
   this.liNext.Name = "liNext";
   this.liNext.Size = new System.Drawing.Size(15, 11);
   this.liNext.TabIndex = 11;
   this.liNext.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
   this.toolTip1.SetToolTip(this.liNext, "下一条");
   this.liNext.Click += new System.EventHandler(this.liNext_Click);
   // 
   // liPrev
   // 
   this.liPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
   this.liPrev.BackColor = System.Drawing.Color.Transparent;
   this.liPrev.Image = RalsaRio.Shell.Properties.Resources.l;
   this.liPrev.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
   this.liPrev.LinkColor = System.Drawing.Color.Black;
   this.liPrev.Location = new System.Drawing.Point(10, 9);
   this.liPrev.Name = "liPrev";
   this.liPrev.Size = new System.Drawing.Size(15, 11);
   this.liPrev.TabIndex = 11;
   this.liPrev.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.toolTip1.SetToolTip(this.liPrev, "上一条");
   this.liPrev.Click += new System.EventHandler(this.liPrev_Click);
   // 
   // liView
   // 
   this.liView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
   this.liView.BackColor = System.Drawing.Color.Transparent;
   this.liView.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
   this.liView.Image = RalsaRio.Shell.Properties.Resources.zoom;
   this.liView.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.liView.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
   this.liView.LinkColor = System.Drawing.Color.FromArgb(107, 107, 107);
   this.liView.Location = new System.Drawing.Point(150, 5);
   this.liView.Name = "liView";
   this.liView.Size = new System.Drawing.Size(48, 20);
   this.liView.TabIndex = 11;
   this.liView.TabStop = true;
   this.liView.Text = "查看";
   this.liView.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
   this.liView.Click += new System.EventHandler(this.liView_Click);
   // 
   // lblSendTime
   // 
   this.lblSendTime.AutoSize = true;
   this.lblSendTime.BackColor = System.Drawing.Color.Transparent;
   this.lblSendTime.ForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
   this.lblSendTime.Location = new System.Drawing.Point(87, 7);
   this.lblSendTime.Name = "lblSendTime";
   this.lblSendTime.Size = new System.Drawing.Size(0, 12);
   this.lblSendTime.TabIndex = 13;
   // 
   // txtContent
   // 
   this.txtContent.BackColor = System.Drawing.Color.Transparent;
   this.txtContent.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
   this.txtContent.ForeColor = System.Drawing.Color.Gray;
   this.txtContent.Location = new System.Drawing.Point(12, 66);
   this.txtContent.Name = "txtContent";
   this.txtContent.Size = new System.Drawing.Size(274, 40);
   this.txtContent.TabIndex = 0;
   // 
   // panel1
   // 
   this.panel1.BackColor = System.Drawing.Color.White;
   this.panel1.Controls.Add(this.lbCategory);
   this.panel1.Controls.Add(this.liSubject);
   this.panel1.Controls.Add(this.txtContent);
   this.panel1.Controls.Add(this.panel2);
   this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
   this.panel1.Location = new System.Drawing.Point(1, 25);
   this.panel1.Margin = new System.Windows.Forms.Padding(0);
   this.panel1.Name = "panel1";
   this.panel1.Size = new System.Drawing.Size(298, 144);
   this.panel1.TabIndex = 14;
   // 
   // lbCategory
   // 
   this.lbCategory.AutoSize = true;
   this.lbCategory.ForeColor = System.Drawing.Color.Gray;
   this.lbCategory.Location = new System.Drawing.Point(13, 7);
   this.lbCategory.Name = "lbCategory";
   this.lbCategory.Size = new System.Drawing.Size(0, 12);
   this.lbCategory.TabIndex = 16;
   // 
   // liSubject
   // 
   this.liSubject.ForeColor = System.Drawing.Color.Gray;
   this.liSubject.Location = new System.Drawing.Point(12, 27);
   this.liSubject.Name = "liSubject";
   this.liSubject.Size = new System.Drawing.Size(274, 30);
   this.liSubject.TabIndex = 15;
   // 
   // panel2
   // 
   this.panel2.BackgroundImage = RalsaRio.Shell.Properties.Resources.MessageBox_Bottom_Background;
   this.panel2.Controls.Add(this.liMessageCenter);
   this.panel2.Controls.Add(this.liNext);
   this.panel2.Controls.Add(this.liView);
   this.panel2.Controls.Add(this.liPrev);
   this.panel2.Controls.Add(this.lblCount);
   this.panel2.Dock = System.Windows.Forms.DockStyle.Bottom;
   this.panel2.Location = new System.Drawing.Point(0, 114);
   this.panel2.Margin = new System.Windows.Forms.Padding(0);
   this.panel2.Name = "panel2";
   this.panel2.Size = new System.Drawing.Size(298, 30);
   this.panel2.TabIndex = 14;
   // 
   // liMessageCenter
   // 
   this.liMessageCenter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
   this.liMessageCenter.BackColor = System.Drawing.Color.Transparent;
   this.liMessageCenter.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
   this.liMessageCenter.Image = RalsaRio.Shell.Properties.Resources.MessageCenter_Ico;
   this.liMessageCenter.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
   this.liMessageCenter.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
   this.liMessageCenter.LinkColor = System.Drawing.Color.FromArgb(107, 107, 107);
   this.liMessageCenter.Location = new System.Drawing.Point(209, 8);
   this.liMessageCenter.Name = "liMessageCenter";
   this.liMessageCenter.Size = new System.Drawing.Size(78, 15);
   this.liMessageCenter.TabIndex = 14;
   this.liMessageCenter.TabStop = true;
   this.liMessageCenter.Text = "消息中心";
   this.liMessageCenter.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
   this.liMessageCenter.Click += new System.EventHandler(this.liMessageCenter_Click);
   // 
   // pbClose
   // 
   this.pbClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
   this.pbClose.BackColor = System.Drawing.Color.Transparent;
   this.pbClose.BackgroundImage = RalsaRio.Shell.Properties.Resources.Navigation_Close_RollOut;
   this.pbClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
   this.pbClose.Location = new System.Drawing.Point(254, 1);
   this.pbClose.Name = "pbClose";
   this.pbClose.Size = new System.Drawing.Size(38, 17);
   this.pbClose.TabIndex = 20;
   this.pbClose.TabStop = false;
   this.pbClose.Click += new System.EventHandler(this.pbClose_Click);
   this.pbClose.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbClose_MouseDown);
   this.pbClose.MouseEnter += new System.EventHandler(this.pbClose_MouseEnter);
   this.pbClose.MouseLeave += new System.EventHandler(this.pbClose_MouseLeave);
   this.pbClose.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbClose_MouseUp);
   // 
   // frmTip
   // 
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
   this.BackColor = System.Drawing.Color.White;
   this.BackgroundImage = RalsaRio.Shell.Properties.Resources.MessageBox_Title_Background;
   this.BorderWidth = 1;
   this.CanResize = false;
   this.CaptionColor = System.Drawing.Color.FromArgb(102, 102, 102);
   this.CaptionFont = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
   this.CaptionHeight = 25;
   this.ClientSize = new System.Drawing.Size(300, 170);
   this.CloseBoxSize = new System.Drawing.Size(25, 18);
   this.ControlBox = false;
   this.Controls.Add(this.pbClose);
   this.Controls.Add(this.lblSendTime);
   this.Controls.Add(this.panel1);
   this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
   this.MaximizeBox = false;
   this.MinimizeBox = false;
   this.Name = "frmTip";
   this.RoundStyle = RalsaRio.UI.Controls.RoundStyle.None;
   this.ShowInTaskbar = false;
   this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
   this.Text = "新消息";
   this.TopMost = true;
   this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmTip_FormClosed);
   this.Load += new System.EventHandler(this.frmTip_Load);
   this.Move += new System.EventHandler(this.frmTip_Move);
   this.panel1.ResumeLayout(false);
   this.panel1.PerformLayout();
   this.panel2.ResumeLayout(false);
   ((System.ComponentModel.ISupportInitialize)(this.pbClose)).EndInit();
   this.ResumeLayout(false);
   this.PerformLayout();
  }

  private System.Windows.Forms.Label lblCount;
  private System.Windows.Forms.LinkLabel liNext;
  private System.Windows.Forms.LinkLabel liPrev;
  private System.Windows.Forms.LinkLabel liView;
  private System.Windows.Forms.Label lblSendTime;
  private System.Windows.Forms.Label txtContent;
  private System.Windows.Forms.Panel panel1;
  private System.Windows.Forms.Panel panel2;
  private System.Windows.Forms.ToolTip toolTip1;
  private System.Windows.Forms.Label liSubject;
  private System.Windows.Forms.LinkLabel liMessageCenter;
  private System.Windows.Forms.PictureBox pbClose;
  private System.Windows.Forms.Label lbCategory;
 }
}
