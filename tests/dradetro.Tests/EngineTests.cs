/*
 * Runs the engine without opening any screen. Each test gets a fresh engine from TestEngine.Start,
 * sets static configuration and inputs, and calls TestEngine.Second to run one engine pass before
 * asserting. The tests cover zone heat demand, scheduled set points, zone relays, the season
 * input, PV output scaling, saving and reloading, blocked writes and the payment check. Tick
 * writes a zone temperature and pats the zone controller's monitor before each second, so the zone
 * keeps reading that value.
 */
using System;
using System.IO;
using Avalonia.Headless.XUnit;
using Core;
using Xunit;

namespace dradetro.Tests
{
    // the engine as App runs it: new Modules(), Modules.Load(false), then Modules.Exec() each second
    public class EngineTests
    {
        static string folder;

        static void Start()
        {
            folder = TestEngine.Start();
        }

        // one zone, a RAD zone with a digital sensor whose replies keep coming
        static void OneZone(Zone.ZnTypeDef type = Zone.ZnTypeDef.RAD)
        {
            Env.Dat.max_zones = 1;
            Zone.ZonePf[0].Type = type;
            Zone.ZonePf[0].SrcType = Zone.ZnSensorTypeDef.Digital;
        }

        static void Tick(int t)
        {
            // The zone's first channel is set to t degrees.
            Zone.T.Ch.T[0, 0] = t;
            ModbusMaster.devices[(int)ModbusMaster.DevIdxDef.ZControl].monitor.Pat(0);
            TestEngine.Second();
        }

        [AvaloniaFact]
        public void ZoneHeatDemandFollowsSetPoint()
        {
            Start();
            OneZone();
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);

            // With heating forced on, a zone at 18 degrees asks for heat and one at 23 does not.
            Tick(18);
            Assert.True(Zone.ZonePf[0].zHt);
            Tick(23);
            Assert.False(Zone.ZonePf[0].zHt);
        }

        [AvaloniaFact]
        public void ScheduleSlotDrivesSetPoint()
        {
            Start();
            OneZone();
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.Schedule);
            // The clock is set to 10:00, inside the single 9 to 11 slot at set point 24. Later
            // 12:00 falls outside it, so the zone's request and heat demand drop.
            Utils.RTC.Now = new DateTime(2026, 12, 7, 10, 0, 0);   // a Monday
            int season = (int)ZoneSchedule.Season;
            var day = ZoneSchedule.SchdOnTime[0, season, (int)DayOfWeek.Monday];
            // The day is edited as a local and assigned back into the array, so the change lands
            // even when the element is a value type.
            day.Pts = 1;
            day.OnTime[0] = new ZoneSchedule.SchedDef { sp = 24, hr_start = 9, hr_end = 11 };
            ZoneSchedule.SchdOnTime[0, season, (int)DayOfWeek.Monday] = day;
            ZoneSchedule.ScheduleRefreshAll = true;

            Tick(20);
            Assert.True(Zone.ZonePf[0].Req);
            Assert.Equal(24, Zone.ZonePf[0].sp_eff);
            Assert.True(Zone.ZonePf[0].zHt);

            Utils.RTC.Now = new DateTime(2026, 12, 7, 12, 0, 0);
            Tick(20);
            Assert.False(Zone.ZonePf[0].Req);
            Assert.False(Zone.ZonePf[0].zHt);
        }

        [AvaloniaFact]
        public void ZoneRelayFollowsZoneDemand()
        {
            Start();
            OneZone();
            ZoneSchedule.MasterModeSet(ZoneSchedule.ModeDef.AllHeatingON);
            // Relay 3 of module 1 is tied to zone 1's heating. Two seconds run before each check
            // of its state.
            Relay.cfg.RelayType[0, 2, 0] = Relay.RelayTypeDef.Zone;
            Relay.cfg.RelayFlag[0, 2, 0] = (byte)Relay.RelayTypeZoneDef.Ht;
            Relay.cfg.RelayIdxP[0, 2, 0] = 0;

            Tick(18);
            Tick(18);
            Assert.True(Relay.RelayState[0, 2].OutputState);
            Tick(23);
            Tick(23);
            Assert.False(Relay.RelayState[0, 2].OutputState);
        }

        [AvaloniaFact]
        public void DigitalInputSwitchesSeasonAndRestoresIt()
        {
            Start();
            ZoneSchedule.Season = ZoneSchedule.SeasonDef.Winter;
            // Assigning the function alone switches the season, with no input activity set.
            // Resetting it to Unused restores winter.
            DigIn.IOInpFn[0, 0] = DigIn.IOInpFnDef.Summer_Schedule;
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.SeasonDef.Summer, ZoneSchedule.Season);

            DigIn.IOInpFn[0, 0] = DigIn.IOInpFnDef.Unused;
            TestEngine.Second();
            Assert.Equal(ZoneSchedule.SeasonDef.Winter, ZoneSchedule.Season);
        }

        [AvaloniaFact]
        public void PvOutputFollowsLoadLine()
        {
            Start();
            // The load line maps reference 10 to 30 forward. The emulated inputs 30, 10 and 20
            // give the highest, lowest and middle DAC values, and the middle must be within 1 of
            // their average.
            PV.cfg.Pv[0, 0].Enable = true;
            ref PV.PortLLDef ll = ref PV.cfg.LL[0, 0, (int)PV.LoadlineDef.Primary];
            ll.Ref = PV.IOPvRefDef.Sensor;
            ll.RefLo = 10;
            ll.RefHi = 30;
            ll.GraphType = PV.GraphTypeDef.Forward;
            PV.Emulate = true;

            ll.EmulRefInput = 30;
            TestEngine.Second();
            int max = PV.cfg.PortStatus[0, 0].dac;
            ll.EmulRefInput = 10;
            TestEngine.Second();
            int min = PV.cfg.PortStatus[0, 0].dac;
            ll.EmulRefInput = 20;
            TestEngine.Second();
            int mid = PV.cfg.PortStatus[0, 0].dac;

            Assert.True(max > min);
            Assert.InRange(mid, (max + min) / 2 - 1, (max + min) / 2 + 1);

            // a high output raised by its deadpoint past 10 V stays at full scale
            ll.OutputDP = true;
            ll.DACHiDP = 5;
            ll.EmulRefInput = 30;
            TestEngine.Second();
            Assert.Equal(max, PV.cfg.PortStatus[0, 0].dac);
            // Emulate is static, so it is switched off so it does not carry over.
            PV.Emulate = false;
        }

        [AvaloniaFact]
        public void ChangedDataIsSavedByExecAndLoadedBack()
        {
            Start();
            // Saving happens while a boost is running. The 100 s timer may have counted down
            // during the second but stays at least 1.
            Zone.ZonePf[0].label = "Kitchen";
            Zone.ModeSet(0, Zone.ZnNrmlModeDef.Boost);
            Zone.ZonePf[0].AdvanceTimerSecs = 100;
            Zone.module.IsfileWriteReq = true;
            TestEngine.Second();
            Assert.False(Zone.module.IsfileWriteReq);
            // saving leaves the zone's running boost as it was
            Assert.Equal(Zone.ZnNrmlModeDef.Boost, Zone.ZonePf[0].NrmlMode);
            Assert.InRange(Zone.ZonePf[0].AdvanceTimerSecs, 1, 100);

            // A new Modules restores the default label "Zone 1", and Load(false) reads the saved
            // "Kitchen" back.
            new Modules();
            Assert.Equal("Zone 1", Zone.ZonePf[0].label);
            Modules.Load(false);
            Assert.Equal("Kitchen", Zone.ZonePf[0].label);
        }

        [AvaloniaFact]
        public void WritesWaitWhileAScreenDisablesThem()
        {
            Start();
            Zone.ZonePf[0].label = "Hall";
            Zone.module.IsfileWriteReq = true;
            // While IsDisableWrite is set, the engine second writes nothing and the request stays
            // pending.
            Modules.IsDisableWrite = true;
            TestEngine.Second();
            Modules.IsDisableWrite = false;
            Assert.True(Zone.module.IsfileWriteReq);
        }

        [AvaloniaFact]
        public void PaymentRefusedOnceMonthReachedUnpaid()
        {
            Start();
            // Payment counts as received by default. Enabling it with PymtMonth one below the
            // current month makes the check fail.
            Assert.True(Env.PaymentRcvd());
            Env.Dat.PymtEnable = true;
            Env.Dat.PymtMonth = Utils.RTC.Now.Month - 1;
            TestEngine.Second();
            Assert.False(Env.PaymentRcvd());
        }
    }
}
