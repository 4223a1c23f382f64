// System.Windows.Forms.DataVisualization の代替（スタブ）。
// Mono の Chart は未実装（ChartArea 追加で NotImplementedException）のため、Windows 以外ではこのアセンブリでビルドする。
// ALCSTKIT が呼ぶメンバーだけを持ち、与えられた点を折れ線で描画する。
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
	public enum SeriesChartType { Line }

	public class NamedCollection<T> : Collection<T> where T : class
	{
		public T this[string name] { get { return this.First(x => (string)x.GetType().GetProperty("Name").GetValue(x) == name); } }
	}

	public class Axis { public double Maximum { get; set; } = double.NaN; }

	public class ChartArea
	{
		public string Name { get; set; }
		public Axis AxisY { get; } = new Axis();
		public ChartArea() { }
		public ChartArea(string name) { Name = name; }
	}

	public class Legend
	{
		public string Name { get; set; }
		public bool Enabled { get; set; } = true;
		public Legend() { }
		public Legend(string name) { Name = name; }
	}

	public class DataPoint { public double YValue; }

	public class DataPointCollection : Collection<DataPoint>
	{
		internal Chart Owner;
		public void AddY(double y) { Add(new DataPoint { YValue = y }); Owner?.Invalidate(); }
	}

	public class Series
	{
		public string Name { get; set; }
		public string ChartArea { get; set; }
		public string Legend { get; set; }
		public SeriesChartType ChartType { get; set; }
		/// <summary>
		/// This stub stores the flag but never draws value labels, unlike the library chart, which
		/// writes each value beside its point.
		/// </summary>
		public bool IsValueShownAsLabel { get; set; }
		public DataPointCollection Points { get; } = new DataPointCollection();
		public Series() { }
		public Series(string name) { Name = name; }
	}

	public class Chart : Control
	{
		public NamedCollection<ChartArea> ChartAreas { get; } = new NamedCollection<ChartArea>();
		public NamedCollection<Legend> Legends { get; } = new NamedCollection<Legend>();
		public NamedCollection<Series> Series { get; } = new NamedCollection<Series>();

		public Chart() { DoubleBuffered = true; BackColor = Color.White; }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle r = new Rectangle(30, 10, Width - 40, Height - 30);
			e.Graphics.DrawRectangle(Pens.Gray, r);
			foreach (Series s in Series)
			{
				s.Points.Owner = this;
				// When Maximum is unset, the stub fixes the scale at 1 and clips larger values to
				// the top, unlike the library, which scales the axis to the data.
				double max = ChartAreas.Count > 0 && !double.IsNaN(ChartAreas[0].AxisY.Maximum) ? ChartAreas[0].AxisY.Maximum : 1;
				PointF[] pts = s.Points.Select((p, i) => new PointF(r.Left + r.Width * (i + 1) / (float)(s.Points.Count + 1),
					r.Bottom - r.Height * (float)(Math.Min(p.YValue, max) / max))).ToArray();
				if (pts.Length > 1)
				{
					e.Graphics.DrawLines(new Pen(Color.Blue, 2), pts);
				}
			}
		}
	}
}
