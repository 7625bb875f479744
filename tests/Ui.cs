using System;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    // Drives the forms as a user would: private controls by name, and Mono's file dialogs answered
    // through their own file name box and Open/Save button.
    static class Ui
    {
        public static object Field(object owner, string name)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Click(object owner, string name)
        {
            object control = owner is Control && ((Control)owner).Controls.ContainsKey(name) ? ((Control)owner).Controls[name] : Field(owner, name);
            if (control is ToolStripItem) ((ToolStripItem)control).PerformClick();
            else ((Button)control).PerformClick();
        }

        public static void Call(object owner, string method, params object[] args)
        {
            owner.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(owner, args);
        }

        /// <summary>The next time the dialog shows, it is answered with this path, or cancelled for null.</summary>
        public static void Answer(object owner, string dialogName, string path)
        {
            FileDialog dialog = (FileDialog)Field(owner, dialogName);
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                timer.Stop();
                if (path == null)
                {
                    ((Button)Field(dialog, "cancelButton")).PerformClick();
                    return;
                }
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = path;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
            };
            timer.Start();
        }

        /// <summary>A left click on the header of a grid's row, as the grid itself takes it.</summary>
        public static void ClickRowHeader(DataGridView grid, int row)
        {
            System.Drawing.Rectangle header = grid.GetCellDisplayRectangle(-1, row, false);
            Call(grid, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, header.X + 4, header.Y + 4, 0));
        }
    }
}
