/*
 * Starts the Avalonia desktop app by loading its XAML and setting the main window. It then reads
 * the saved configuration and copies the project folder, MQTT, SMS and weather server settings
 * into static fields, before devices and modules are initialized and loaded. A timer then calls
 * Modules.Exec every second.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace dradetro;

using System;
using System.Threading;
using Core;
using Utils;

public partial class App : Application
  {  
    /// <summary>
    /// The static field keeps a reference to the timer so its callbacks keep firing.
    /// </summary>
    static Timer HeartBeat;
    public static DateTime BootDateTime;
    public static dradetro.Desktop.Cfg CC100folder = new dradetro.Desktop.Cfg();

    public override void Initialize()
    {
      AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
      if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
      {
        desktop.MainWindow = new MainWindow();
      }

      base.OnFrameworkInitializationCompleted();

    // CC100 initialisations
     Desktop.Cfg.Read();
     // These copies rely on Cfg.Read having run just above.
     Utils.File.cc100folderProjectFolder = Desktop.Cfg.dat.ProjectFolder;
     SystemIO.Zigbee.Mqtt.Server = Desktop.Cfg.dat.MqttServer;
     SystemIO.Zigbee.Mqtt.Port = Desktop.Cfg.dat.MqttPort;
     Utils.SMS.Server = Desktop.Cfg.dat.SmsServer;
     ApiClient.Server = Desktop.Cfg.dat.WeatherServer;

     SysEnv.IsReset = true;
     Devices.Initialize();

      var m = new Modules();

      Modules.Load(false);
     
      BootDateTime = DateTime.Now;

      string operatingSystem = Revision.GetOS();
       var state = new TimerState { Counter = 0 };
      // A due time of 0 fires the first tick at once, then every 1000 ms on thread-pool threads,
      // so ticks can overlap if Exec takes over a second.
      HeartBeat = new Timer(TimerTask, state, 0,1000);
    }

    private static void TimerTask(object timerState)
    {
     Modules.Exec();
    }

    private class TimerState
    {
      public int Counter;
    }
  }
