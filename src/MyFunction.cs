/*
 * Static helpers for a Windows Forms app. They turn SendKeys modifier symbols into readable names,
 * strip SendKeys brace escapes, and show open, save and folder dialogs that return the chosen path
 * or an empty string on cancel. They also write text to a file and compute a centered position on
 * a screen. The methods share no state and can be called in any order; only WriteFile needs an
 * instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CommandMenu
{
    /// <summary>
    /// いろいろな関数
    /// </summary>
    public class MyFunction
    {
        /// <summary>
        /// キーコードの文字列化 : => +
        /// </summary>
        static public string convertKeyModString(string str)
        {
            // Names are added in the fixed order Shift, Ctrl, Alt whatever their order in the
            // input, so "^+a" gives "Shift+Ctrl". An input with no modifier symbols gives an empty
            // string.
            List<string> out_str = new List<string>();

            if (str.Contains("+")) { out_str.Add("Shift"); }
            if (str.Contains("^")) { out_str.Add("Ctrl"); }
            if (str.Contains("%")) { out_str.Add("Alt"); }

            return String.Join("+", out_str);
        }

        /// <summary>
        /// SendKeysのエスケース文字消し
        /// </summary>
        static public string unescapeSendKeyString(string str)
        {
            // Unwraps one special character inside braces, so "{+}" becomes "+" and "{{}" becomes
            // "{", leaving other text untouched.
            string pattern = @"{([!|{|}|\[|\]|+|\^|%|~|\(|\)])}";

            return System.Text.RegularExpressions.Regex.Replace(str, pattern, "$1");
        }

        /// <summary>
        /// ファイルを指定する
        /// </summary>
        static public string openFile(object owner, string filename = "", string filter = "すべてのファイル(*.*)|*.*")
        {
            OpenFileDialog o = new OpenFileDialog();
            o.FileName = filename;
            o.InitialDirectory = @"C:\";
            o.Filter = filter;
            o.FilterIndex = 1;
            o.Title = "ファイルを選択してください";
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            o.RestoreDirectory = true;
            // With CheckFileExists, an OK result only comes with a file that exists.
            o.CheckFileExists = true;
            o.CheckPathExists = true;

            if (o.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return o.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// ファイルを保存先を指定する
        /// </summary>
        static public string saveFile(object owner, string filename = "", string directory = "", string filter = "すべてのファイル(*.*)|*.*")
        {
            SaveFileDialog o = new SaveFileDialog();

            o.FileName = filename;
            // An empty directory leaves the dialog at its default starting location.
            if(directory != "" ){ o.InitialDirectory = directory; }
            o.Filter = filter;
            o.FilterIndex = 1;
            o.Title = "保存先のファイルを選択してください";
            o.RestoreDirectory = true;
            // The user is asked to confirm before an existing file name is returned.
            o.OverwritePrompt = true;
            o.CheckPathExists = true;

            if (o.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return o.FileName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// owner must be a Form or null, because it is cast to Form when the dialog is shown.
        /// </summary>
        static public string browseFolder(object owner, string defaultDir = "")
        {
            FolderBrowserDialog o = new FolderBrowserDialog();
            o.Description = "フォルダを指定してください。";
            //ルートフォルダを指定する
            //デフォルトでDesktop
            o.RootFolder = Environment.SpecialFolder.Desktop;
            //最初に選択するフォルダを指定する
            //RootFolder以下にあるフォルダである必要あり
            if (defaultDir  != "") { o.SelectedPath = defaultDir; }
            //[新しいフォルダ]ボタンを表示する
            //デフォルトでTrue
            o.ShowNewFolderButton = true;
            //ダイアログを表示する
            if (o.ShowDialog((Form)owner) == System.Windows.Forms.DialogResult.OK)
            {
                return o.SelectedPath;
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// ファイルを書き出すメソッド
        /// </summary>
        public void WriteFile(string text, string to)
        {
            // Passing false overwrites rather than appends, and Encoding.UTF8 writes a byte order
            // mark at the start.
            StreamWriter sw = new StreamWriter(to, false, Encoding.UTF8);
            sw.Write(text);
            sw.Close();
        }

        /// <summary>
        /// 指定したコントロールがownerの中心に来る点
        /// </summary>
        static public Point centerPoint(Control owner, Control control) {
            // Uses the screen that holds the largest part of owner.
            Screen s = Screen.FromControl(owner);

            Rectangle workingArea = s.WorkingArea;
 
            // With X=0 and Width=1920, an 800-wide control gets X=560. A 2000-wide one would get
            // -40, which Math.Max clamps to the area's left edge, 0.
            return new Point( Math.Max(workingArea.X, workingArea.X + (workingArea.Width - control.Width) / 2),
                      Math.Max(workingArea.Y, workingArea.Y + (workingArea.Height - control.Height) / 2));
        }
    }
}
