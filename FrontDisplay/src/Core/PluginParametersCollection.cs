/*
 * Builds the settings tabs for plugins. Each plugin whose ParametersControl is not null gets a
 * PluginParameters entry, kept in plugin order, and that entry's TabItem is added to the given
 * ItemsControl. Enumerating yields those entries, a culture change makes each entry refresh its
 * title, and SaveConfig asks each entry to save.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FrontDisplay
{
    internal sealed class PluginParametersCollection : IEnumerable<PluginParameters>
    {
        private List<PluginParameters> _list = new List<PluginParameters>();

        public PluginParametersCollection(IEnumerable<IPlugin> plugins, ItemsControl tabControl)
        {
            UIElement parametersControl;
            PluginParameters parameter;
            foreach (IPlugin plugin in plugins)
            {
                // The control is read once into a local, so the instance that passed the null
                // check is the one stored in the entry.
                parametersControl = plugin.ParametersControl;
                if (parametersControl != null)
                {
                    parameter = new PluginParameters(plugin, parametersControl);
                    _list.Add(parameter);
                    tabControl.Items.Add(parameter.TabItem);
                }
            }

            Def.Localization.CultureChanged += LocalizationCultureChanged;
        }

        private void LocalizationCultureChanged(System.Globalization.CultureInfo cultureInfo)
        {
            _list.ForEach(item => item.UpdateTitle());
        }

        #region IEnumerable<PluginParameters> Members

        public IEnumerator<PluginParameters> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public void SaveConfig()
        {
            _list.ForEach(item => item.SaveConfig());
        }
    }
}
