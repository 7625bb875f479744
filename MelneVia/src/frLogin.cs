/*
 * A two-button form that reports the chosen role through LoginChanged and then closes: Programmer
 * sends LoginReady(true), User sends LoginReady(false).
 */
using System;
using System.Windows.Forms;

namespace MelneVia
{
    public partial class frLogin : Form
    {
        public FrMain frMain; 
        public delegate void LoginChangedEvent(object sender, LoginReady e);
        public event LoginChangedEvent LoginChanged;
  
        public frLogin()
        {
            InitializeComponent();
        }

        private void btSupervisor_Click(object sender, EventArgs e)
        {
            // The event is raised before Close, so handlers run while the form is still open.
            RaiseLoginChangedEvent(new LoginReady(true));
            this.Close();
        }

        private void btUser_Click(object sender, EventArgs e)
        {
            RaiseLoginChangedEvent(new LoginReady(false));
            this.Close();
        }

        protected virtual void RaiseLoginChangedEvent(LoginReady e)
        {
           // The local copy keeps the null check and the call on the same delegate, even if a
           // subscriber is removed in between.
           LoginChangedEvent handler = LoginChanged;  
           if (handler != null)
              handler(this, e); 
        }
    }
}
