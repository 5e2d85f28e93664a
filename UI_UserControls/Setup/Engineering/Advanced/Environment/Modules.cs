/*
 * Shows each product, meaning each module in Core.Modules.List that has a non-empty label, as a
 * check box with a "Licensed" or "Not licensed" line beneath it, laid out in two columns. Each
 * check box's Tag is read as its index in Products, which is how Enable_Changed finds its module.
 * An unlicensed product's box is disabled, and any change to it is undone, so only licensed
 * products can be switched.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    // the engine's products (modules with a label): licensed or not, and enable or disable a licensed one; it grants no licence
    public partial class Modules : UserControl
    {
        /// <summary>
        /// Only labelled modules, in List order; the Enable and Licence arrays use the same
        /// indexes.
        /// </summary>
        List<Core.Module> Products = new List<Core.Module>();
        CheckBox[] Enable;
        TextBlock[] Licence;

        public Modules()
        {
            InitializeComponent();

            foreach (Core.Module m in Core.Modules.List)
            {
                if (!string.IsNullOrEmpty(m.label))
                {
                    Products.Add(m);
                }
            }

            Enable = new CheckBox[Products.Count];
            Licence = new TextBlock[Products.Count];
            for (int i = 0; i < Products.Count; i++)
            {
                Core.Module m = Products[i];
                // two columns, three rows each: the product's check box, its licence below
                int row = 7 + (i / 2) * 3;
                int col = (i % 2 == 0) ? 2 : 21;
                Enable[i] = Utils.UI.CheckBox(row, col, BaseGrid, Utils.UI.GridType.Setup, m.label, i, 0, 0, null, m.IsProductEnabled, m.IsProductLicienced);
                Grid.SetColumnSpan(Enable[i], 19);
                Enable[i].IsEnabled = m.IsProductLicienced;
                Enable[i].IsCheckedChanged += Enable_Changed;
                Licence[i] = Utils.UI.TextBlock(row + 1, col + 1, BaseGrid, Utils.UI.GridType.Setup, Utils.UI.TxtType.Small, m.IsProductLicienced ? "Licensed" : "Not licensed", 1, 10);
                Licence[i].Margin = new Avalonia.Thickness(10, 5, 0, 0);
            }
        }

        private void Enable_Changed(object sender, RoutedEventArgs e)
        {
            CheckBox c = (CheckBox)sender;
            Core.Module m = Products[(int)c.Tag];
            if (m.IsProductLicienced)
            {
                m.IsProductEnabled = c.IsChecked == true;
            }
            else
            {
                // Setting IsChecked back raises IsCheckedChanged again, but the value then
                // matches, so the second pass changes nothing.
                c.IsChecked = m.IsProductEnabled;
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ((Grid)Tag).Children.Remove(this);
        }
    }
}
