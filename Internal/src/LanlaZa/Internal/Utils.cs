using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using Teigha.DatabaseServices;

namespace LanlaZa.Internal
{
	/// <summary>
	/// Summary description for ElveLor Utils methods.
	/// </summary>
	public class Utils : IDisposable
	{
		/// <summary>
		/// Private, so only members of this class can create an instance.
		/// </summary>
		private Utils()
		{

		}

		public static Bitmap CreateIcon(BlockTableRecord blockTableRecord, int width, int height,
		ValueType backgroundColor)
		{
			return null;
		}

		/// <summary>
		/// Set Focus to the Drawing View Window.
		/// </summary>
		public static void SetFocusToDwgView()
		{
		}

		#region IDispose Members

		protected virtual void Dispose(bool bDisposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			// Cleanup has already run, so the runtime skips finalizing this object.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
