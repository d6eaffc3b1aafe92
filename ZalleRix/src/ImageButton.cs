using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalleRix
{
	/// <summary>
	/// 带图片的按钮.<para/>
	/// 说明：<para/>
	/// 需要按钮显示图片时，应该使用此对象
	/// </summary>
	public class ImageButton
	{
		/// <summary>
		/// 图形参数
		/// </summary>
		public static readonly DependencyProperty ImageProperty = DependencyProperty.RegisterAttached(
			"Image",
			typeof(ImageSource),
			typeof(ImageButton),
			new FrameworkPropertyMetadata(null));


		/// <summary>
		/// 从依附对象取值
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static ImageSource GetImage(DependencyObject obj)
		{
			// Returns null when no image was set, because the attached property defaults to null.
			return (ImageSource)obj.GetValue(ImageButton.ImageProperty);
		}

		/// <summary>
		/// 给依附对象赋值
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="value"></param>
		public static void SetImage(DependencyObject obj, ImageSource value)
		{
			// Works on any dependency object; the value has no visual effect unless a style or
			// template reads it.
			obj.SetValue(ImageButton.ImageProperty, value);
		}
	}
}
