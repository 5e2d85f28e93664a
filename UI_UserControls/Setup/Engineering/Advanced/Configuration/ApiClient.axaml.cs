/*
 * Edits the weather API settings kept in Core.ApiClient.Dat: latitude, longitude, the enable flag,
 * and the reference and difference temperatures. The constructor fills every control from Dat.
 * Each handler then writes its new value straight back into Dat and sets parmChanged. Latitude and
 * longitude are typed on a KeyPadPage, whose close event carries the button Tag back so one
 * handler can tell the two fields apart. On exit, a set parmChanged raises the module's
 * IsfileWriteReq. Test fetches the weather once, stores it in Core.ApiClient.Weather and shows it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using dradetro.UI_UserControls.Generic;
using Core;
using System;
using System.Collections.Generic;

namespace dradetro.UI_UserControls.Setup.Engineering.Advanced.Configuration;

public partial class ApiClient : UserControl
{
    private KeyPad kp;

    private ParmComboBox ComboBoxTempRef;

    /// <summary>
    /// Temperature of list position 0: position i stands for BaseTempRef + i °C, so picking
    /// position 3 stores 19 in WeatherTempRef.
    /// </summary>
    private int BaseTempRef = 16;
    /// <summary>
    /// Difference of list position 0: position 2 stores 1 + 2 = 3 in WeatherTempDiff.
    /// </summary>
    private int BaseTempDiff = 1;

    private ParmComboBox ComboBoxTempDiff;
    private bool parmChanged;
    public ApiClient()
    {
        InitializeComponent();
        Latitude.Text = Core.ApiClient.Dat.Latitude;
        Longitude.Text = Core.ApiClient.Dat.Longitude;
        EnableWeather.IsChecked = Core.ApiClient.Dat.WeatherApiEnable;
        ComboBoxTempRef = new ParmComboBox("Reference", 12, 12, BaseGrid, "", "°C", Utils.UI.GridType.Setup, 100);
        ComboBoxTempRef.SelectionChanged += ComboBoxTempRef_SelectionChanged;
        ComboBoxTempRef.Refresh(BaseTempRef + 14, BaseTempRef, Core.ApiClient.Dat.WeatherTempRef);
        ComboBoxTempDiff = new ParmComboBox("Difference", 15, 12, BaseGrid, "", "°C", Utils.UI.GridType.Setup, 100);
        ComboBoxTempDiff.SelectionChanged += ComboBoxTempDiff_SelectionChanged;
        ComboBoxTempDiff.Refresh(BaseTempDiff + 9, BaseTempDiff, Core.ApiClient.Dat.WeatherTempDiff);
    }
    
    private void ComboBoxTempDiff_SelectionChanged()
    {
        Core.ApiClient.Dat.WeatherTempDiff = BaseTempDiff + ComboBoxTempDiff.SelectedIndex;
        parmChanged = true;
    }

    private void ComboBoxTempRef_SelectionChanged()
    {
        Core.ApiClient.Dat.WeatherTempRef = BaseTempRef + ComboBoxTempRef.SelectedIndex;
        parmChanged = true;
    }

   

    private async void Test_Click(object sender, RoutedEventArgs e)
    {
        // The button stays disabled while the fetch is awaited, so a second click during that time
        // returns here instead of starting another request.
        if (!Test.IsEnabled)
            return;

        Test.IsEnabled = false;
        
        // The await returns to this handler before the text blocks are touched, and the result
        // also replaces the shared Core.ApiClient.Weather.
        var payload = await Core.ApiClient.WeatherGet();

        Core.ApiClient.Weather = payload;

        Temperature.Text = "External Temperature: " + payload.TemperatureStr;
        Humidity.Text = "External Humidity: " + payload.HumidityStr;
        Offset.Text = "Geo Offset: " + payload.Offset.ToString();

        Test.IsEnabled = true;
    }

    private void AccuEnable_Tapped(object? sender, RoutedEventArgs e)
    {
        var chk = (CheckBox)sender!;
        Core.ApiClient.Dat.WeatherApiEnable = chk.IsChecked!.Value;
        parmChanged = true;
    }

    private void EditLongitude_Click(object? sender, RoutedEventArgs e)
    {
        var btn = (Button)sender!;
        // The button's Tag travels through the keypad to Kp_EvKeyPadClosed, which reads 0 as
        // longitude and 1 as latitude.
        var keypad = new KeyPadPage(Core.ApiClient.Dat.Longitude, (int)((Control)btn!).Tag!);
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, keypad, default, default);
        keypad.EvKeyPadClosed += Kp_EvKeyPadClosed;
    }

    private void EditLatClick(object? sender, RoutedEventArgs e)
    {
        var btn = (Button)sender!;
        var keypad = new KeyPadPage(Core.ApiClient.Dat.Latitude, (int)((Control)btn!).Tag!);
        Utils.UI.ScreenBuild(MainWindow.BaseGrid, keypad, default, default);
        keypad.EvKeyPadClosed += Kp_EvKeyPadClosed;
    }

    private void Kp_EvKeyPadClosed(string text, int tag)
    {
        // A tag other than 0 or 1 changes no field but still sets parmChanged below.
        if (tag == 0)
        {
            Core.ApiClient.Dat.Longitude = text;
            Longitude.Text = text;
        }
        else if (tag == 1)
        {
            Core.ApiClient.Dat.Latitude = text;
            Latitude.Text = text;
        }
        parmChanged = true;
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        if(parmChanged)
        {
            // The write flag is raised only when some handler changed a setting during this visit.
            Core.ApiClient.module.IsfileWriteReq = true;
        }
        ((Grid)Tag!).Children.Remove(this);
    }
}
