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
			var lst = doc.Views.GetPageViews();
			for (int i = 0; i < lst.Length; i++)
			{
				lst[i].SetPageAsActive();
				lst[i].MainViewport.ZoomExtents();
				var dtls = lst[i].GetDetailViews();
				if (dtls.Length != 0)
				{
					lst[i].SetActiveDetail(dtls[0].Id);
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
			var lst = doc.Views.GetPageViews();
			for (int i = 0; i < lst.Length; i++)
			{
				lst[i].SetPageAsActive();
				lst[i].MainViewport.ZoomExtents();
			}
			doc.EndUndoRecord(rc);
			return Result.Success;
		}
	}
}
