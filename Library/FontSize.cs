/*
 * Font-size steps run from 0 to 4, and each step scales by 1.1. StartUp tries each next step
 * against 90% of the primary screen's working area, keeps the last one that fits, and caps it at
 * 2.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class FontSize
	{
		public static int Min { get { return 0; } }
		public static int Max { get { return 4; } }
		public static float ScaleRate { get { return 1.1f; } }

		/// <summary>
		/// Clamps into Min..Max, so 7 becomes 4 and -1 becomes 0.
		/// </summary>
		public static int Validate(int font_size) { return Math.Max(Min, Math.Min(Max, font_size)); }
		/// <summary>
		/// Factor(2) = 1.1² = 1.21.
		/// </summary>
		public static float Factor(int font_size) { return (float)Math.Pow(ScaleRate, font_size); }

		public static int
		StartUp(Size form_size)
		// font_size を最大値としてスタートアップ処理が行えるか確認
		{
			int best = Min;

			var ra = Screen.PrimaryScreen.WorkingArea;
			int limit_W = ra.Width * 90 / 100, limit_H = ra.Height * 90 / 100;

			do
			{
				float factor = FontSize.Factor(best + 1);
				int new_W = (int)(form_size.Width * factor), new_H = (int)(form_size.Height * factor);
				if (new_W > limit_W || new_H > limit_H)	// 大きくできるのとサイズ変更無しが同値でありえるので >= としてはいけない
				{
					break;
				}
				else
				{
					best++;
				}
			}
			while (best < Max);
			// Even if step 3 or 4 fits on screen, startup uses at most 2.
			best = Math.Min(best, 2);

			return best;
		}
	}

}
