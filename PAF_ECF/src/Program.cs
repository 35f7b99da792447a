/*
 * Entry point: enables visual styles and runs the PAF form until it closes.
 */
using System;
using System.Windows.Forms;

namespace PAF_ECF
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new PAF());
        }
    }
}
