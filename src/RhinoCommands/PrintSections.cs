/*
 * Writes one PDF with three pages per layout: every detail in Wireframe, then in Arctic, then in
 * Arctic with the clipping planes on the layer named "Section Far Clipping" detached from each
 * detail. Each detail's display mode name and detached plane Ids are recorded first so the last
 * loop can put them back after the third page. One capture settings object is built per layout and
 * reused for its three pages, and the PDF is written to disk only after all layouts are added.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime.InProcess;
using Rhino.FileIO;
using Eto;
using Rhino.UI;
using Rhino.UI.Controls;

namespace RhinoCommands
{
  public class PrintSections : Command
  {
    public PrintSections()
    {
      // Rhino only creates one instance of each command class defined in a
      // plug-in, so it is safe to store a refence in a static property.
            _instance = this;
    }

    private static PrintSections _instance;
    /// <summary>The only instance of this command.</summary>
    public static PrintSections Instance
    {
      get
      {
        return _instance;
      }
    }

    

    /// <returns>The command name as it appears on the Rhino command line.</returns>
    public override string EnglishName
    {
      get
      {
                return "PrintSections";
      }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      SaveFileDialog saveFileDialog = new SaveFileDialog
      {
        Filter = "*.pdf",
        DefaultExt = ".pdf",
        InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
        Title = "save",
        FileName = "untitled.pdf"
      };

      string filename;

      if (saveFileDialog.ShowSaveDialog())
      {
        filename = saveFileDialog.FileName;
      }
      else
      {
        return Result.Cancel;
      }


      RhinoPageView[] pageViews = doc.Views.GetPageViews();
  
      string progressMsg = "";
      // Zero layouts falls into the singular message branch.
      if (pageViews.Length > 1)
      {
            progressMsg = string.Format("{0} pdfs are being generated...  ", pageViews.Length);
      }
      else
      {
            progressMsg = string.Format("{0} pdf is being generated...  ", pageViews.Length);
      }

      // The meter's maximum is the layout count; the update with false at the end of each layout
      // adds 1 as a step, so it advances once per layout.
      StatusBar.ShowProgressMeter(0, pageViews.Length, progressMsg, true, true);
      FilePdf pdf = FilePdf.Create();
      int dpi = 300;

      for (int i = 0; i < pageViews.Length; i++)
      {
            DetailViewObject[] details = pageViews[i].GetDetailViews();
            string[] activeDisplayModes = new string[details.Length];

            // A detail must be made active before its viewport can be read or changed; the
            // original mode name is stored at index j for the restore loop.
            for (int j = 0; j < details.Length; j++)
            {
                pageViews[i].SetActiveDetail(details[j].Id);
                activeDisplayModes[j] = pageViews[i].ActiveViewport.DisplayMode.EnglishName;
                pageViews[i].ActiveViewport.DisplayMode = DisplayModeDescription.FindByName("Wireframe");
            }

            ViewCaptureSettings vcs = new ViewCaptureSettings(pageViews[i], dpi);
            int pageIndex = pdf.AddPage(vcs)-1;

            for (int j = 0; j < details.Length; j++)
            {
                pageViews[i].SetActiveDetail(details[j].Id);
                pageViews[i].ActiveViewport.DisplayMode = DisplayModeDescription.FindByName("Arctic");
            }

            pdf.AddPage(vcs);

            // Planes are matched by layer Id; when no layer has that name the Id is Guid.Empty,
            // which no layer Id equals, so nothing is detached.
            Guid farClippingLayerGuid = doc.Layers.FindName("Section Far Clipping")?.Id ?? Guid.Empty;
            Dictionary<Guid, List<Guid>> detailClipDictionary = new Dictionary<Guid, List<Guid>>();

            // Detached plane Ids are stored under their detail's Id so the restore loop reattaches
            // exactly those planes to exactly that viewport.
            for (int j = 0; j < details.Length; j++)
            {
                pageViews[i].SetActiveDetail(details[j].Id);

                ClippingPlaneObject[] cpos = doc.Objects.FindClippingPlanesForViewport(pageViews[i].ActiveViewport);
                var farClipIds = new List<Guid>();
                for (int k = 0; k < cpos.Length; k++)
                {
                    int layerIndex = cpos[k].Attributes.LayerIndex;
                    Guid cpoLayerGuid = doc.Layers.FindIndex(layerIndex).Id;
                    if (farClippingLayerGuid == cpoLayerGuid)
                    {
                        farClipIds.Add(cpos[k].Id);
                        cpos[k].RemoveClipViewport(pageViews[i].ActiveViewport, true);
                    }
                }
                detailClipDictionary.Add(details[j].Id, farClipIds);
            }

            // Redraw and Wait so the third capture shows the detail without the detached planes.
            pageViews[i].Redraw();
            RhinoApp.Wait();

            pdf.AddPage(vcs);

            for (int j = 0; j < details.Length; j++)
            {
                pageViews[i].SetActiveDetail(details[j].Id);
                List<Guid> cpo_guids = detailClipDictionary[details[j].Id];
                for (int k = 0; k < cpo_guids.Count; k++)
                {
                    ClippingPlaneObject cpo_add = doc.Objects.FindId(cpo_guids[k]) as ClippingPlaneObject;
                    cpo_add.AddClipViewport(pageViews[i].ActiveViewport, true);
                }
                // Reapplying the stored mode name leaves each detail as it was before the run.
                pageViews[i].ActiveViewport.DisplayMode = DisplayModeDescription.FindByName(activeDisplayModes[j]);
            }
            StatusBar.UpdateProgressMeter(1, false);
      }
       

      pdf.Write(filename);

      StatusBar.HideProgressMeter();
      RhinoApp.WriteLine("file saved as " + filename);

      return Result.Success;
    }
  }
}
