using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalleRix
{
	/// <summary>
	/// Attached property that turns text input-method support on or off for a ComboBox's editable
	/// text box.
	/// </summary>
	public class ComboBoxBehaviors
	{
		/// <summary>
		/// The default is true, so the callback runs only once a value different from true is set.
		/// </summary>
		public static readonly DependencyProperty IsInputMethodEnabledProperty =
		DependencyProperty.RegisterAttached("IsInputMethodEnabled",
		typeof(bool), typeof(ComboBoxBehaviors),
		new UIPropertyMetadata(true, OnIsInputMethodEnabledChanged));
		public static bool GetIsInputMethodEnabled(DependencyObject obj)
		{
			return (bool)obj.GetValue(IsInputMethodEnabledProperty);
		}

		public static void SetIsInputMethodEnabled(DependencyObject obj, bool value)
		{
			obj.SetValue(IsInputMethodEnabledProperty, value);
		}

		private static void OnIsInputMethodEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var comboBox = obj as ComboBox;
			if (comboBox == null) return;

			// The template part only exists once the ComboBox is loaded, so the lookup waits for
			// Loaded, or runs at once on a loaded one. Each change adds another handler, and all of
			// them run on every Loaded in the order they were added.
			RoutedEventHandler apply = (s, e) =>
			{
				var textBox =
				(TextBox)comboBox.FindChild(typeof(TextBox), "PART_EditableTextBox");
				if (textBox == null) return;

				textBox.SetValue(InputMethod.IsInputMethodEnabledProperty,
				args.NewValue);
			};
			comboBox.Loaded += apply;
			if (comboBox.IsLoaded) apply(comboBox, null);
		}
	}

	public static class UIChildFinder
	{
		/// <summary>
		/// Depth-first search of the visual tree that returns the first match. The type must match
		/// exactly, so subclasses are not found. An empty name matches on type alone, and a null
		/// reference yields null.
		/// </summary>
		public static DependencyObject FindChild(this DependencyObject reference, Type childType, string childName)
		{
			DependencyObject foundChild = null;

			if (reference != null)
			{
				int childrenCount = VisualTreeHelper.GetChildrenCount(reference);
				for (int i = 0; i < childrenCount; i++)
				{
					var child = VisualTreeHelper.GetChild(reference, i);

					// DependencyObjectType が一致しなかったら再帰検索
					if (child.GetType() != childType)
					{
						foundChild = FindChild(child, childType, childName);
						if (foundChild != null) break;
					}
					else if (!string.IsNullOrEmpty(childName))
					{
						var frameworkElement = child as FrameworkElement;

						// FrameworkElement でない または Name が一致しなかったら次の子へ
						if (frameworkElement == null || frameworkElement.Name != childName)
						{
							continue;
						}
						else
						{
							// childName が一致したので見つかった
							foundChild = child;
							break;
						}
					}
					else
					{
						// childType が一致したので見つかった
						foundChild = child;
						break;
					}

				}
			}

			return foundChild;
		}
	}
}
