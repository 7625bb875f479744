/*
 * Starts the message loop with a new FrMain as main window.
 */
using System;
using System.Windows.Forms;

namespace MelneVia
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new FrMain());
        }
    }
}
