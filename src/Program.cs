using System;
using System.Windows.Forms;

namespace CommandMenu
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのエントリポイント
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new Main1());
        }
    }
}
