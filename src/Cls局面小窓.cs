/*
 * Shows a position as text in a small window that has no control box and no taskbar entry. Callers
 * get the window through GetInstance, fill it with 局面設定, and hide it with 局面消去 or the Escape key.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FmTreeView
{
    /// <summary>
    /// Single shared pop-up for an intermediate position; GetInstance creates it on first use and
    /// returns the same window afterwards, or a new one once a close has disposed it.
    /// </summary>
    public class Cls局面小窓 : Form
    {
        private static readonly int 基本_Height = 340;
        private static Cls局面小窓 Instance = null;

        private IContainer components = null;
        private Label 局面;

        public static Cls局面小窓 GetInstance()
        {
            if (Instance == null || Instance.IsDisposed)
            {
                Instance = new Cls局面小窓();
            }
            return Instance;
        }

        private Cls局面小窓()
        {
            InitializeComponent();
        }

        public void 局面設定(string a局面テキスト, int a追加行数, Point a位置)
        {
            if (!Visible)
            {
                Visible = true;
                // The location is applied only when the window becomes visible, so later updates
                // made while it is shown leave it where it is.
                Location = a位置;
            }
            // Each extra line adds 16 pixels; for example, 3 extra lines give 340 + 48 = 388.
            Height = 基本_Height + a追加行数 * 16;
            局面.Text = a局面テキスト;
        }

        public void 局面消去()
        {
            Visible = false;
        }

        private void Cls局面小窓_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                // The window is hidden rather than closed, so the form is not disposed and
                // GetInstance keeps returning it.
                Visible = false;
            }
        }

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
            局面 = new Label();
            SuspendLayout();
            // 
            // 局面
            // 
            局面.AutoSize = true;
            局面.Location = new Point(20, 20);
            局面.Name = "局面";
            局面.Size = new Size(0, 16);
            局面.TabIndex = 1;
            // 
            // Cls局面小窓
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(294, 261);
            ControlBox = false;
            Controls.Add(局面);
            Font = new Font("ＭＳ ゴシック", 12F, FontStyle.Regular, GraphicsUnit.Point, 128);
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Cls局面小窓";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.Manual;
            Text = "途中局面";
            KeyDown += new KeyEventHandler(Cls局面小窓_KeyDown);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
