/*
 * Provides a screen with only an Exit action: clicking it removes this control from the Panel
 * stored in its Tag, which must hold that Panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Environment
{
    public partial class FTP : UserControl
    {
        private bool init = false;
        public FTP()
        {
            this.InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Panel p = (Panel)base.Tag;
            p.Children.Remove((Control)this);
        }
    }
}
