using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration.Zone.Setpoint;

public partial class Config : UserControl
{
    private Button Exit = null!;
    private bool ParmChanged;
    private bool init;
    private int BlockIdx = 0;

    #region AxamlInitDecl

    private Image DivLine = null!;
    private TextBlock Message = null!;

    private TextBlock[] Id = null!;
    private TextBlock[] Label = null!;
    private ComboBox[] SP_DB = null!;
    private ComboBox[] SP_F1 = null!;
    private ComboBox[] SP_F2 = null!;
    private ComboBox[] SP_F3 = null!;
    private ComboBox[] SP_ScreedMax = null!;
    private ComboBox[] SP_ScreedMin = null!;
    #endregion

    private int BlockLen = 8;

    public Config()
    {
        InitializeComponent();
    }

    // Exit, Save, Cancel buttons
    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if (ParmChanged)
        {
            Core.ZoneSchedule.module.IsfileWriteReq = true;
            Core.Env.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }

    // Block has changed
    private void ZnBlock_ZoneBlockIdx(int _Idx, int _BlockItems)
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Save setpoint changes
            for (var z = 0; z < BlockLen; z++)
            {
                var idx = BlockIdx * BlockLen + z; // Calculate zone index

                if (SP_DB[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].db = (sbyte)(SP_DB[z].SelectedIndex - 1);
                }

                if (SP_F1[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f1 = (sbyte)SP_F1[z].SelectedIndex;
                }

                if (SP_F2[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f2 = (sbyte)SP_F2[z].SelectedIndex;
                }
                if (SP_F3[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].f3 = (sbyte)SP_F3[z].SelectedIndex;
                }
                if (SP_ScreedMax[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].sec_max = (sbyte)SP_ScreedMax[z].SelectedIndex;
                }
                if (SP_ScreedMin[z].SelectedIndex != -1)
                {
                    Core.Zone.ZonePf[idx].sec_min = (sbyte)SP_ScreedMin[z].SelectedIndex;
                }
            }
            BlockIdx = _Idx;
            PageRefresh();
        }, DispatcherPriority.Normal);
    }

    private void Parm_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (init)
        {
            ParmChanged = true;
            ZnBlock_ZoneBlockIdx(BlockIdx, 0);
        }
    }

    private void Help_Click(object sender, RoutedEventArgs e)
    {
    }

    private void PageRefresh()
    {
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            init = false;
            for (var c = 0; c < BlockLen; c++)
            {
                var n = BlockIdx * BlockLen + c;

                if (Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.koof || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Text)
                {
                    SP_DB[c].IsVisible = false;
                    SP_F1[c].IsVisible = false;
                    SP_F2[c].IsVisible = false;
                    SP_F3[c].IsVisible = false;
                    SP_ScreedMax[c].IsVisible = false;
                    SP_ScreedMin[c].IsVisible = false;
                }
                else if (Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Slab || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Screed || Core.Zone.ZonePf[n].Type == Core.Zone.ZnTypeDef.Equalisation)
                {
                    SP_DB[c].IsVisible = true;
                    SP_F1[c].IsVisible = true;
                    SP_F2[c].IsVisible = true;
                    SP_F3[c].IsVisible = true;
                    SP_ScreedMax[c].IsVisible = true;
                    SP_ScreedMin[c].IsVisible = true;
                }
                else
                {
                    SP_DB[c].IsVisible = true;
                    SP_F1[c].IsVisible = true;
                    SP_F2[c].IsVisible = true;
                    SP_F3[c].IsVisible = true;
                    SP_ScreedMax[c].IsVisible = false;
                    SP_ScreedMin[c].IsVisible = false;
                }
                Id[c].Text = (n + 1).ToString();
                Label[c].Text = Core.Zone.ZonePf[n].label;
                SP_DB[c].SelectedIndex = Core.Zone.ZonePf[n].db + 1;
                SP_F1[c].SelectedIndex = Core.Zone.ZonePf[n].f1;
                SP_F2[c].SelectedIndex = Core.Zone.ZonePf[n].f2;
                SP_F3[c].SelectedIndex = Core.Zone.ZonePf[n].f3;
                SP_ScreedMax[c].SelectedIndex = Core.Zone.ZonePf[n].sec_max;
                SP_ScreedMin[c].SelectedIndex = Core.Zone.ZonePf[n].sec_min;
            }
            init = true;

        }, DispatcherPriority.Normal);
    }
}
