/*
 * Defines two Rhino commands that loop over every layout page view, make each page active and zoom
 * its page viewport to extents; ZoomDetailExtents then also activates the page's first detail
 * view. Each constructor stores its instance in a static Instance property, and each run is
 * wrapped in one undo record and returns Success even when there are no pages.
 */
using Rhino;
using Rhino.Commands;

namespace Corgi
{
	public class ZoomDetailExtents : Command
	{
		public ZoomDetailExtents()
		{
			Instance = this;
		}

		public static ZoomDetailExtents Instance
		{
			get; private set;
		}

		public override string EnglishName
		{
			get { return "ZoomDetailExtents"; }
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			uint rc = doc.BeginUndoRecord("ZoomDetailExtents");
			var pageViews = doc.Views.GetPageViews();
			for (int i = 0; i < pageViews.Length; i++)
			{
				pageViews[i].SetPageAsActive();
				pageViews[i].MainViewport.ZoomExtents();
				var details = pageViews[i].GetDetailViews();
				// Pages without details are skipped, because details[0] would throw on an empty
				// array.
				if (details.Length != 0)
				{
					pageViews[i].SetActiveDetail(details[0].Id);
				}
			}
			doc.EndUndoRecord(rc);
			return Result.Success;
		}
	}
	public class ZoomLayoutExtents : Command
	{
		public ZoomLayoutExtents()
		{
			Instance = this;
		}

		public static ZoomLayoutExtents Instance
		{
			get; private set;
		}

		public override string EnglishName
		{
			get { return "ZoomLayoutExtents"; }
		}

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			uint rc = doc.BeginUndoRecord("ZoomLayoutExtents");
			var pageViews = doc.Views.GetPageViews();
			for (int i = 0; i < pageViews.Length; i++)
			{
				pageViews[i].SetPageAsActive();
				pageViews[i].MainViewport.ZoomExtents();
			}
			doc.EndUndoRecord(rc);
			return Result.Success;
		}
	}
}
