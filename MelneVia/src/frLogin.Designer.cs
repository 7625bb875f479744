namespace MelneVia
{
    partial class frLogin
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frLogin));
            this.btUser = new System.Windows.Forms.Button();
            this.btSupervisor = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btUser
            // 
            this.btUser.Location = new System.Drawing.Point(148, 48);
            this.btUser.Name = "btUser";
            this.btUser.Size = new System.Drawing.Size(96, 34);
            this.btUser.TabIndex = 0;
            this.btUser.Text = "User";
            this.btUser.UseVisualStyleBackColor = true;
            this.btUser.Click += new System.EventHandler(this.btUser_Click);
            // 
            // btSupervisor
            // 
            this.btSupervisor.Location = new System.Drawing.Point(23, 48);
            this.btSupervisor.Name = "btSupervisor";
            this.btSupervisor.Size = new System.Drawing.Size(96, 34);
            this.btSupervisor.TabIndex = 1;
            this.btSupervisor.Text = "Programmer";
            this.btSupervisor.UseVisualStyleBackColor = true;
            this.btSupervisor.Click += new System.EventHandler(this.btSupervisor_Click);
            // 
            // frLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(270, 121);
            this.Controls.Add(this.btSupervisor);
            this.Controls.Add(this.btUser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frLogin";
            this.Text = "User Login";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btUser;
        private System.Windows.Forms.Button btSupervisor;
    }
}
