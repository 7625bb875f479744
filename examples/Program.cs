// Learns three labelled vectors with CogniPat on the simulation, recognises a fourth and prints
// its category and distance, then shows the neurons in a KnowledgeDisplay.
using System;
using System.Windows.Forms;
using OblaTo;
using OblaTo.Cognipat;
using OblaTo.Dalnezo;

class Program
{
    static CogniPat.PATTERN Pattern(int category, params byte[] vector)
    {
        CogniPat.PATTERN p = new CogniPat.PATTERN();
        p.Vector = vector;
        p.VecLength = vector.Length;
        p.CatLearn = category;
        return p;
    }

    [STAThread]
    static void Main()
    {
        CogniPat cp = new CogniPat(Platforms.Simulation);
        cp.Items.Add(Pattern(1, 10, 10, 10));
        cp.Items.Add(Pattern(2, 100, 100, 100));
        cp.Items.Add(Pattern(3, 200, 200, 200));
        cp.Learn();

        cp.Items.Add(Pattern(65535, 12, 9, 11));
        cp.Recognize(1, false);
        Console.WriteLine("category {0}, distance {1}", cp.Items[3].Category[0], cp.Items[3].Distance[0]);

        Form form = new Form { Text = "Knowledge", Width = 660, Height = 300 };
        KnowledgeDisplay panel = new KnowledgeDisplay { CM = cp.DalneZo, Dock = DockStyle.Fill };
        form.Controls.Add(panel);
        form.Shown += delegate { panel.UpdatePanel(); };
        Application.Run(form);
    }
}
