/*
 * Shows a zone set point help panel that can close itself or open a further help screen.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace dradetro.UI_UserControls.User.Zone;

public partial class ZoneSetPointHelp : UserControl
{
  public ZoneSetPointHelp()
  {
    InitializeComponent();
  }

  /// <summary>
  /// Tag must hold the Grid that hosts this panel, or the cast throws.
  /// </summary>
  private void Exit_Click(object sender, RoutedEventArgs e)
  {
    ((Grid)Tag).Children.Remove(this);
  }

  private void ZoneSetPoint_Click(object sender, RoutedEventArgs e) => Utils.UI.ScreenBuild(MainWindow.BaseGrid, new ZnSetpointStatesHelp());
}
