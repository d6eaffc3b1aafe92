/*
 * Presents a fixed-length, one-line character field in which each character is a borderless button
 * inside grdCharBox. Setting CharCount rebuilds the buttons. Text reads and writes their contents
 * as one string padded or cut to that length. OnPreviewKeyDown turns keys on the focused button
 * into characters through the shared m_char table, and it moves focus between buttons or out of
 * the control. Typed characters live only in the button contents until focus leaves the control,
 * and only then are they copied into TextProperty. The border colour follows hover and keyboard
 * focus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MgCommon;

namespace ZalleRix
{
	/// <summary>
	/// ユーザコントロールクラス
	/// </summary>
	public partial class CharBox : UserControl
	{

		/// <summary>文字数</summary>
		public static readonly DependencyProperty CharCountProperty = DependencyProperty.Register("CharCount", typeof(int), typeof(CharBox),
			new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				(d, e) =>
				{
					// The change callback routes the new value into the CLR setter below, which
					// rebuilds the buttons.
					CharBox sender = d as CharBox;
					if(sender != null)
					{
						sender.CharCount = (int)e.NewValue;
					}
				},
				(d, baseValue) =>
				{
					// The coerce step clamps values set through the dependency property to 0..32,
					// so 40 becomes 32 and -3 becomes 0.
					int newValue = (int)baseValue;
					if(newValue >= 32) newValue = 32;
					if(newValue <= 0) newValue = 0;
					return newValue;
				}));

		/// <summary>文字数</summary>
		public int CharCount
		{
			// The count is read back from the buttons actually present, not from the stored
			// dependency value.
			get { return this.grdCharBox.Children.Count; }
			set
			{
				int nCharCount = value;
				// Clearing first means every set rebuilds from scratch, and existing characters
				// are lost.
				this.grdCharBox.Children.Clear();
				//	初期化
				double dButtonHeight = Height - 4;
				for(int i = 0 ; i < nCharCount ; i++)
				{
					Button c1 = new Button();
					// Buttons are sized from the control's Height. Height 28 gives dButtonHeight
					// 24, so each button is 16 wide and 22 high.
					c1.Width = dButtonHeight * 2 / 3;
					c1.Height = dButtonHeight - 2;
					c1.Style = FindResource(ToolBar.ButtonStyleKey) as Style;
					c1.Padding = new Thickness(0);
					c1.Background = Brushes.White;
					c1.BorderBrush = Brushes.LightGray;
					c1.BorderThickness = new Thickness(1);
					// An empty Style replaces the default focus rectangle.
					c1.FocusVisualStyle = new Style();
					// The tooltip numbers digits from 1.
					c1.ToolTip = string.Format("{0}桁目", i + 1);
					this.grdCharBox.Children.Add(c1);
				}
				// The grid is exactly n buttons wide: 16 × 5 = 80 for five buttons of width 16.
				// The border gets 6 more.
				this.grdCharBox.Width = dButtonHeight * 2 / 3 * nCharCount;
				borCharBox.Width = this.grdCharBox.Width + 6;
			}
		}


		/// <summary>文字列</summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CharBox),
			new PropertyMetadata("", (sender, args) =>
				{
					CharBox obj = sender as CharBox;
					if(obj != null)
					{
						if(args.NewValue != null)
						{
							// The callback writes the bound value into the buttons through the
							// setter, which then stores the padded form. Storing that same string
							// again raises no further change, so the round trip stops there.
							obj.Text = args.NewValue.ToString();
						}
					}
				}));

		/// <summary>文字列</summary>
		public string Text
		{
			get
			{
				// Each button gives its content, or a space when it has none. Contents "A", null,
				// "B", "C" give "A BC".
				string sRet = "";
				for(int i = 0 ; i < CharCount ; i++)
				{
					Button c1 = this.grdCharBox.Children[i] as Button;
					if(c1 != null)
					{
						sRet += c1.Content != null ? c1.Content.ToString() : " ";
					}
					else
					{
						sRet += " ";
					}
				}
				return sRet.PadRight(CharCount, ' ').Substring(0, CharCount);
			}
			set
			{
				// Null counts as empty, and the string is padded or cut to CharCount: "AB" with
				// four buttons becomes "AB  ", and "ABCDE" becomes "ABCD".
				string sText = (value == null ? "" : value).PadRight(CharCount, ' ').Substring(0, CharCount);
				for(int i = 0 ; i < CharCount ; i++)
				{
					Button c1 = this.grdCharBox.Children[i] as Button;
					if(c1 != null)
					{
						// Each button gets exactly one character of the normalised string.
						c1.Content = sText.Substring(i, 1);
					}
				}
				SetValue(TextProperty, sText);
			}
		}

		/// <summary>キー入力が可能な文字の列</summary>
		private static SortedDictionary<Key, char> m_char = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CharBox()
		{
			InitializeComponent();

			//	キー入力が可能な文字を列挙
			if(m_char == null)
			{
				// The table is static, so it is filled once on the first construction and shared
				// by all instances. Modifier keys are never looked up, so a key always yields the
				// character listed here, and letters are always upper case.
				m_char = new SortedDictionary<Key, char>();
				m_char.Add(Key.A, 'A'); m_char.Add(Key.B, 'B'); m_char.Add(Key.C, 'C'); m_char.Add(Key.D, 'D');
				m_char.Add(Key.E, 'E'); m_char.Add(Key.F, 'F'); m_char.Add(Key.G, 'G'); m_char.Add(Key.H, 'H');
				m_char.Add(Key.I, 'I'); m_char.Add(Key.J, 'J'); m_char.Add(Key.K, 'K'); m_char.Add(Key.L, 'L');
				m_char.Add(Key.M, 'M'); m_char.Add(Key.N, 'N'); m_char.Add(Key.O, 'O'); m_char.Add(Key.P, 'P');
				m_char.Add(Key.Q, 'Q'); m_char.Add(Key.R, 'R'); m_char.Add(Key.S, 'S'); m_char.Add(Key.T, 'T');
				m_char.Add(Key.U, 'U'); m_char.Add(Key.V, 'V'); m_char.Add(Key.W, 'W'); m_char.Add(Key.X, 'X');
				m_char.Add(Key.Y, 'Y'); m_char.Add(Key.Z, 'Z');
				m_char.Add(Key.D0, '0'); m_char.Add(Key.D1, '1'); m_char.Add(Key.D2, '2'); m_char.Add(Key.D3, '3');
				m_char.Add(Key.D4, '4'); m_char.Add(Key.D5, '5'); m_char.Add(Key.D6, '6'); m_char.Add(Key.D7, '7');
				m_char.Add(Key.D8, '8'); m_char.Add(Key.D9, '9');
				m_char.Add(Key.NumPad0, '0'); m_char.Add(Key.NumPad1, '1'); m_char.Add(Key.NumPad2, '2'); m_char.Add(Key.NumPad3, '3');
				m_char.Add(Key.NumPad4, '4'); m_char.Add(Key.NumPad5, '5'); m_char.Add(Key.NumPad6, '6'); m_char.Add(Key.NumPad7, '7');
				m_char.Add(Key.NumPad8, '8'); m_char.Add(Key.NumPad9, '9');
				m_char.Add(Key.Space, ' ');
				m_char.Add(Key.Add, '+'); m_char.Add(Key.Subtract, '-'); m_char.Add(Key.Multiply, '*'); m_char.Add(Key.Divide, '/');
				m_char.Add(Key.Oem2, '/'); m_char.Add(Key.OemPeriod, '.'); m_char.Add(Key.OemComma, ',');
				m_char.Add(Key.Oem1, ':');m_char.Add(Key.OemPlus, ';'); m_char.Add(Key.Decimal, '.');
			}
		}

		/// <summary>1文字削除</summary>
		private void Delete(int nIndex)
		{
			// The character at nIndex is removed and the rest shift left, with a space filling the
			// end. Delete(1) on "ABCD" gives "ACD ". nIndex must lie in 0..CharCount-1.
			string sText = Text;
			sText = sText.Substring(0, nIndex) + sText.Substring(nIndex + 1) + "".PadRight(CharCount, ' ');
			Text = sText.Substring(0, CharCount);
		}

		/// <summary>1文字挿入</summary>
		private void Insert(int nIndex, string c = " ")
		{
			// A character is inserted at nIndex and the last one drops off. Insert(1) on "ABCD"
			// gives "A BC".
			string sText = Text;
			sText = sText.Substring(0, nIndex) + c + sText.Substring(nIndex) + "".PadRight(CharCount, ' ');
			Text = sText.Substring(0, CharCount);
		}

		/// <summary>
		/// 枠線を描画するか設定
		/// </summary>
		/// <param name="b">真で枠線を描画</param>
		private void SetBorderBrush(bool b)
		{
			// Active and inactive caption colours mark the highlighted and idle states.
			borCharBox.BorderBrush = b ? SystemColors.ActiveCaptionBrush : SystemColors.InactiveCaptionBrush;
		}

		/// <summary>
		/// キーボードフォーカスを失った瞬間のイベント
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Typing changes only the button contents, so the text is pushed into TextProperty
			// here to let a binding see it.
			SetValue(TextProperty, this.Text);
			SetBorderBrush(false);
		}

		/// <summary>
		/// キーボードフォーカスを得た瞬間のイベント
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			//	フォーカスがあたったので編集状態に切り替える
			SetBorderBrush(true);
		}

		/// <summary>
		/// マウスホバーしたら枠線表示
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			SetBorderBrush(true);
		}

		/// <summary>
		/// マウスホバーが外れたらキーボードフォーカス見て切り替える
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// Leaving with the mouse keeps the highlight while keyboard focus is still inside.
			SetBorderBrush(this.IsKeyboardFocusWithin);
		}

		/// <summary>
		/// キーダウンイベント
		/// </summary>
		/// <param name="e"></param>
		/// <remarks>
		///  ユーザコントロールに対して直接ハンドルすると、MissKeyEventArgsで
		/// イベント内容が取れないのと、キー入力をTrueに変更できないので、テンキーが
		/// 入力として扱えない
		/// </remarks>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// The loop finds the focused button, and its index i drives every branch. The break at
			// the end stops after the first match.
			for(int i = 0 ; i < CharCount ; i++)
			{
				Button c1 = this.grdCharBox.Children[i] as Button;
				if(c1 != null && c1.IsKeyboardFocused)
				{
					//	有効な文字だったらその文字を表示、後続オブジェクトにフォーカスを移す
					if(m_char.ContainsKey(e.Key))
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						c1.Content = m_char[e.Key];
						//	後続にフォーカスを接ぎ木する
						var request = new TraversalRequest((i == CharCount - 1) ? FocusNavigationDirection.Next : FocusNavigationDirection.Right);
						// A typed character advances one button to the right. From the last button
						// it moves on to the next control.
						c1.MoveFocus(request);
					}
					else if(i == 0 && e.Key == Key.Left)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	左にフォーカスを接ぎ木する
						var request = new TraversalRequest(FocusNavigationDirection.Previous);
						// Left on the first button leaves the control backwards.
						c1.MoveFocus(request);
					}
					else if(i == CharCount - 1 && e.Key == Key.Right)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	次にフォーカスを接ぎ木する
						var request = new TraversalRequest(FocusNavigationDirection.Next);
						// Right on the last button leaves the control forwards.
						c1.MoveFocus(request);
					}
					//	Tab,Enterでの動作
					else if(e.Key == Key.Tab || e.Key == Key.Return)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						// Tab and Return move through the focusable controls of the enclosing
						// container returned by CMisc, not through the buttons.
						DependencyObject oDependencyObject = CMisc.FindParentUserControl(this);
						// With no container the loop is left, but the key stays handled.
						if(oDependencyObject == null) break;
						Control[] controlList = CMisc.GetFocusableChildren(oDependencyObject);

						// Holding Shift reverses the list, so "next" becomes "previous".
						bool bReverse = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
						if(bReverse)
						{
							System.Array.Reverse(controlList);
						}

						// bTarget is set once this control is found in the list, and the next
						// entry after it receives focus.
						bool bTarget = false;
						bool bMoved = false;
						foreach(Control c in controlList)
						{
							if(bTarget)
							{
								//		次の要素を検査か、次の要素が無ければ１個目を対象とする
								Control[] childList = CMisc.GetFocusableChildren(c);
								//		次の子がいれば初期化
								if(childList != null && childList.Length > 0)
								{
									// A control that has focusable children gets focus on its
									// first child. Otherwise it is focused itself.
									CMisc.MoveFocus(childList[0]);
								}
								else
								{
									//	子がいなければそのオブジェクトを初期化
									CMisc.MoveFocus(c);
								}
								bMoved = true;
								break;
							}
							else
							{
								//	自分と一致したら次の要素へ
								if(this.Equals(c))
								{
									bTarget = true;
								}
							}
						}//	foreach(Control c in controlList)

						// When this control is the last entry, focus moves Down, or Up with Shift,
						// inside the control instead.
						if(!bMoved && bTarget)
						{
							//	移動対象がなかったら、このコントロール内での次に進める
							var request = new TraversalRequest(bReverse ? FocusNavigationDirection.Up : FocusNavigationDirection.Down);
							c1.MoveFocus(request);
						}
					}//	Tab,Enterでの動作
					else if(e.Key == Key.Insert)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	スペースを挿入し、後ろの文字を削除
						Insert(i);
					}
					else if(e.Key == Key.Delete)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	文字を削除し、後ろの文字を左にシフトする
						Delete(i);
					}
					else if(e.Key == Key.Home)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	その子コントロールの初めにキーボードフォーカスを移す
						CMisc.MoveFocus(this.grdCharBox.Children[0] as Button);
					}
					else if(e.Key == Key.End)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	その子コントロールの終わりにキーボードフォーカスを移す
						CMisc.MoveFocus(this.grdCharBox.Children[CharCount - 1] as Button);
					}
					//	BackSpaceでの動作
					else if(e.Key == Key.Back)
					{
						//	キーボード入力の割り込みを抑制
						e.Handled = true;

						//	カーソルを左に移動し、文字を左にシフトする
						if(i > 0)
						{
							// Backspace removes the character left of the cursor and follows it
							// left.
							Delete(i - 1);
							var request = new TraversalRequest(FocusNavigationDirection.Previous);
							c1.MoveFocus(request);
						}
						else
						{
							// On the first button there is nothing to the left, so the character
							// under the cursor is removed.
							Delete(i);
						}
					}
					// Only the focused button is handled. If no button has focus, the key stays
					// unhandled.
					break;
				}//	if(c1 != null && c1.IsKeyboardFocused)
			}
			if(!e.Handled)
			{
				// Keys left unhandled are passed to the base class.
				base.OnPreviewKeyUp(e);
			}
		}
	}
}
