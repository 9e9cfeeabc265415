/*
 * Merges the open Rhino document with a central .3dm file, using a three-way comparison against a
 * snapshot taken at the last sync. The central path is read from a text file named after the
 * document in C:\temp\, and a .rhl file beside the central file stops the sync. Object ids from
 * the document, the snapshot and the central file are sorted into added, deleted and
 * geometry-changed sets. Central additions, deletions and edits are then applied to the document,
 * except where a local edit of the same object wins. The merged document is written into the temp
 * folder and copied over both the snapshot and the central file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.Input;
using Rhino.Input.Custom;


namespace RhinoCommands
{
    public class SyncWithCentral : Command
    {
        /// <summary>
        /// Holds the most recently constructed command; Instance returns null until the constructor
        /// has run once.
        /// </summary>
        static SyncWithCentral _instance;

        public SyncWithCentral()
        {
            _instance = this;
        }

        public static SyncWithCentral Instance
        {
            get { return _instance; }
        }

        public override string EnglishName
        {
            get { return "SyncWithCentral"; }
        }

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var path = "C:\\temp\\";
            if (!File.Exists(path + doc.Name + ".txt"))
            {
                Dialogs.ShowMessage("No central file path in " + path + doc.Name + ".txt", "Sync Failed");
                return Rhino.Commands.Result.Failure;
            }
            var filePathLines = File.ReadAllLines(path + doc.Name + ".txt");

            // An empty text file ends the command with Result.Nothing, and only the first line is
            // used as the central path.
            if (filePathLines.Length < 1)
                return Result.Nothing;

            var filePath = filePathLines[0];

            var direc = System.IO.Path.GetDirectoryName(filePath);


            var centralServerName = System.IO.Path.GetFileName(filePath);
            // Inserts "_Merge" before the last four characters, so "Tower.3dm" gives
            // "Tower_Merge.3dm"; a name shorter than four characters makes Insert throw.
            var originPathName = centralServerName.Insert(centralServerName.Length - 4, "_Merge");

            // The lock file is the full central path with ".rhl" appended, for example
            // "Tower.3dm.rhl", and its text is shown to the user.
            if (File.Exists(filePath + ".rhl"))
            {
                var lockString = File.ReadAllText(filePath + @".rhl");
                Dialogs.ShowMessage("Central File Locked \r\n" + lockString, "Sync Failed");
                return Rhino.Commands.Result.Failure;

            }

            // The snapshot is read from the temp folder, not from beside the central file; if
            // either read yields null, the command fails before the document is changed.
            var originFileComparable = File3dm.Read(path + originPathName);
            var centralFile = File3dm.Read(filePath);
            if (originFileComparable == null || centralFile == null)
                return Rhino.Commands.Result.Failure;

            var localGuidList = new List<Guid>();
            var originGuidList = new List<Guid>();
            var centralGuidList = new List<Guid>();
            var originsUniqueGuid = new List<Guid>();
            var centralUniqueGuid = new List<Guid>();

            var originLocalGuid = new List<Guid>();
            var originCentralGuid = new List<Guid>();

            var changedLocalGuid = new List<Guid>();
            var changedCentralGuid = new List<Guid>();

            var addtoServerGuid = new List<Guid>();

            var addtoLocalGuid = new List<Guid>();

            var newOrginGuid = new List<Guid>();
            var newOrginGuidC = new List<Guid>();

            foreach (RhinoObject localObject in doc.Objects)
            {
                localGuidList.Add(localObject.Id);
            }

            foreach (File3dmObject file3DmOriginal in originFileComparable.Objects)
            {
                originGuidList.Add(file3DmOriginal.Id);
            }

            foreach (File3dmObject file3DmCentral in centralFile.Objects)
            {
                centralGuidList.Add(file3DmCentral.Id);

            }
            var localInOrigin = new List<Guid>();

            // Splits local ids by whether the snapshot has them; the next loop uses localInOrigin
            // to separate snapshot objects deleted locally (originsUniqueGuid) from those still
            // present (newOrginGuid).
            foreach (var localG in localGuidList)
            {
                if (originGuidList.Contains(localG))
                {
                    localInOrigin.Add(localG);
                }
                else
                {
                    originLocalGuid.Add(localG);
                }
            }


            foreach (var originG in originGuidList)
            {
                if (localInOrigin.Contains(originG))
                {
                    newOrginGuid.Add(originG);
                }
                else
                {
                    originsUniqueGuid.Add(originG);
                }
            }


            var centralInOrigin = new List<Guid>();


            // Same split on the central side: originCentralGuid gets ids added on central since
            // the snapshot, newOrginGuidC gets snapshot ids still on central, and
            // centralUniqueGuid gets snapshot ids deleted on central.
            foreach (var centralG in centralGuidList)
            {
                if (originGuidList.Contains(centralG))
                {
                    centralInOrigin.Add(centralG);
                }
                else
                {
                    originCentralGuid.Add(centralG);
                }
            }


            foreach (var originG in originGuidList)
            {
                if (centralInOrigin.Contains(originG))
                {
                    newOrginGuidC.Add(originG);
                }
                else
                {
                    centralUniqueGuid.Add(originG);
                }
            }


            // Only ids found on both sides are looked up, so FindId finds an object in each; an
            // object counts as changed only when GeometryEquals is false, so attribute-only edits
            // are not detected.
            foreach (var id in newOrginGuid)
            {
                var localObject = doc.Objects.FindId(id);
                var originObject = originFileComparable.Objects.FindId(id);
                var localGeometry = localObject.Geometry;
                var originGeometry = originObject.Geometry;



                if (!GeometryBase.GeometryEquals(localGeometry, originGeometry))
                {
                    changedLocalGuid.Add(id);

                }
            }
            // Marks objects whose central geometry differs from the snapshot, in the same way as
            // the local pass above.
            foreach (var id in newOrginGuidC)
            {
                var centralObject = centralFile.Objects.FindId(id);
                var originObject = originFileComparable.Objects.FindId(id);
                var centralGeometry = centralObject.Geometry;
                var originGeometry = originObject.Geometry;



                if (!GeometryBase.GeometryEquals(centralGeometry, originGeometry))
                {
                    changedCentralGuid.Add(id);

                }
            }


            // A local edit is kept for the server when central deleted that object or edited it
            // too; a deleted id is never in changedCentralGuid, so each id is added at most once.
            foreach (var item in changedLocalGuid)
            {
                if (centralUniqueGuid.Contains(item))
                {
                    addtoServerGuid.Add(item);
                }
                if (changedCentralGuid.Contains(item))
                {
                    addtoServerGuid.Add(item);
                }
            }
            foreach (var item in changedCentralGuid)
            {
                if (originsUniqueGuid.Contains(item))
                {
                    addtoLocalGuid.Add(item);
                }

            }
            changedCentralGuid.RemoveAll(addtoServerGuid.Contains);//edited here too: the local edit goes to the server
            // Removing these ids keeps the deletes below from discarding a local edit of an object
            // that central deleted.
            centralUniqueGuid.RemoveAll(addtoServerGuid.Contains);
            // Objects that are new on central are added to the document with their central
            // attributes.
            for (int i = 0; i < originCentralGuid.Count; i++ )//add from server
            {
                var id = originCentralGuid[i];
                var centralItem = centralFile.Objects.FindId(id);
                doc.Objects.Add(centralItem.Geometry, centralItem.Attributes);
            }

            // Objects deleted on central are deleted from the document without prompting.
            doc.Objects.Delete(centralUniqueGuid, true);

            // Objects changed on central are deleted here and re-added from the central copy in
            // the loop below; clip planes are deleted but skipped when re-adding.
            doc.Objects.Delete(changedCentralGuid, true);

            for (int i = 0; i < changedCentralGuid.Count; i++)
            {
                var id = changedCentralGuid[i];
                var centralItem = centralFile.Objects.FindId(id);
                if (centralItem.Geometry.ObjectType == ObjectType.ClipPlane)
                {
                }
                else
                    doc.Objects.Add(centralItem.Geometry, centralItem.Attributes);
            }



            // SuppressDialogBoxes keeps the write from prompting; a failed write returns Failure
            // before either copy is made.
            var options = new FileWriteOptions { SuppressDialogBoxes = true };
            if (!doc.WriteFile(path + centralServerName, options))
                return Rhino.Commands.Result.Failure;

            // Overwriting the snapshot makes the merged result the base for the next sync's
            // comparison.
            File.Copy(path + centralServerName, path + originPathName, true);
            // Replaces the central file in its own directory with the merged result.
            File.Copy(path + centralServerName, System.IO.Path.Combine(direc, centralServerName), true);

            return Result.Success;
            

        }
    }
}
