/*
 * Builds the PV layout, sets the emulation index, refreshes the page, and subscribes to the
 * heartbeat unless the page is a sheet.
 */
namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.PV
{
    using Avalonia.Controls;

    public partial class Config : UserControl
    {
        private void InitializeComponent()
        {
            BuildLayout();
            Core.PV.SetEmulationIdx(PVModuleIdx, PVChannelIdx);
            PageRefresh();
            if (!_IsSheet)
            {
                Core.Modules.EvHeartbeat += Heartbeat;
            }
        }
    }
}
