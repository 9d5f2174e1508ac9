/*
 * Base for display plugins. Subclasses supply the title, the start and stop logic, and the
 * controls for the page, the top and bottom bars and the parameters view. The optional members
 * default to no menu button, no settings object and no-op saving.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;

namespace FrontDisplay
{
	public abstract class PluginBase : IPlugin
	{
		public abstract string Title { get; }

		public abstract void Start();

		public abstract void Stop();

		public abstract Control PageControl { get; }

		public abstract UIElement TopControl { get; }

		public abstract UIElement BottomControl { get; }

		public abstract UIElement ParametersControl { get; }

		public event Action<IPlugin> Activated;

		public event Action<IPlugin> Deactivated;

		private bool _isActive;


		public bool IsActive
		{
			get
			{
				return _isActive;
			}

			protected set
			{
				// Activated or Deactivated is raised only on a real transition, so setting the
				// same value twice fires nothing.
				if (_isActive == value)
					return;
				_isActive = value;
				if (value)
				{
					Activated.Fire(this);
				}
				else
				{
					Deactivated.Fire(this);
				}
			}
		}

		public virtual void ThemeChanged()
		{ }

		public virtual UIElement MenuButton
		{
			get
			{
				return null;
			}
		}

		public virtual ApplicationSettingsBase Config { get { return null; } }

		public virtual void SaveConfig(UIElement element) { }
	}
}
