/*
 * Shows a borderless about dialog, and its RosyBrown background is made see-through by the
 * transparency key. On Load it appends the application version, shows ProductName (or the
 * application's product name when that is null or empty), fills the description from
 * Utilities.AssemblyDescription and centers the web label. Callers set ProductName, Website and
 * the images before showing it. The OK image, the OK button and the Cancel button each close the
 * form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Diagnostics;

namespace MineRia
{
    public class FormAbout : Form
    {
        private Label labelVersion;
        private Label labelProductName;
        private Label labelWeb;
        private PictureBox PbxOK;
        private Button BtnOK;
        private Button BtnCancel;
        private Label labelDesc;
        /// <summary>
        /// Seeded with the application's product name. The ProductName property replaces it, and
        /// Load uses it only when it is not null or empty.
        /// </summary>
        string m_strAltProduct = Application.ProductName;

        public FormAbout()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAbout));
            this.labelProductName = new System.Windows.Forms.Label();
            this.labelVersion = new System.Windows.Forms.Label();
            this.labelWeb = new System.Windows.Forms.Label();
            this.PbxOK = new System.Windows.Forms.PictureBox();
            this.BtnOK = new System.Windows.Forms.Button();
            this.BtnCancel = new System.Windows.Forms.Button();
            this.labelDesc = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.PbxOK)).BeginInit();
            this.SuspendLayout();
            // 
            // labelProductName
            // 
            this.labelProductName.BackColor = System.Drawing.Color.Transparent;
            this.labelProductName.Font = new System.Drawing.Font("Franklin Gothic Medium", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelProductName.ForeColor = System.Drawing.Color.White;
            this.labelProductName.Location = new System.Drawing.Point(253, 342);
            this.labelProductName.Name = "labelProductName";
            this.labelProductName.Size = new System.Drawing.Size(204, 24);
            this.labelProductName.TabIndex = 6;
            this.labelProductName.Text = "Software Name Here";
            this.labelProductName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelVersion
            // 
            this.labelVersion.BackColor = System.Drawing.Color.Transparent;
            this.labelVersion.Font = new System.Drawing.Font("Franklin Gothic Medium", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelVersion.ForeColor = System.Drawing.Color.White;
            this.labelVersion.Location = new System.Drawing.Point(253, 366);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(204, 24);
            this.labelVersion.TabIndex = 7;
            this.labelVersion.Text = "VER ";
            this.labelVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelWeb
            // 
            this.labelWeb.AutoSize = true;
            this.labelWeb.BackColor = System.Drawing.Color.Transparent;
            this.labelWeb.Font = new System.Drawing.Font("Franklin Gothic Medium", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWeb.ForeColor = System.Drawing.Color.White;
            this.labelWeb.Location = new System.Drawing.Point(167, 468);
            this.labelWeb.Name = "labelWeb";
            this.labelWeb.Size = new System.Drawing.Size(166, 17);
            this.labelWeb.TabIndex = 10;
            this.labelWeb.Text = "www.vendor.example";
            this.labelWeb.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelWeb.Click += new System.EventHandler(this.labelWeb_Click);
            this.labelWeb.MouseEnter += new System.EventHandler(this.labelWeb_MouseEnter);
            this.labelWeb.MouseLeave += new System.EventHandler(this.labelWeb_MouseLeave);
            // 
            // PbxOK
            // 
            this.PbxOK.BackColor = System.Drawing.Color.Transparent;
            this.PbxOK.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PbxOK.BackgroundImage")));
            this.PbxOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.PbxOK.Location = new System.Drawing.Point(357, 435);
            this.PbxOK.Name = "PbxOK";
            this.PbxOK.Size = new System.Drawing.Size(100, 30);
            this.PbxOK.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.PbxOK.TabIndex = 11;
            this.PbxOK.TabStop = false;
            this.PbxOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // BtnOK
            // 
            this.BtnOK.BackColor = System.Drawing.Color.Transparent;
            this.BtnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnOK.FlatAppearance.BorderSize = 0;
            this.BtnOK.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnOK.ForeColor = System.Drawing.Color.Black;
            this.BtnOK.Location = new System.Drawing.Point(357, 435);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new System.Drawing.Size(100, 27);
            this.BtnOK.TabIndex = 12;
            this.BtnOK.UseVisualStyleBackColor = false;
            this.BtnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // BtnCancel
            // 
            this.BtnCancel.BackColor = System.Drawing.Color.Transparent;
            this.BtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BtnCancel.FlatAppearance.BorderSize = 0;
            this.BtnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnCancel.ForeColor = System.Drawing.Color.Black;
            this.BtnCancel.Location = new System.Drawing.Point(357, 435);
            this.BtnCancel.Name = "BtnCancel";
            this.BtnCancel.Size = new System.Drawing.Size(100, 30);
            this.BtnCancel.TabIndex = 13;
            this.BtnCancel.UseVisualStyleBackColor = false;
            this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // labelDesc
            // 
            this.labelDesc.BackColor = System.Drawing.Color.Transparent;
            this.labelDesc.Font = new System.Drawing.Font("Franklin Gothic Medium", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDesc.ForeColor = System.Drawing.Color.White;
            this.labelDesc.Location = new System.Drawing.Point(183, 389);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(274, 38);
            this.labelDesc.TabIndex = 14;
            this.labelDesc.Text = "Copies weather data from the WSI intellicast server to a Superticker database.";
            this.labelDesc.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // FormAbout
            // 
            this.AcceptButton = this.BtnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.RosyBrown;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.CancelButton = this.BtnCancel;
            this.ClientSize = new System.Drawing.Size(500, 500);
            this.Controls.Add(this.labelDesc);
            this.Controls.Add(this.PbxOK);
            this.Controls.Add(this.BtnOK);
            this.Controls.Add(this.labelWeb);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelProductName);
            this.Controls.Add(this.BtnCancel);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAbout";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About ...";
            this.TransparencyKey = System.Drawing.Color.RosyBrown;
            this.Load += new System.EventHandler(this.FormAbout_Load);
            ((System.ComponentModel.ISupportInitialize)(this.PbxOK)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void SetEllipseRegion()
        {
            Rectangle rct = this.ClientRectangle;
            using (System.Drawing.Drawing2D.GraphicsPath Path = new System.Drawing.Drawing2D.GraphicsPath())
            {
                Path.AddEllipse(rct);
                // Clips the form's visible and clickable area to the ellipse inscribed in its
                // client rectangle.
                this.Region = new Region(Path);
            }
        }

        public string ProductName { get { return (m_strAltProduct); } set { m_strAltProduct = value; } }
        public void SetBackgroundImage(string strPath)
        {
            Image img = Image.FromFile(strPath);
            this.BackgroundImage = img;
        }
        public void SetBackgroundImage(Image imgBack)
        {
            this.BackgroundImage = imgBack;
        }
        public void SetBtnOKImage(Image imgOK)
        {
            PbxOK.Image = imgOK;
        }
        public void SetBtnOKImage(string strPath)
        {
            PbxOK.Image = Image.FromFile(strPath);
        }
        public string Website { get { return (labelWeb.Text); } set { labelWeb.Text = value; } } 
        private void FormAbout_Load(object sender, EventArgs e)
        {
            labelVersion.Text += Application.ProductVersion;
            labelProductName.Text = string.IsNullOrEmpty(m_strAltProduct) ? Application.ProductName : m_strAltProduct;
            labelDesc.Text = Utilities.AssemblyDescription;
            // The web label auto-sizes, so its width follows the text. With the 500-pixel form and
            // a 166-pixel label, Left is (500 - 166) / 2 = 167.
            labelWeb.Left = (this.Width - labelWeb.Width)/2;
        }

        private void labelWeb_Click(object sender, EventArgs e)
        {
            if (labelWeb.Text.Length > 0)
            {
                Process.Start("http://" + labelWeb.Text);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void labelWeb_MouseEnter(object sender, EventArgs e)
        {
            labelWeb.ForeColor = System.Drawing.Color.SteelBlue;
        }

        private void labelWeb_MouseLeave(object sender, EventArgs e)
        {
            labelWeb.ForeColor = System.Drawing.Color.White;
        }
    }
}
