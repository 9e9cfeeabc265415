using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Gumball;

namespace RhinoCommands

{
    public class OpenAsLocal : Command
    {
        private static OpenAsLocal _instance;

        public OpenAsLocal()
        {
            _instance = this;
        }

        public static OpenAsLocal Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "OpenAsLocal"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            //creates strings to hold the values
            string localPath = "";
            string localDirectory = "";
            string localFile = "";
            string centralFile = "";
            string centralFull = "";
            string centralDirectory = "";
            List<DateTime[]> timestampsCentral = new List<DateTime[]>();

            // using the Rhino open dialogue box to search for central file to open
            var rhinoCentralDialog = new Rhino.UI.OpenFileDialog
            {
                Filter = "Rhino Files (*.3dm)|*.3dm", //Makes it so the dialog only reveals rhino (3dm) files
                Title = "Central"
            };

            // cancels the command if user presses cancel instead of ok
            if (!rhinoCentralDialog.ShowOpenDialog())
                return Result.Cancel;
            
            //splits the path provided by the user to resolve directory and file name for central file
            centralFull = rhinoCentralDialog.FileName;
            // For "C:\Proj\Tower.3dm", the file is "Tower.3dm" and the directory is "C:\Proj".
            centralFile = Path.GetFileName(centralFull);
            centralDirectory = Path.GetDirectoryName(centralFull);

            // using the Rhino open dialogue box to search for local file to open
            var rhinolocalDialog = new Rhino.UI.OpenFileDialog
            {
                Filter = "Rhino Files (*.3dm)|*.3dm", //Makes it so the dialog only reveals rhino (3dm) files
                Title = "Local"
            };

            // cancels the command if user presses cancel instead of ok
            if (!rhinolocalDialog.ShowOpenDialog())
                return Result.Cancel;


            //using the operating system dialog box, because Rhino doesn't have folder select option
            var OSfolderDialog = new System.Windows.Forms.OpenFileDialog();
            // Turning off name validation and the existence check lets the dialog return a
            // placeholder name "Folder" in a folder the user picks, standing in for a folder
            // picker.
            OSfolderDialog.ValidateNames = false;
            OSfolderDialog.CheckFileExists = false;
            OSfolderDialog.CheckPathExists = true;
            OSfolderDialog.FileName = "Folder";
            OSfolderDialog.ShowDialog();
            localPath = OSfolderDialog.FileName;
            localFile = Path.GetFileName(localPath);
            // Because FileName is the chosen folder plus "Folder", the directory part is the
            // folder itself, e.g. "D:\Work\Folder" gives "D:\Work".
            localDirectory = Path.GetDirectoryName(localPath);

            // The local copy keeps the central file's name in the chosen folder, e.g.
            // "D:\Work\Tower.3dm".
            localPath = Path.Combine(localDirectory, centralFile);

            return Result.Success;

            }//RunCommand end



        }//classEnd
    }//nameArea end
