using System.Drawing;
using System.Drawing.Imaging;

namespace Library
{
	/// <summary>Класс картинки</summary>
	public class Picture
	{
		/// <summary>
		/// <para><b>Безопасное</b> копирование Bitmap объекта</para>
		/// <para>Не привязывает хедер "Размеры"</para>
		/// </summary>
		/// <param name="BSafe">Объект класса Bitmap</param>
		/// <returns>Копия входного объекта</returns>
		public static System.Drawing.Bitmap SafeCopy (System.Drawing.Bitmap BSafe)
		{
			// The copy keeps only pixels at the source's pixel size; the resolution setting of the
			// source is not carried over, so the result uses the default of a new bitmap.
			int width=BSafe.Size.Width;
			int height=BSafe.Size.Height;
			System.Drawing.Bitmap copy=new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			System.Drawing.Rectangle rect=new System.Drawing.Rectangle(0,0, width, height);
			System.Drawing.Graphics graphics=System.Drawing.Graphics.FromImage(copy);
			// Source and target rectangles match, so pixels are drawn one to one without scaling.
			graphics.DrawImage(BSafe, rect, rect, System.Drawing.GraphicsUnit.Pixel);
			graphics.Dispose(); //На всякий случай, хотя точно не знаю
			return copy;
		}
		/// <summary>
		/// <para><b>Безопасная</b> загрузка изображений</para>
		/// <para>Не привязывает хедер "Размеры"</para>
		/// </summary>
		/// <param name="FName">Имя файла с картинкой</param>
		/// <returns>Объект класса Bitmap</returns>
		public static System.Drawing.Bitmap SafeLoad (string FName)
		{
			// A Bitmap built from a file keeps that file locked until disposed, so the pixels are
			// copied out and the loaded object is disposed right away.
			System.Drawing.Bitmap loaded=new System.Drawing.Bitmap(FName);
			System.Drawing.Bitmap copy=SafeCopy(loaded);
			loaded.Dispose();
			return copy;
		}
		/// <summary>
		/// <para><b>Безопасное</b> сохранение изображений</para>
		/// <para>Не сохраняет хедер "Размеры"</para>
		/// </summary>
		/// <param name="BSave">Объект класса Bitmap</param>
		/// <param name="FName">Имя файла для сохранения картинки</param>
		/// <param name="FForm">Формат картинки</param>
		public static void SafeSave (System.Drawing.Bitmap BSave, string FName, System.Drawing.Imaging.ImageFormat FForm)
		{
			// Saving a copy writes only the pixels of a fresh 32-bit canvas, leaving the caller's
			// bitmap untouched.
			System.Drawing.Bitmap copy=SafeCopy(BSave);
			copy.Save(FName, FForm);
			copy.Dispose();
		}
	}
}
