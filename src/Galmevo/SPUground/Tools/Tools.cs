using DevExpress.XtraBars;
using Galmevo.EVLibrary;
using Galmevo.SPUground.Controls;
using Galmevo.SPUground.Entities;

namespace Galmevo.SPUground.Tools
{
	public class SPUGSelectTool : BaseTool { public SPUGSelectTool(BarItem b) : base(b) { } }
	public class PointTool : BaseTool { public PointTool(BarItem b) : base(b) { } }
	public class SimpleTextTool : BaseTool { public SimpleTextTool(BarItem b) : base(b) { } }
	public class TextTool : SimpleTextTool { public TextTool(BarItem b) : base(b) { } }
	public class SimpleLineTool : BaseTool { public SimpleLineTool(BarItem b) : base(b) { } }
	public class ArrowTool : SimpleLineTool { public ArrowTool(BarItem b) : base(b) { } }
	public class DrillDirectionArrowTool : SimpleLineTool { public DrillDirectionArrowTool(BarItem b) : base(b) { } }
	public class SPClipPolylineToPolygonTool : BaseTool { public SPClipPolylineToPolygonTool(BarItem b) : base(b) { } }
	public class SPDummyHoleTool : BaseTool { public SPDummyHoleTool(BarItem b) : base(b) { } }
	public class SPHoleLabellingTool : BaseTool { public SPHoleLabellingTool(BarItem b) : base(b) { } }
	public class SPUGPlanTool : BaseTool { public SPUGPlanTool(BarItem b) : base(b) { } }
	public class SPUGSectionTool : BaseTool { public SPUGSectionTool(BarItem b) : base(b) { } }
	public class SPUGLoadingTool : BaseTool { public SPUGLoadingTool(BarItem b) : base(b) { } }
	public class SPUGEbsLeadinTool : BaseTool { public SPUGEbsLeadinTool(BarItem b) : base(b) { } }
	public class SPEbsDeckAddSubTool : BaseTool { public SPEbsDeckAddSubTool(BarItem b) : base(b) { } }

	public class PolylineTool : BaseTool
	{
		private readonly PolylineClassType _Type;
		public PolylineTool(BarItem b, PolylineClassType type) : base(b) { _Type = type; }
	}

	public class CircleTool : BaseTool
	{
		private readonly bool _Flag;
		public CircleTool(BarItem b, bool flag) : base(b) { _Flag = flag; }
	}

	// Measures a distance, or (dimension) leaves a dimension line; both on layer 34.
	public class MeasurementTool : BaseTool
	{
		private readonly bool _Dimension;
		public MeasurementTool(BarItem b, bool dimension) : base(b) { _Dimension = dimension; }
	}

	public class SPTieTool : BaseTool
	{
		private readonly ucISPalette _Palette;
		public SPTieTool(BarItem b, ucISPalette palette) : base(b) { _Palette = palette; }
	}

	public class SPEBSSetTool : BaseTool
	{
		private readonly ucEBSTool _EbsTool;
		public SPEBSSetTool(BarItem b, ucEBSTool ebsTool) : base(b) { _EbsTool = ebsTool; }
	}

	public class SPEbsDeckSetTool : BaseTool
	{
		private readonly ucEBSTool _EbsTool;
		public SPEbsDeckSetTool(BarItem b, ucEBSTool ebsTool) : base(b) { _EbsTool = ebsTool; }
	}
}
