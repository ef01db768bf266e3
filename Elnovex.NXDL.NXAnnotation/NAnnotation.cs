/*
 * Maps between screen pixels and world coordinates, and defines the event-argument and image/task
 * carriers used for drawing. NDrawArgs holds the canvas size, the world extent and a
 * world-per-pixel scale, from which CalcWarpCoeff builds a screen-to-world affine transform and
 * its inverse in two NWarpCoeff instances. ZoomFit sets the extent, scale and center and then
 * builds both transforms; the conversion methods read only those coefficients. Any change made
 * through the setters takes effect only after CalcWarpCoeff runs again.
 */
using System;
using System.IO.Compression;
using System.Xml.Serialization;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NXAnnotation
{
	#region "---[Output structure for drawing]---"

	/// <summary>
	/// Index 0, 1 and 2 of each array hold the x factor, the y factor and the constant term.
	/// </summary>
	internal class NWarpCoeff {
		public NWarpCoeff () {
			cx = new double[3];
			cy = new double[3];
		}
		//x' = a*x+b*y+c
		public double[] cx;
		//y' = d*x+e*y+f
		public double[] cy;
	}

	internal class NDrawArgs {
		public NDrawArgs () {
			CanvasWidth  = 0;
			CanvasHeight = 0;
			
			Minx = 0;
			Maxx = 0;
			Miny = 0;
			Maxy = 0;
			
			SR.CoordType = eCoordType.COORD_TYPE_GCS;
			// Both scales stay at double.MinValue until ZoomFit or SetWorldPerScreen stores a real
			// value.
			_worldPerScreen [0] = double.MinValue;
			_worldPerScreen [1] = double.MinValue;
		}
			
		public double CanvasWidth;
		public double CanvasHeight;
		public double Minx, Maxx;
		public double Miny, Maxy;
		public XSpatialReference SR = new XSpatialReference();
		// The state is set in ZoomFit()
		
		private NWarpCoeff _wcS2W = new NWarpCoeff();
		private NWarpCoeff _wcW2S = new NWarpCoeff();
		
		private double[] _worldPerScreen = new double[2];
			            // Amount of world coordinates per screen pixel
						// If WorldPerScreen is 0.5, one screen cordinate is 0.5 unit of world.
						// In this case, if a world image size is 256, the screen image size will be 512.
		
		private double[] _worldToCenter = new double[2];
						// The world coordinate of the canvas center.
		
		public void SetWorldPerScreen (double psx, double psy) {
			// This does not recompute the transforms, so CalcWarpCoeff must be called before the
			// next conversion.
			_worldPerScreen[0] = psx;
			_worldPerScreen[1] = psy;
		}
		
		public void GetWorldPerScreen (ref double psx, ref double psy) {
			psx = _worldPerScreen[0];
			psy = _worldPerScreen[1];
		}
		
		public double GetWorldPerScreenX () {
			return _worldPerScreen[0];
		}
		
		public double GetWorldPerScreenY () {
			return _worldPerScreen[1];
		}
		
		public void SetWorldToCenter (double cx, double cy) {
			_worldToCenter[0] = cx;
			_worldToCenter[1] = cy;
		}
		
		public void GetWorldToCenter (ref double cx, ref double cy) {
			cx = _worldToCenter[0];
			cy = _worldToCenter[1];
		}
		
		public void ZoomFit (double minx, double maxx, double miny, double maxy) {
			Minx = minx;
			Maxx = maxx;
			Miny = miny;
			Maxy = maxy;
			
			// CanvasWidth and CanvasHeight must be nonzero here. For example, an 800x600 canvas
			// with x from 0 to 400 and y from 0 to 600 gives dx=0.5 and dy=1.
			double dx = Math.Abs(Maxx-Minx)/(CanvasWidth);
			double dy = Math.Abs(Maxy-Miny)/(CanvasHeight);
			
			double d  = dx;
			if ( d < dy ) d = dy;

			// The larger ratio is used for both axes, so the whole extent fits without distortion.
			// In the example d=1.
			_worldPerScreen[0] = _worldPerScreen[1] = d;

			_worldToCenter [0] = (Minx+Maxx)/2.0;
			_worldToCenter [1] = (Miny+Maxy)/2.0;
			
			CalcWarpCoeff ();
		}
		
		public void CalcWarpCoeff () {
			_wcS2W.cx[0] = _worldPerScreen[0];
			_wcS2W.cx[1] = 0;
			// The translation maps the canvas center to the world center. In the example cx
			// becomes [1,0,-200] and cy becomes [0,-1,600], so screen (0,0) maps to world
			// (-200,600).
			_wcS2W.cx[2] = _worldToCenter[0] - _worldPerScreen[0]*CanvasWidth/2.0;

			_wcS2W.cy[0] = 0;
			_wcS2W.cy[1] = -_worldPerScreen[1];
			_wcS2W.cy[2] = _worldToCenter[1] + _worldPerScreen[1]*CanvasHeight/2.0;

			double a = _wcS2W.cx[0];
			double b = _wcS2W.cx[1];
			double c = _wcS2W.cx[2];
			double d = _wcS2W.cy[0];
			double e = _wcS2W.cy[1];
			double f = _wcS2W.cy[2];

			// Create inverse transformation for WorldToScreen
			double k = 1/(a*e - b*d);
			// This inverts the 2x2 matrix through its determinant. Since b and d are 0, k is
			// 1/(a*e), and it is infinite when the scale is 0.
			_wcW2S.cx[0] = k * e;
			_wcW2S.cx[1] = -k * b;
			_wcW2S.cx[2] = -k * (c*e - b*f);

			_wcW2S.cy[0] = -k * d;
			_wcW2S.cy[1] = k * a;
			_wcW2S.cy[2] = k * (c*d - a*f);
		}
		
		/// <summary>
		/// The result is only valid after ZoomFit or CalcWarpCoeff has filled _wcW2S.
		/// </summary>
		public void WorldToScreen (ref double x, ref double y) {
			double d1 = _wcW2S.cx[0] * x + _wcW2S.cx[1] * y + _wcW2S.cx[2];
			double d2 = _wcW2S.cy[0] * x + _wcW2S.cy[1] * y + _wcW2S.cy[2];

			x = d1;
			y = d2;
		}
		
		public System.Windows.Point WorldToScreen (XVertex3d vtW) {
			double x = vtW.x;
			double y = vtW.y;
			WorldToScreen (ref x, ref y);
			return new System.Windows.Point(x, y);
		}
		
		public void ScreenToWorld (ref double x, ref double y) {
			// The origin of the computer screen is at the upper left corner.
			// So, the Y axis should upturn. So, _wcS2W.cy[1] is -_worldPerScreen[1].
			double d1 = _wcS2W.cx[0] * x + _wcS2W.cx[1] * y + _wcS2W.cx[2];
			double d2 = _wcS2W.cy[0] * x + _wcS2W.cy[1] * y + _wcS2W.cy[2];

			x = d1;
			y = d2;
		}
		
		public XVertex3d ScreenToWorld (System.Windows.Point pt) {
			double x = pt.X;
			double y = pt.Y;
			ScreenToWorld (ref x, ref y);
			return new XVertex3d(x, y, 0);
		}
		
		public void ConvWorldToPixelLength (ref double lx, ref double ly) {
			// The gap between the origin and the argument length should be calculated.
			double ox=0, oy=0;
			WorldToScreen (ref ox, ref oy);
			WorldToScreen (ref lx, ref ly);
			// Subtracting the mapped origin cancels the translation, leaving the length divided by
			// the scale. Abs removes the sign flip on the Y axis.
			lx = Math.Abs(lx-ox);
			ly = Math.Abs(ly-oy);
		}
		
		public void ConvPixelToWorldLength (ref double lx, ref double ly) {
			// The gap between the origin and the argument length should be calculated.
			double ox=0, oy=0;
			ScreenToWorld (ref ox, ref oy);
			ScreenToWorld (ref lx, ref ly);
			lx = Math.Abs(lx-ox);
			ly = Math.Abs(ly-oy);
		}
		
	}


	#endregion




	#region "---[For sending modified events]---"

	/// <summary>
	/// Carries the canvas mode before and after a change.
	/// </summary>
	public class NCanvasModeChangedEventArgs: EventArgs {
		public eCanvasMode PrevMode  {get; set;}
		public eCanvasMode CurrMode {get; set;}
	}


	public class NCreatedNewObjEventArgs : EventArgs {
		public NAnnotation.NanObj Obj {get; set;}
	}

	#endregion



	#region "---[To process WPF drawing]---"

	/// <summary>
	/// Identifies a drawing request by ID only.
	/// </summary>
	internal class NDrawTask {
		public NDrawTask () {
			ID = 0;
		}
		
		public long ID;
	}
	
	
	/// <summary>
	/// Raw pixel bytes, where WidthBytes is the row stride, tagged with the same kind of ID as
	/// NDrawTask.
	/// </summary>
	internal class NImageData {
		public byte[] Data;
		public int    Width;
		public int    Height;
		public double Ulx;
		public double Uly;
		public int    WidthBytes;
		
		public long ID;
	}
	
	
	internal class NImageBitmap {
		public System.Drawing.Bitmap BitmapImg;
		public int    Width;
		public int    Height;
		public double Ulx;
		public double Uly;
		
		public long ID;
	}
	#endregion
}
