/*
 * Slider that acts as a command source: each value change executes the bound command, and the
 * command's CanExecuteChanged drives IsEnabled. Setting Command runs CommandChanged, which moves
 * the CanExecuteChanged subscription from the old command to the new one and keeps that delegate
 * in a field. Routed commands get the new slider value as their parameter and CommandTarget as
 * their target. Other commands get CommandParameter.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace ZalleRix
{
	public class CommandSlider : Slider, ICommandSource
	{
		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandSlider), new PropertyMetadata(null, CommandChanged));

		public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(CommandSlider), new PropertyMetadata(null));

		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandSlider), new PropertyMetadata(null));

		/// <summary>
		/// One per slider. The strong reference keeps the delegate alive, because RoutedCommand
		/// forwards CanExecuteChanged to CommandManager.RequerySuggested, which holds handlers weakly.
		/// </summary>
		private EventHandler canExecuteChangedHandler;

		public CommandSlider()
			: base()
		{

		}

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public IInputElement CommandTarget
		{
			get { return (IInputElement)GetValue(CommandTargetProperty); }
			set { SetValue(CommandTargetProperty, value); }
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((CommandSlider)d).HookUpCommand((ICommand)e.OldValue, (ICommand)e.NewValue);
		}

		/// <summary>
		/// Unsubscribing with a fresh delegate works because delegates to the same method on the
		/// same instance compare equal. A new handler is stored even when newCommand is null.
		/// </summary>
		private void HookUpCommand(ICommand oldCommand, ICommand newCommand)
		{
			if (oldCommand != null)
			{
				oldCommand.CanExecuteChanged -= new EventHandler(CanExecuteChanged);
			}

			canExecuteChangedHandler = new EventHandler(CanExecuteChanged);
			if (newCommand != null)
			{
				newCommand.CanExecuteChanged += canExecuteChangedHandler;
			}
		}

		/// <summary>
		/// Nothing changes when Command is null, so the slider keeps whatever IsEnabled value it
		/// already had.
		/// </summary>
		private void CanExecuteChanged(object sender, EventArgs e)
		{
			if (Command != null)
			{
				var routedCommand = Command as RoutedCommand;

				if (routedCommand != null)
				{
					if (routedCommand.CanExecute(CommandParameter, CommandTarget))
					{
						IsEnabled = true;
					}
					else
					{
						IsEnabled = false;
					}
				}
				else
				{
					if (Command.CanExecute(CommandParameter))
					{
						IsEnabled = true;
					}
					else
					{
						IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// The base call raises the ValueChanged event before the command runs. A routed command
		/// receives newValue rather than CommandParameter, so dragging from 3 to 4 executes it with
		/// 4.0.
		/// </summary>
		protected override void OnValueChanged(double oldValue, double newValue)
		{
			base.OnValueChanged(oldValue, newValue);

			if (Command != null)
			{
				var routedCommand = Command as RoutedCommand;

				if (routedCommand != null)
				{
					routedCommand.Execute(newValue, CommandTarget);
				}
				else
				{
					Command.Execute(CommandParameter);
				}
			}
		}
	}
}
