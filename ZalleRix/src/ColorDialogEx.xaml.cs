/*
 * Lets the user pick a colour from 140 fixed swatches, with an alpha value taken from sliderAlpha.
 * The caller reads the result through the Color and Brush properties after OK sets DialogResult.
 * On Loaded, one rectangle per swatch is built, and each one's Tag holds its opaque brush.
 * Hovering shows a preview with ARGB text and a colour name, and clicking stores the selection in
 * FColor and FBrush. Moving the slider reapplies alpha to the current selection, and the selector
 * button refines it in a ColorSelector dialog. The caption text is drawn in GetInvertColor's
 * contrast colour.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZalleRix
{
	/// <summary>
	/// ColorDialogEx.xaml の相互作用ロジック
	/// </summary>
	public partial class ColorDialogEx : Window
	{
		//	カラー
		private Brush FBrush;		//	色
		public Brush Brush
		{
			get { return FBrush; }
			set { FBrush = value; }
		}
		/// <summary>
		/// Starts as opaque white, the same value the constructor sets again.
		/// </summary>
		private Color FColor = Colors.White;	//	色
		public Color Color
		{
			get { return FColor; }
			set { FColor = value; }
		}


		//	Web Color - 14 x 10 = 140色
		private int[] FWebColors = new int[]
			{
				0xff0000, 0xdc143c, 0xb22222, 0x800000, 0x8b0000, 0xa52a2a, 0xa0522d, 0x8b4513, 0xcd5c5c, 0xbc8f8f,
				0xf08080, 0xfa8072, 0xe9967a, 0xff7f50, 0xff6347, 0xf4a460, 0xffa07a, 0xcd853f, 0xd2691e, 0xff4500,
				0xffa500, 0xff8c00, 0xd2b48c, 0xffdab9, 0xffe4c4, 0xffe4b5, 0xffdead, 0xf5deb3, 0xdeb887, 0xb8860b,
				0xdaa520, 0xffd700, 0xffff00, 0xfafad2, 0xeee8aa, 0xf0e68c, 0xbdb76b, 0x7cfc00, 0xadff2f, 0x7fff00,
				0x00ff00, 0x32cd32, 0x9acd32, 0x808000, 0x6b8e23, 0x556b2f, 0x228b22, 0x006400, 0x008000, 0x2e8b57,
				0x3cb371, 0x8fbc8f, 0x90ee90, 0x98fb98, 0x00ff7f, 0x00fa9a, 0x008080, 0x008b8b, 0x20b2aa, 0x66cdaa,
				0x5f9ea0, 0x4682b4, 0x7fffd4, 0xb0e0e6, 0xafeeee, 0xadd8e6, 0xb0c4de, 0x87ceeb, 0x87cefa, 0x48d1cc,
				0x40e0d0, 0x00ced1, 0x00ffff, 0x00ffff, 0x00bfff, 0x1e90ff, 0x6495ed, 0x4169e1, 0x0000ff, 0x0000cd,
				0x000080, 0x00008b, 0x191970, 0x483d8b, 0x6a5acd, 0x7b68ee, 0x9370db, 0x9932cc, 0x9400d3, 0x8a2be2,
				0xba55d3, 0xdda0dd, 0xe6e6fa, 0xd8bfd8, 0xda70d6, 0xee82ee, 0x4b0082, 0x8b008b, 0x800080, 0xc71585,
				0xff1493, 0xff00ff, 0xff00ff, 0xff69b4, 0xdb7093, 0xffb6c1, 0xffc0cb, 0xffe4e1, 0xffebcd, 0xffffe0,
				0xfff8dc, 0xfaebd7, 0xffefd5, 0xfffacd, 0xf5f5dc, 0xfaf0e6, 0xfdf5e6, 0xe0ffff, 0xf0f8ff, 0xf5f5f5,
				0xfff0f5, 0xfffaf0, 0xf5fffa, 0xf8f8ff, 0xf0fff0, 0xfff5ee, 0xfffff0, 0xf0ffff, 0xfffafa, 0xffffff,
				0xdcdcdc, 0xd3d3d3, 0xc0c0c0, 0xa9a9a9, 0x778899, 0x708090, 0x808080, 0x696969, 0x2f4f4f, 0x000000
			};


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ColorDialogEx()
		{
			InitializeComponent();
			Color = Colors.White;
			// The brush is non-null from here on, which lets sliderAlpha_ValueChanged act.
			Brush = Brushes.White;
		}

		/// <summary>
		/// ウィンドウロード時のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//	矩形を生成し、登録する
			for(int i = 0 ; i < 14 ; i++)
			{
				// Entries are read in row-major order, so i = 2, j = 3 uses entry 23.
				for(int j = 0 ; j < 10 ; j++)
				{
					Rectangle rect = new Rectangle();
					rect.Fill = GetBrush(FWebColors[j + (i * 10)]);
					// The opaque brush is kept in Tag so that hover and click always start from
					// the swatch's own RGB, whatever the slider says.
					rect.Tag = rect.Fill;
					rect.Stroke = Brushes.White;
					rect.StrokeThickness = 1;
					rect.MouseLeave += new MouseEventHandler(rect_MouseLeave);
					rect.MouseMove += new MouseEventHandler(rect_MouseMove);
					rect.MouseLeftButtonDown += new MouseButtonEventHandler(rect_MouseLeftButtonDown);
					uniformGrid.Children.Add(rect);
				}
			}
		}

		/// <summary>
		/// Rectangle要素遷移イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void rect_MouseLeave(object sender, MouseEventArgs e)
		{
			//	プレビューからマウスが離れたとき
			rectPreview.Background = Brushes.White;
			// Leaving a swatch clears the preview back to white with no text.
			txtPreviewAlpha.Text = "";
			txtPreviewRed.Text = "";
			txtPreviewGreen.Text = "";
			txtPreviewBlue.Text = "";
			txtPreview16.Text = "";
			txtPreviewColor.Text = "";
		}

		/// <summary>
		/// Rectangle上でマウスが動いた時のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void rect_MouseMove(object sender, MouseEventArgs e)
		{
			// The name and contrast colour come from the opaque c1, because GetKnownColorName
			// compares all four channels. Only the preview fill carries the slider alpha.
			Color c1 = ((SolidColorBrush)(sender as Rectangle).Tag).Color;
			Color c2 = Color.FromArgb((byte)sliderAlpha.Value, c1.R, c1.G, c1.B);
			rectPreview.Background = new SolidColorBrush(c2);
			txtPreviewColor.Foreground = new SolidColorBrush(GetInvertColor(c1));
			txtPreviewColor.Text = GetKnownColorName(c1);
			ShowDataToTextBox(true, c2);	//	プレビュー時
		}

		/// <summary>
		/// Rectange上でマウスのLeftButtonがDownした時のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void rect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Color color = ((SolidColorBrush)(sender as Rectangle).Tag).Color;
			// The selection combines the swatch's RGB with the current slider alpha.
			FColor = Color.FromArgb((byte)sliderAlpha.Value, color.R, color.G, color.B);
			FBrush = (new SolidColorBrush(FColor));
			rectSelect.Background = FBrush;
			txtSelectColor.Foreground = new SolidColorBrush(GetInvertColor(color));
			txtSelectColor.Text = GetKnownColorName(color);
			ShowDataToTextBox(false, FColor);		//	選択色に反映時
		}

		/// <summary>
		/// TransparencySliderの値が変わったらイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void sliderAlpha_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Without a brush there is no selection, so nothing is updated.
			if(FBrush != null)
			{
				FColor = Color.FromArgb((byte)sliderAlpha.Value, FColor.R, FColor.G, FColor.B);
				FBrush = (new SolidColorBrush(FColor));
				// The opaque copy lets the name lookup match even when alpha is below 255.
				Color copyColor = Color.FromRgb(FColor.R, FColor.G, FColor.B);
				rectSelect.Background = FBrush;
				txtSelectColor.Foreground = new SolidColorBrush(GetInvertColor(copyColor));
				txtSelectColor.Text = GetKnownColorName(copyColor);
				ShowDataToTextBox(false, FColor);	// 変更時
			}
		}

		/// <summary>
		/// OKボタンを押されたとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		/// <summary>
		/// カラーセレクタで色変更ボタン押下時イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void btnColorSelector_Click(object sender, RoutedEventArgs e)
		{
			// An empty selection name means no colour has been chosen yet, so the dialog is
			// refused.
			if(txtSelectColor.Text.Length < 1)
			{
				MessageBox.Show("選択色を指定してから実行してください。\r\nカラーの初期値とすることができます。", "情報",
					MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			//	表示してみる
			ColorSelector dlg = new ColorSelector();
			dlg.Color = this.FColor;
			// Only a result other than false replaces the selection.
			if(dlg.ShowDialog() == false) return;

			this.FColor = dlg.Color;
			this.FBrush = this.rectSelect.Background = new SolidColorBrush(this.FColor);
			txtSelectAlpha.Text = string.Format("A: {0}", FColor.A);
			txtSelectRed.Text = string.Format("R: {0}", FColor.R);
			txtSelectGreen.Text = string.Format("G: {0}", FColor.G);
			txtSelectBlue.Text = string.Format("B: {0}", FColor.B);
			txtSelect16.Text = FColor.ToString();
			txtSelectColor.Foreground = new SolidColorBrush(GetInvertColor(FColor));
			// Here the name is looked up with alpha included, so a non-opaque colour shows
			// "Unknown".
			txtSelectColor.Text = GetKnownColorName(FColor);
		}

		/// <summary>
		/// TextBoxにデータを設定する
		/// </summary>
		/// <param name="isPreview">真は左側プレビューにデータを設定する</param>
		/// <param name="color"></param>
		private void ShowDataToTextBox(bool isPreview, Color color)
		{
			if(isPreview)
			{
				txtPreviewAlpha.Text = string.Format("A: {0}", color.A);
				txtPreviewRed.Text = string.Format("R: {0}", color.R);
				txtPreviewGreen.Text = string.Format("G: {0}", color.G);
				txtPreviewBlue.Text = string.Format("B: {0}", color.B);
				// Color.ToString gives the #AARRGGBB form.
				txtPreview16.Text = color.ToString();
			}
			else
			{
				txtSelectAlpha.Text = string.Format("A: {0}", color.A);
				txtSelectRed.Text = string.Format("R: {0}", color.R);
				txtSelectGreen.Text = string.Format("G: {0}", color.G);
				txtSelectBlue.Text = string.Format("B: {0}", color.B);
				txtSelect16.Text = color.ToString();
			}
		}

		/// <summary>
		/// 色名を得る
		/// </summary>
		/// <param name="color"></param>
		/// <returns></returns>
		private string GetKnownColorName(Color color)
		{
			Type colorType = typeof(Colors);
			BindingFlags flags = BindingFlags.Static | BindingFlags.Public;
			// The public static properties of Colors are searched in turn. For example, opaque
			// (255, 0, 0) returns "Red", and a colour with no match returns "Unknown". If two
			// names share a value, the first one GetProperties returns wins.
			PropertyInfo[] importantColors = colorType.GetProperties(flags);
			int colorIndex = -1;
			string sColorName = "Unknown";
			for(int i = 0 ; i < importantColors.Length ; i++)
			{
				if((Color)importantColors[i].GetValue(null, null) == color)
				{
					colorIndex = i;
					break;
				}
			}
			if(colorIndex != -1)
			{
				sColorName = importantColors[colorIndex].Name;
			}
			return sColorName;
		}

		/// <summary>
		/// 補色を取得する
		/// </summary>
		/// <param name="color"></param>
		/// <returns></returns>
		private Color GetInvertColor(Color color)
		{
			byte A, R, G, B;
			A = color.A;
			// Each channel is inverted and alpha is kept.
			R = (byte)(255 - color.R);
			G = (byte)(255 - color.G);
			B = (byte)(255 - color.B);
			// A channel whose inverse lies within 40 of itself (channels 108..147) is raised by 50
			// to keep contrast. R = 120 inverts to 135, which is too close, so it becomes 185. The
			// result never exceeds 197, so the byte cannot wrap.
			if(Math.Abs(R - color.R) < 40) R = (byte)(R + 50);
			if(Math.Abs(G - color.G) < 40) G = (byte)(G + 50);
			if(Math.Abs(B - color.B) < 40) B = (byte)(B + 50);
			return Color.FromArgb(A, R, G, B);
		}

		/// <summary>
		/// 色整数値(RGB)をもとにブラシを取得する
		/// </summary>
		/// <param name="n"></param>
		/// <returns></returns>
		private SolidColorBrush GetBrush(int n)
		{
			// The bytes of a 0xRRGGBB integer are unpacked: 0x123456 gives r 0x12, g 0x34, b 0x56.
			// The brush is always opaque.
			byte r = (byte)(n >> 16); // red color
			byte g = (byte)((n >> 8)); // green color
			byte b = (byte)(n);  // blue color
			return new SolidColorBrush(Color.FromRgb(r, g, b));
		}
	}
}
