/*
 * Avalonia screen for picking the master zone mode and, where enabled, the floor temperature. The
 * constructor loads current values into the controls before setting init, so change events fired
 * during loading are not counted as edits. Mode buttons write ZoneSchedule.Mode at once and
 * re-highlight the icons, while ParmChanged records that something was edited. On exit, an edited
 * mode is passed to MasterModeSet, both modules are flagged for a file write, and the control
 * removes itself from the Grid held in Tag.
 */
using Core;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;


namespace dradetro.UI_UserControls.User.Master
{
    public partial class Mode : UserControl
    {
        private Button Help;
        private Border IconMasterScheduleBorder;
        private Border IconMasterAllHtDHWOffBorder;
        private Border IconMasterAllHtOFFBorder;
        private Border IconMasterAllHtOnBorder;
        private StackPanel CoolingMax;


        ZoneSchedule.ModeDef Currentmode;
        /// <summary>
        /// Set by any edit once init is true; Exit_Click commits only when it is set.
        /// </summary>
        bool ParmChanged;
        bool init;

        public event ScreenClosing? ScreenClosing;

        public Mode()
        {
            InitializeComponent();
            RefreshUI();
            init = true;
        }

        private void ComboBoxLimiter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (init)
                ParmChanged = true;
        }

        private void SliderFloorTemp_PointerMoved(object sender, PointerEventArgs e)
        {
            if (init)
            {
                // The slider's double is truncated to sbyte, so 22.7 becomes 22; pointer motion
                // that leaves the whole-degree value unchanged does not flag an edit.
                if (Env.Dat.FloorTemp != (sbyte)sliderFloorTemp.Value)
                {
                    Env.Dat.FloorTemp = (sbyte)sliderFloorTemp.Value;
                    ParmChanged = true;
                }
            }
        }

        private void RefreshUI()
        {
            try
            {
                FloorTempPanel.IsVisible = Env.Dat.FloorTempProgEnable;
                sliderFloorTemp.Value = Env.Dat.FloorTemp;
                RefreshUIMode();
            }
            catch { }
        }

        private void IconMaster_Click(object sender, RoutedEventArgs e)
        {
            if(init)
            {
                // The button's Tag carries the mode number as text, e.g. "2" parses to 2, narrows
                // to byte and casts to ModeDef; a non-numeric Tag throws here.
                ZoneSchedule.Mode = (ZoneSchedule.ModeDef)(byte)int.Parse((string)((Button)sender).Tag);
                RefreshUIMode();
                ParmChanged = true;
            }
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            if(ParmChanged)
            {
                ZoneSchedule.MasterModeSet(ZoneSchedule.Mode);
                ZoneSchedule.module.IsfileWriteReq = true;
                Env.module.IsfileWriteReq = true;
            }
            // Runs whether or not anything changed; Tag must hold the parent Grid for the removal
            // cast.
            Modules.IsDisableWrite = false;
            ((Grid)Tag).Children.Remove(this);
        }
        private void RefreshUIMode()
        {
            // The icon whose mode matches gets a white border and every other icon a transparent
            // one.
            if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.Schedule)
                IconMasterSchedule.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconMasterSchedule.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.HtOFF)
                IconMasterAllHtOFF.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconMasterAllHtOFF.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.HtOn)
                IconMasterAllHtOn.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconMasterAllHtOn.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
            if (ZoneSchedule.Mode == ZoneSchedule.ModeDef.HtDHWOff)
                IconMasterAllHtDHWOff.BorderBrush = new SolidColorBrush(Colors.White, 1);
            else
                IconMasterAllHtDHWOff.BorderBrush = new SolidColorBrush(Colors.Transparent, 1);
        }
    }
}
