using System;

namespace MelneVia
{
    /// <summary>
    /// Carries the login choice: user is true for the programmer, false for a plain user.
    /// </summary>
    public class LoginReady : EventArgs
    {
        public readonly bool user;

        public LoginReady(bool User)
        {
            user = User;
        }
    }
}
